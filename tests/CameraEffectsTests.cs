/*
 * Checks the camera image-effect components by putting each on a camera at 1280x720, running one
 * EngineHost frame and reading back what it recorded. Most tests read the Blit calls in order:
 * each shader, the vectors, floats and textures set on its material, and its target. A null target
 * marks the pass drawn to the screen. The constructor resets EngineHost before each test, so
 * recorded draws and temporary textures start empty. Several tests then destroy the effect and run
 * another frame to check that its materials or helper camera are gone. Unity's overloaded ==
 * reports those destroyed objects as null.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Tests
{
    // The camera image effects of issue 4: each is added to a 1280x720 camera, a frame runs the
    // camera's OnRenderImage chain, and the values its materials were given are read back.
    public class CameraEffectsTests
    {
        /// <summary>
        /// Near compares this tolerance with the summed absolute differences of all four
        /// components. It is far below the smallest offset checked, 1/1280 ≈ 0.00078.
        /// </summary>
        const float Eps = 1e-6f;

        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets the reset and the 1280x720
        /// screen that the effects derive offsets and aspect from.
        /// </summary>
        public CameraEffectsTests()
        {
            EngineHost.Reset();
            EngineHost.ScreenWidth = 1280;
            EngineHost.ScreenHeight = 720;
        }

        // A camera whose effect of type T gets its fields set before it wakes, as a scene sets them.
        static T AddToCamera<T>(Action<T> setup = null) where T : Component
        {
            // The object starts inactive so setup runs before the effect wakes. Activating it
            // afterwards enables the effect with those values already in place.
            GameObject go = new GameObject("Camera");
            go.SetActive(false);
            go.AddComponent<Camera>();
            T effect = go.AddComponent<T>();
            if (setup != null)
            {
                setup(effect);
            }
            go.SetActive(true);
            return effect;
        }

        static List<EngineHost.DrawCall> Blits()
        {
            // Keeps recorded order, so list indexes follow the order of the passes.
            return EngineHost.Draws.FindAll(d => d.Kind == "Blit");
        }

        static void Near(Vector4 expected, Vector4 actual)
        {
            Vector4 d = expected - actual;
            // This is an L1 distance. On failure the message prints both vectors.
            Assert.True(Math.Abs(d.x) + Math.Abs(d.y) + Math.Abs(d.z) + Math.Abs(d.w) < Eps, "expected " + expected + " got " + actual);
        }

        [Fact]
        public void BloomDownsamplesBrightensBlursAndCombines()
        {
            Color threshold = new Color(0.5f, 0.6f, 0.7f, 1f);
            AddToCamera<Bloom>(b => { b._BrightThreshhold = threshold; b._SpreadRange = 0.07f; b._BloomIntensity = 3f; });
            EngineHost.Frame();

            List<EngineHost.DrawCall> blits = Blits();
            // Expected pass order: downsample, bright pass, two blur passes, combine. The count
            // check keeps a missing or extra pass from shifting the index checks below.
            string[] shaders = { "DownsampleMax4x", "GetBright", "GaussBlur7", "GaussBlur7", "CombineBloom" };
            Assert.Equal(shaders.Length, blits.Count);
            for (int i = 0; i < shaders.Length; i++)
            {
                Assert.Same(Shader.Find("MOGO2/PostProcess/" + shaders[i]), blits[i].Material.shader);
            }
            // 1/(320*4) = 1/1280 and 1/(180*4) = 1/720, one pixel of the 1280x720 source in each
            // direction.
            Near(new Vector4(1f / (320 * 4), 1f / (180 * 4), 0f, 0f), blits[0].Material.GetVector("_Offset"));
            Assert.Equal(threshold, blits[1].Material.GetColor("_BrightThreshhold"));
            // Only the second blur pass is checked. 0.07 / 7 = 0.01, divided by 1280 and times
            // 720, gives 0.005625.
            Near(new Vector4(0.07f / 7f / 1280f * 720f, 0f, 0f, 0f), blits[3].Material.GetVector("_Offset"));
            Material combine = blits[4].Material;
            Texture bloom = combine.GetTexture("_Bloom");
            // The combine pass must read the very texture the last blur wrote. That texture is
            // expected to be 320 by 320.
            Assert.Same(blits[3].Target, bloom);
            Assert.Equal(320, bloom.width);
            Assert.Equal(320, bloom.height);
            Assert.Equal(3f, combine.GetFloat("_BloomIntensity"));
            Assert.Null(blits[4].Target);
            // Every temporary texture taken during the frame must be released by its end.
            Assert.Empty(EngineHost.TemporaryTextures);
        }

        [Fact]
        public void RadicalBlurGivesCenterStepWidthScaleAndVary()
        {
            RadicalBlur radical = AddToCamera<RadicalBlur>(r =>
            {
                r._Center = new Vector2(0.3f, 0.6f);
                r._Start = 0.2f;
                r._End = 0.6f;
                r._WidthScale = 2f;
                r._Step = 0.01f;
            });
            EngineHost.Frame();

            List<EngineHost.DrawCall> blits = Blits();
            Assert.Equal(3, blits.Count);
            Material blur = blits[1].Material, combine = blits[2].Material;
            Assert.Equal("MOGO2/PostProcess/RadicalBlur", blur.shader.name);
            Assert.Equal("MOGO2/PostProcess/RadicalCombine", combine.shader.name);
            // 1280 / 720 / 2 ≈ 0.8889, the screen aspect divided by the WidthScale of 2. It is
            // compared to five decimal places.
            float widthScale = 1280f / 720f / 2f;
            foreach (Material m in new[] { blur, combine })
            {
                Near(new Vector4(0.3f, 0.6f, 0f, 0f), m.GetVector("_Center"));
                Assert.Equal(widthScale, m.GetFloat("_WidthScale"), 5);
            }
            Assert.Equal(0.01f, blur.GetFloat("_Step"));
            // With Start 0.2 and End 0.6 the pair is 1/(0.6−0.2) = 2.5 and −0.2 × 2.5 = −0.5.
            // Applied as x·2.5 − 0.5, it takes 0.2 to 0 and 0.6 to 1.
            Near(new Vector4(2.5f, -0.5f, 0f, 0f), combine.GetVector("_Vary"));
            // The combine pass reads the blur pass's target as _Blur and draws to the screen.
            Assert.Same(blits[1].Target, combine.GetTexture("_Blur"));
            Assert.Null(blits[2].Target);
            Assert.Empty(EngineHost.TemporaryTextures);

            // One frame after the component is destroyed, all three pass materials must be
            // destroyed too.
            UnityEngine.Object.Destroy(radical);
            EngineHost.Frame();
            Assert.True(blits[0].Material == null && blur == null && combine == null);
        }

        [Fact]
        public void ColorGradingUsesTheLutAtQualityOneAndTheMatrixAtQualityZero()
        {
            // The scale and bias below derive from the height, 16.
            Texture2D lut = new Texture2D(256, 16);
            ColorGrading_MOGO2 grading = AddToCamera<ColorGrading_MOGO2>(g =>
            {
                g.lut = lut;
                g.colorMatrix0 = new Vector4(0.9f, 0.1f, 0f, 0.01f);
                g.colorMatrix1 = new Vector4(0f, 0.8f, 0.2f, 0.02f);
                g.colorMatrix2 = new Vector4(0.1f, 0f, 0.7f, 0.03f);
            });
            EngineHost.Frame();

            EngineHost.DrawCall draw = Assert.Single(Blits());
            Assert.Equal("MOGO2/PostProcess/ColorCorrection2DLut", draw.Material.shader.name);
            // (16−1)/16 = 15/16, then 0.5/16 = 1/32 twice, then 16 itself.
            Near(new Vector4(15f / 16f, 1f / 32f, 1f / 32f, 16f), draw.Material.GetVector("_ScaleBias"));
            Assert.Same(lut, draw.Material.GetTexture("_ClutTex"));
            // Pass 0 reads the LUT. After Quality is set to 0, pass 1 gets the three colour-matrix
            // rows unchanged.
            Assert.Equal(0, draw.Pass);

            grading.Quality = 0;
            EngineHost.Frame();
            draw = Assert.Single(Blits());
            Assert.Equal(grading.colorMatrix0, draw.Material.GetVector("_ColorMatrix0"));
            Assert.Equal(grading.colorMatrix1, draw.Material.GetVector("_ColorMatrix1"));
            Assert.Equal(grading.colorMatrix2, draw.Material.GetVector("_ColorMatrix2"));
            Assert.Equal(1, draw.Pass);
        }

        // The mistake the component checks for: enabled without a lut.
        [Fact]
        public void ColorGradingWithoutLutSwitchesItselfOff()
        {
            ColorGrading_MOGO2 grading = AddToCamera<ColorGrading_MOGO2>();
            EngineHost.Frame();

            Assert.False(grading.enabled);
            // The private field apply is read by reflection and must still be null.
            Assert.Null(typeof(ColorGrading_MOGO2).GetField("apply", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(grading));
            Assert.Empty(Blits());
        }

        [Theory]
        [InlineData(typeof(MOGO2_RadialBlur))]
        [InlineData(typeof(RadialBlur_MOGO2))]
        public void RadialBlurGivesRadiusInUvAndFocusAndDestroysItsMaterial(Type type)
        {
            GameObject go = new GameObject("Camera");
            go.SetActive(false);
            // No Camera is added here. Both component types are driven by the same public field
            // names through reflection, so one theory covers both.
            Component blur = go.AddComponent(type);
            type.GetField("BlurRadiusX").SetValue(blur, 8f);
            type.GetField("BlurRadiusY").SetValue(blur, 4f);
            type.GetField("FocusPositionX").SetValue(blur, 0.25f);
            type.GetField("FocusPositionY").SetValue(blur, 0.75f);
            go.SetActive(true);
            EngineHost.Frame();

            EngineHost.DrawCall draw = Assert.Single(Blits());
            Assert.Equal("Hidden/RadialBlur", draw.Material.shader.name);
            // The radii are pixels turned into UV by the screen size: 8/1280 = 0.00625 and 4/720 ≈
            // 0.00556.
            Near(new Vector4(8f / 1280f, 4f / 720f, 0f, 0f), draw.Material.GetVector("_BlurRadius4"));
            Near(new Vector4(0.25f, 0.75f, 0f, 0f), draw.Material.GetVector("_FocusPosition"));

            UnityEngine.Object.Destroy(blur);
            EngineHost.Frame();
            Assert.True(draw.Material == null);
        }

        // Reads the global refraction texture while its camera renders.
        class RefractionProbe : MonoBehaviour
        {
            public Texture seen;

            void OnPreRender()
            {
                // Runs during its camera's render, so it captures the global as it stands only
                // during that render.
                seen = Shader.GetGlobalTexture("_RefractionTex");
            }
        }

        [Fact]
        public void ScreenDistortionRendersAHelperCameraIntoTheRefractionTexture()
        {
            // Layer 8 must be removed from the mask the helper camera copies.
            const int distortion = 1 << 8;
            GameObject go = new GameObject("Camera");
            Camera camera = go.AddComponent<Camera>();
            camera.nearClipPlane = 0.5f;
            camera.farClipPlane = 250f;
            camera.clearFlags = CameraClearFlags.Nothing;
            // The mask is 1 | 32 | 256. The helper should keep 1 | 32 = 33.
            camera.cullingMask = 1 | distortion | (1 << 5);
            go.transform.position = new Vector3(1f, 2f, 3f);
            MOGO2_ScreenDistortion effect = go.AddComponent<MOGO2_ScreenDistortion>();
            RefractionProbe probe = go.AddComponent<RefractionProbe>();

            // The helper exists straight after AddComponent, before any frame. It copies the clip
            // planes, clear flags, position and the reduced mask, and renders into m_tex, which is
            // sized to the screen.
            Camera helper = effect.m_camera;
            Assert.Equal("Distortion Camera", helper.name);
            Assert.Same(go.transform, helper.transform.parent);
            Assert.Equal(0.5f, helper.nearClipPlane);
            Assert.Equal(250f, helper.farClipPlane);
            Assert.Equal(CameraClearFlags.Nothing, helper.clearFlags);
            Assert.Equal(new Vector3(1f, 2f, 3f), helper.transform.position);
            Assert.Equal(1 | (1 << 5), helper.cullingMask);
            Assert.Same(effect.m_tex, helper.targetTexture);
            Assert.Equal(1280, effect.m_tex.width);
            Assert.Equal(720, effect.m_tex.height);

            EngineHost.Frame();
            // The global is m_tex while the camera renders and is cleared afterwards, so outside
            // the render it reads null.
            Assert.Same(effect.m_tex, probe.seen);
            Assert.Null(Shader.GetGlobalTexture("_RefractionTex"));

            // Toggling the effect toggles the helper camera with it. Destroying the effect removes
            // the helper after a frame.
            effect.enabled = false;
            Assert.False(helper.enabled);
            effect.enabled = true;
            Assert.True(helper.enabled);
            UnityEngine.Object.Destroy(effect);
            EngineHost.Frame();
            Assert.True(helper == null);
        }
    }
}
