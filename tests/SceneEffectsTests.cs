/*
 * Drives the game's scene-effect components through EngineHost frames and checks what each one
 * writes: shader globals, material floats, keywords and matrices, transforms, and the
 * quality-level statics. Each component is added with Add, which adds it to an inactive GameObject
 * and runs the setup before reactivating it, so its fields are in place before Awake and OnEnable
 * run. The SubuvFx test resets EngineHost between its three runs, so objects and globals from one
 * run do not carry into the next. Near treats two vectors as equal when the squared length of
 * their difference is under 1e-8.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;
using Q = Game.Shading.Runtime.GameQualitySettings;

namespace Tests
{
    // Issue 7: scene effects on GameObjects, run by frames; the shader globals, material values and
    // transforms they set are read back.
    public class SceneEffectsTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so EngineHost.Reset runs before each one.
        /// </summary>
        public SceneEffectsTests()
        {
            EngineHost.Reset();
        }

        // Fields are set before the component wakes, as a scene sets them.
        static T Add<T>(GameObject go, Action<T> setup = null) where T : Component
        {
            // Deactivating first keeps Unity from waking the component inside AddComponent; the
            // reactivation below then runs Awake and OnEnable after setup.
            go.SetActive(false);
            T c = go.AddComponent<T>();
            setup?.Invoke(c);
            go.SetActive(true);
            return c;
        }

        static MeshRenderer Renderer(string name)
        {
            MeshRenderer r = new GameObject(name).AddComponent<MeshRenderer>();
            // Each renderer gets a new Material of its own, so values read back through
            // sharedMaterial belong to that renderer alone.
            r.sharedMaterial = new Material(Shader.Find("S"));
            return r;
        }

        static Camera MainCamera(Vector3 position, Vector3 euler)
        {
            // The MainCamera tag is what Camera.main looks up, so effects that need the main
            // camera find this one.
            GameObject go = new GameObject("Main Camera") { tag = "MainCamera" };
            go.transform.position = position;
            go.transform.rotation = Quaternion.Euler(euler);
            return go.AddComponent<Camera>();
        }

        static void Near(Vector4 expected, Vector4 actual)
        {
            // A squared-length bound of 1e-8 allows an error of about 1e-4; Vector2 and Vector3
            // arguments widen to Vector4 with zero components.
            Assert.True((expected - actual).sqrMagnitude < 1e-8f, "expected " + expected + " got " + actual);
        }

        static float G(string name) => Shader.GetGlobalFloat(name);

        [Fact]
        public void FogOfWarProjectorMapsItsAreaAndFollowsTheViewer()
        {
            MainCamera(Vector3.zero, Vector3.zero);
            Transform tr = new GameObject("TR").transform, bl = new GameObject("BL").transform, viewer = new GameObject("V").transform;
            // The corners span 20 units on X and Z around the origin, so a position p on either
            // axis maps to (p + 10) / 20.
            tr.position = new Vector3(10, 0, 10);
            bl.position = new Vector3(-10, 0, -10);
            Texture2D png = new Texture2D(64, 32);
            Action<FogOfWarProjector> area = f => { f.m_topRight = tr; f.m_bottomLeft = bl; f._fogDensity = 0.7f; f._color = Color.red; };
            // Projector 2 follows a viewer and has no PNG; projector 3 has a PNG and no viewer;
            // both share the same area, density and colour.
            FogOfWarProjector fog = Add<FogOfWarProjector>(new GameObject("Fog"), f => { area(f); f.projector = 2; f.m_viewer = viewer; });
            GameObject withPng = Add<FogOfWarProjector>(new GameObject("Png"), f => { area(f); f.projector = 3; f._pngFogTex = png; }).gameObject;
            EngineHost.Frame();
            // The projector is moved to the centre of its area and turned to face straight down.
            Near(Vector3.zero, fog.transform.position);
            Near(new Vector3(0, -1, 0), fog.transform.forward);
            // Only x and y of the projected corner are checked; the top-right corner lands at uv
            // (1, 1).
            Vector3 uv = Shader.GetGlobalMatrix("g_fogOfWarMatrix2").MultiplyPoint(tr.position);
            Near(new Vector2(1, 1), new Vector2(uv.x, uv.y));
            Near(new Vector3(1, 1, 0.7f), new Vector3(G("g_fogEnable"), G("_BufferAspect"), G("_FogDensity")));
            Assert.Equal(Color.red, Shader.GetGlobalColor("_FogColor"));
            Texture own = Shader.GetGlobalTexture("g_fogOfWarTex2");
            // Without a PNG, projector 2 publishes a 256 by 256 RenderTexture of its own, while
            // projector 3 publishes the very PNG object it was given.
            Assert.True(own is RenderTexture && own.width == 256 && own.height == 256);
            Assert.Same(png, Shader.GetGlobalTexture("g_fogOfWarTex3"));
            // Each _ViewCenter global carries its value in x; the viewer at the origin gives (0 +
            // 10) / 20 = 0.5 on both axes.
            Func<Vector3> center = () => new Vector3(Shader.GetGlobalVector("_ViewCenterX").x, Shader.GetGlobalVector("_ViewCenterY").x, Shader.GetGlobalVector("_ViewCenterZ").x);
            Near(new Vector3(0.5f, 0.5f, 8f / 20f), center());

            // After this frame only the viewer-following projector remains, so the next readings
            // come from it alone.
            UnityEngine.Object.Destroy(withPng);
            EngineHost.Frame();
            viewer.position = tr.position;
            EngineHost.Frame();
            // With the viewer on the top-right corner, (10 + 10) / 20 = 1 on both axes, while the
            // third value stays 8/20.
            Near(new Vector3(1, 1, 8f / 20f), center());
            // Setting the flag by hand just before the destroy shows that the 0 read below is
            // written when projector 2 goes away.
            Shader.SetGlobalFloat("g_fogEnable2", 1);
            UnityEngine.Object.Destroy(fog.gameObject);
            EngineHost.Frame();
            Assert.Equal(0f, G("g_fogEnable2"));
        }

        [Fact]
        public void FarFogPlanePublishesFogAndFollowsTheMainCamera()
        {
            // An offset, tilted camera makes the plane's placement and its inverse matrix depend
            // on real camera values.
            Camera cam = MainCamera(new Vector3(1, 2, 3), new Vector3(10, 30, 0));
            MeshRenderer plane = Renderer("Plane");
            Add<FarFogPlane>(plane.gameObject, f =>
            {
                f.fogSectionNormal = new Vector3(0, 3, 4); f.fogSectionDistance = 5; f.fogTransition = 4;
                f.fogColor1 = Color.red; f.fogColor2 = Color.green; f.fogStart = 10; f.fogEnd = 30; f.fogIntensity = 0.5f;
            });
            EngineHost.Frame();
            // (0, 3, 4) has length 5, so it is published normalized as (0, 0.6, 0.8).
            Near(new Vector4(0, 0.6f, 0.8f, 0), Shader.GetGlobalVector("g_fogSectionNormal"));
            // Distance 5 and start 10 pass through; transition 4 becomes 1 / 4 = 0.25, and the
            // range 0.025 equals intensity 0.5 divided by 30 - 10 = 20.
            Near(new Vector4(5, 0.25f, 10, 0.025f), new Vector4(G("g_fogSectionDistance"), G("g_fogTransition"), G("g_fogStart"), G("g_fogRange")));
            Assert.True(Shader.GetGlobalColor("g_fogColor1") == Color.red && Shader.GetGlobalColor("g_fogColor2") == Color.green && plane.enabled);
            // The plane sits 20 units ahead along the camera's forward axis.
            Near(cam.transform.position + cam.transform.forward * 20f, plane.transform.position);
            Matrix4x4 vpInverse = plane.sharedMaterial.GetMatrix("_vpInverse"), vp = cam.projectionMatrix * cam.worldToCameraMatrix;
            // A clip-space point taken through _vpInverse and back through the camera's
            // view-projection comes out unchanged, so the material holds that matrix's inverse.
            Near(new Vector3(1, -2, 0.5f), vp.MultiplyPoint(vpInverse.MultiplyPoint(new Vector3(1, -2, 0.5f))));

            MeshRenderer off = Renderer("Off");
            // A second plane with fogEnable false disables its own renderer, and after its frame
            // g_fogRange reads 0.
            Add<FarFogPlane>(off.gameObject, f => f.fogEnable = false);
            EngineHost.Frame();
            Assert.Equal(0f, G("g_fogRange"));
            Assert.False(off.enabled);
        }

        [Fact]
        public void LightningFlashesByItsCurveAndSwitchesTheKeyword()
        {
            // Both materials exist before the first Update, so both receive the keyword.
            Material a = Renderer("A").sharedMaterial, b = Renderer("B").sharedMaterial;
            Lightning l = Add<Lightning>(new GameObject("Lightning"), x =>
            {
                // The curve runs from -2 at time 0 to 2 at time 1; elapsed time divided by
                // durationScale 0.5 gives the curve position: 0.125 s reads it at 0.25, and 0.375
                // s at 0.75.
                x.intensity = new AnimationCurve(new Keyframe(0, -2), new Keyframe(1, 2));
                x.color = new Color(1f, 0.5f, 0.2f, 1f); x.durationScale = 0.5f; x.intensityScale = 0.5f;
                x.lightningDirX = 1; x.lightningDirY = 1; x.lightningDirZ = 0;
            });
            EngineHost.Frame(0.125f); // curve(0.25) = -1: no light
            Assert.True(a.IsKeywordEnabled("LIGHTNING_ON") && b.IsKeywordEnabled("LIGHTNING_ON"));
            Assert.Equal(Vector4.zero, Shader.GetGlobalVector("g_lightningColor"));
            // Direction (1, 1, 0) is published normalized, each non-zero component 1/√2.
            Near(new Vector4(0.70710677f, 0.70710677f, 0, 0), Shader.GetGlobalVector("g_lightningDir"));
            Material late = Renderer("C").sharedMaterial;
            EngineHost.Frame(0.25f); // curve(0.75) = 1, x 0.5; only the first Update sets the keyword
            // Colour (1, 0.5, 0.2, 1) times curve 1 times intensityScale 0.5 gives (0.5, 0.25,
            // 0.1, 0.5), alpha included.
            Near(new Vector4(0.5f, 0.25f, 0.1f, 0.5f), Shader.GetGlobalVector("g_lightningColor"));
            Assert.False(late.IsKeywordEnabled("LIGHTNING_ON"));

            // Disabling clears both globals to zero and removes the keyword at once, without a
            // frame.
            l.enabled = false;
            Assert.Equal(Vector4.zero, Shader.GetGlobalVector("g_lightningColor") + Shader.GetGlobalVector("g_lightningDir"));
            Assert.False(a.IsKeywordEnabled("LIGHTNING_ON") || b.IsKeywordEnabled("LIGHTNING_ON"));
            l.enabled = true; // enabled again, the next Update sets the keyword again
            EngineHost.Frame();
            Assert.True(a.IsKeywordEnabled("LIGHTNING_ON") && late.IsKeywordEnabled("LIGHTNING_ON"));
        }

        [Fact]
        public void GrowingBranchGrowsItsOwnMaterialsRangeUpToOne()
        {
            MeshRenderer r = Renderer("Branch");
            // The readings match a progress of 0.5 × 0.5 s = 0.25: _RangeScale 1 / 0.25 = 4 and
            // _AlphaReduce 1 - 0.25 = 0.75.
            Add<GrowingBranch>(r.gameObject, g => g.m_growSpeed = 0.5f);
            // Values are read from r.material, the renderer's instance material.
            Func<Vector2> values = () => new Vector2(r.material.GetFloat("_RangeScale"), r.material.GetFloat("_AlphaReduce"));
            EngineHost.Frame(0.5f);
            Assert.Equal(new Vector2(4f, 0.75f), values());
            // After 2.5 s the progress would be 1.25 but stops at 1, giving range scale 1 and
            // alpha reduction 0.
            EngineHost.Frame(2f);
            Assert.Equal(new Vector2(1f, 0f), values());
        }

        [Fact]
        public void LogoFlashRunsPassesWaitsAndStopsAfterTheLimit()
        {
            MeshRenderer r = Renderer("Logo");
            // Each 0.5 s frame adds speed × dt = 0.25 to _StartOffset 0.1, so a pass reads 0.35,
            // 0.6, 0.85, 1.1.
            Add<LogoFlash>(r.gameObject, f => { f._Speed = 0.5f; f._StartOffset = 0.1f; f._Interval = 1f; f._IsLimit = true; f._LimitCount = 2; });
            // Between passes the offset rests at 0.1 for three frames; after the second pass, the
            // limit of 2, it stays at 0.1.
            foreach (float e in new[] { 0.35f, 0.6f, 0.85f, 1.1f, 0.1f, 0.1f, 0.1f, 0.35f, 0.6f, 0.85f, 1.1f, 0.1f, 0.1f, 0.1f, 0.1f, 0.1f })
            {
                EngineHost.Frame(0.5f);
                // Compared to 5 decimal places, since the offsets are sums of floats.
                Assert.Equal(e, r.sharedMaterial.GetFloat("_Offset"), 5);
            }
        }

        // Cell offsets of a 4x2 sheet, bottom row first.
        static readonly Vector2[] Cells = { new Vector2(0, 0), new Vector2(0.25f, 0), new Vector2(0.5f, 0), new Vector2(0.75f, 0),
            new Vector2(0, 0.5f), new Vector2(0.25f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.75f, 0.5f) };

        // A 4x2 sheet run for some frames: the offset after each, and whether the target showed.
        static List<Vector2> Sheet(int frames, float dt, Action<SubuvFx> setup, List<bool> shown = null)
        {
            MeshRenderer r = Renderer("Sheet");
            // The effect lives on its own GameObject and drives the target's material; setup runs
            // after the grid size is set, so a run can change it.
            Add<SubuvFx>(new GameObject("Fx"), s => { s.targetObj = r.gameObject; s.horilzonalTexNum = 4; s.verticallyTexNum = 2; setup(s); });
            List<Vector2> seen = new List<Vector2>();
            for (int i = 0; i < frames; i++)
            {
                EngineHost.Frame(dt);
                // The offset is read after every frame from the target's instance material.
                seen.Add(r.material.GetTextureOffset("_MainTex"));
                // shown is optional; when given, it records per frame whether the target object is
                // active.
                shown?.Add(r.gameObject.activeSelf);
                // A 4 by 2 sheet has a cell scale of 1/4 by 1/2 on every frame.
                Assert.Equal(new Vector2(0.25f, 0.5f), r.material.GetTextureScale("_MainTex"));
            }
            return seen;
        }

        [Fact]
        public void SubuvFxStepsThroughTheSheet()
        {
            // Bottom row first, a step every 2nd Update, no loop: stays on frame 8.
            List<Vector2> seen = Sheet(20, 0.1f, s => { s.isSequence = true; s.fPS = 2; });
            // With integer division, (i + 1) / 2 gives 0, 1, 1, 2, 2, …, and Math.Min holds index
            // 7 from i = 13 on.
            for (int i = 0; i < seen.Count; i++)
                Assert.Equal(Cells[Math.Min((i + 1) / 2, 7)], seen[i]);

            // Top row first, a step every 0.5 s, looping: the wrap (frame 16) holds frame 8 through the 0.75 s pause.
            EngineHost.Reset();
            // Each cell holds for two 0.25 s frames, the 0.5 s delay.
            seen = Sheet(22, 0.25f, s => { s.isFPS = false; s.delayTime = 0.5f; s.isLoop = true; s.loopInterval = 0.75f; });
            // Indices 4 to 7 are the row at v = 0.5, which plays before the row at v = 0.
            int[] cells = { 4, 5, 5, 6, 6, 7, 7, 0, 0, 1, 1, 2, 2, 3, 3, 3, 3, 4, 4, 5, 5, 6 };
            for (int i = 0; i < cells.Length; i++)
                Assert.Equal(Cells[cells[i]], seen[i]);

            // Random cells from Start (at 0.1 s) and each Update; the target shows at 0.45 s.
            EngineHost.Reset();
            // Seeding makes the random cells repeatable, so they can be replayed below.
            UnityEngine.Random.InitState(42);
            List<bool> shown = new List<bool>();
            seen = Sheet(12, 0.1f, s => { s.isSequence = true; s.isRandom = true; s.isLoop = true; s.invokeTime = 0.35f; }, shown);
            // The frames at 0.1 to 0.4 s find the target hidden; from 0.5 s on it stays shown.
            Assert.Equal("FFFFTTTTTTTT", string.Concat(shown.ConvertAll(x => x ? "T" : "F")));
            UnityEngine.Random.InitState(42);
            // This draw is the one Start made; discarding it lines the next draws up with the
            // Updates.
            UnityEngine.Random.Range(1, 9);
            // Range(1, 9) on ints returns 1 to 8, which minus 1 indexes the eight cells.
            foreach (Vector2 cell in seen)
                Assert.Equal(Cells[UnityEngine.Random.Range(1, 9) - 1], cell);
        }

        [Fact]
        public void EffectRotateTurnsOnUnscaledTime()
        {
            GameObject go = new GameObject("Spinner");
            Add<EffectRotate>(go, r => r.SpeedY = 90);
            // With timeScale 0, scaled time does not move, so any turn must come from unscaled
            // time.
            Time.timeScale = 0;
            EngineHost.Frame(0.25f);
            EngineHost.Frame(0.25f);
            // Two 0.25 s frames give 90 × 0.5 = 45 degrees about Y, turning forward to (sin 45°,
            // 0, cos 45°).
            Near(new Vector3(0.70710677f, 0, 0.70710677f), go.transform.forward);
        }

        [Fact]
        public void ParticleZOffsetMovesAlongTheViewAxisOrSetsTheShaderOffset()
        {
            GameObject lonely = new GameObject("Lonely");
            // Without a main camera the component logs an error instead of moving.
            Add<ParticleZOffset>(lonely, p => p.ZOffset = 2);
            EngineHost.Frame();
            Assert.Contains("[Error] Can't find the Camera Object", EngineHost.Logs);
            UnityEngine.Object.Destroy(lonely);

            Camera cam = MainCamera(new Vector3(0, 1, -10), new Vector3(0, 30, 0));
            Vector3 start = new Vector3(1, 2, 3);
            // make builds an effect at start with a child particle system that has its own
            // material, then adds ParticleZOffset to the parent.
            Func<Action<ParticleZOffset>, GameObject> make = setup =>
            {
                GameObject go = new GameObject("Effect"), ps = new GameObject("Particles");
                go.transform.position = start;
                ps.transform.SetParent(go.transform);
                ps.AddComponent<ParticleSystem>().GetComponent<ParticleSystemRenderer>().sharedMaterial = new Material(Shader.Find("P"));
                return Add(go, setup).gameObject;
            };
            GameObject fixedOne = make(p => p.ZOffset = 2), dynamic = make(p => { p.ZOffset = 2; p.Dynamic = true; });
            GameObject shaded = make(p => { p.ZOffset = 0.5f; p.UseShaderZOffset = true; });
            // The shader offset is on the renderer's material as soon as the component wakes,
            // before any frame.
            Assert.Equal(0.5f, shaded.GetComponentInChildren<Renderer>().material.GetFloat("_ZOffset"));
            EngineHost.Frame();
            EngineHost.Frame();
            // The expected shift is 2 units back along the camera's forward axis, toward the
            // camera.
            Vector3 toward = -cam.transform.forward * 2;
            Near(start + toward, fixedOne.transform.position);
            Near(start + toward, dynamic.transform.position);
            // With UseShaderZOffset the transform stays where it was placed.
            Near(start, shaded.transform.position);
            dynamic.transform.position = fixedOne.transform.position = start + Vector3.up; // only the dynamic one follows
            EngineHost.Frame();
            // The fixed one is put back where it was before, while the dynamic one applies the
            // offset to its new position.
            Near(start + toward, fixedOne.transform.position);
            Near(start + Vector3.up + toward, dynamic.transform.position);
        }

        [Fact]
        public void CharacterMaterialControllerSetsEmissiveFlowOnItsOwnMaterial()
        {
            MeshRenderer on = Renderer("On"), off = Renderer("Off");
            Material shared = on.sharedMaterial;
            shared.EnableKeyword("EMISSIVE_FLOW_ON");
            // Both renderers share one material that already has the keyword on.
            off.sharedMaterial = shared;
            Add<CharacterMaterialController>(on.gameObject, c => c._EmissiveFlow = true);
            Add<CharacterMaterialController>(off.gameObject);
            EngineHost.Frame();
            // Each controller sets the keyword on its renderer's instance, on with _EmissiveFlow
            // and off without it, while the shared material keeps its keyword.
            Assert.True(on.material.IsKeywordEnabled("EMISSIVE_FLOW_ON"));
            Assert.False(off.material.IsKeywordEnabled("EMISSIVE_FLOW_ON"));
            Assert.True(shared.IsKeywordEnabled("EMISSIVE_FLOW_ON"));
        }

        [Fact]
        public void SetQualityAppliesEachLevelOnce()
        {
            // Static state: back to how the game starts.
            FieldInfo initialized = typeof(Q).GetField("bInitialized", BindingFlags.Static | BindingFlags.NonPublic);
            initialized.SetValue(null, false);
            // The last check below shows QL_ULTRA gives the values of expected[0], so the loop's
            // first call, level 3, is a change from this start and the loop ends back on QL_ULTRA.
            Q.Quality = Q.QUALITYLEVEL.QL_ULTRA;
            // LOD, shadow distance, post, bloom, dof, grading, radial, screen distortion, shadow, distort effect
            string[] expected = { "300 8 True True True 0 True True True True", "250 8 True True True 0 True True True False",
                "200 0 True True False 1 True False False False", "150 0 False False False 1 False False False False" };
            // Levels run from 3 down to 0, each a change from the one before; level 3 has the
            // lowest settings and level 0 the highest.
            for (int level = 3; level >= 0; level--)
            {
                Q.SetQuality((Q.QUALITYLEVEL)level);
                if (level == 3)
                {
                    // The fixed settings are checked only after the first call.
                    Assert.Equal("Disable 0 0 0 StableFit", string.Join(" ", QualitySettings.anisotropicFiltering, QualitySettings.pixelLightCount,
                        QualitySettings.antiAliasing, QualitySettings.shadowCascades, QualitySettings.shadowProjection));
                    // The fixed settings left pixelLightCount at 0; changing it to 3 shows whether
                    // any later call writes them again.
                    QualitySettings.pixelLightCount = 3;
                }
                Assert.Equal((Q.QUALITYLEVEL)level, Q.Quality);
                Assert.Equal(expected[level], string.Join(" ", Shader.globalMaximumLOD, QualitySettings.shadowDistance,
                    Q.bHasPostEffect, Q.bHasBloom, Q.bHasDof, Q.iColorGradingQuality,
                    Q.bHasRadialBlur, Q.bHasScreenDistortion, Q.bShadow, Q.bHasDistortEffect));
            }
            Assert.Equal(3, QualitySettings.pixelLightCount); // the fixed settings were set once
            // Quality is already QL_ULTRA here, so the call changes nothing and the marker LOD 999
            // stays.
            Shader.globalMaximumLOD = 999;
            Q.SetQuality(Q.QUALITYLEVEL.QL_ULTRA);
            Assert.Equal(999, Shader.globalMaximumLOD);

            // the first call applies its level even when it is the one the game starts with
            initialized.SetValue(null, false);
            // With bInitialized false, the same level is applied in full, so LOD and shadow
            // distance return to 300 and 8.
            Q.SetQuality(Q.QUALITYLEVEL.QL_ULTRA);
            Assert.Equal("300 8", Shader.globalMaximumLOD + " " + QualitySettings.shadowDistance);
        }
    }
}
