/*
 * Builds cameras and effect components on a mock engine and checks the render passes that those
 * components attach to the main camera's RenderPassPipeline. After each frame the tests inspect
 * the recorded draws, shader globals and material values. A pass list is read by asking the
 * pipeline for each RenderPassID, and the draw log by filtering on draw kind and camera name.
 * Components add passes when enabled and remove them when disabled, so several tests end by
 * checking that the pass list is empty. Two static settings persist across the engine reset;
 * Dispose puts them back after each test.
 */
using System.Linq;
using Game.Shading.Runtime;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit calls Dispose after each test, which lets the statics be restored even when an
    /// assertion fails.
    /// </summary>
    public class RenderPassTests : System.IDisposable
    {
        /// <summary>
        /// Culling-mask bit for layer 9, the layer Explosion puts its cubes on; the main camera is
        /// expected to draw everything but this layer and the helper camera only this layer.
        /// </summary>
        const int DistortionLayer = 1 << 9;

        public RenderPassTests() { EngineHost.Reset(); }

        // the passes' settings are statics that outlive the engine's reset
        public void Dispose()
        {
            // The version-1 test and the normal-depth test change these; restoring 0 and 100 lets
            // the other tests run with the same values.
            DistortionRenderPassSettings.UseVersion = 0;
            NormalDepthRenderPassSettings.AllowNormalDepthTotalCount = 100;
        }

        // 1280x720 at the origin, looking along +z
        static Camera MainCamera()
        {
            var go = new GameObject("Main Camera");
            // The MainCamera tag lets the component code find this camera through Camera.main.
            go.tag = "MainCamera";
            return go.AddComponent<Camera>();
        }

        static MOGO2_MobileBloomDofColorGrading Bloom(Camera camera)
        {
            var bloom = camera.gameObject.AddComponent<MOGO2_MobileBloomDofColorGrading>();
            // The focus target sits off the camera's axis at depth 20.
            bloom.FocusTransform = new GameObject("Focus").transform;
            bloom.FocusTransform.position = new Vector3(0f, -10f, 20f);
            return bloom;
        }

        static MeshExplosionDistortion Explosion(float z)
        {
            var go = GameObject.CreatePrimitive(PrimitiveType.Cube);
            go.layer = 9;
            go.transform.position = new Vector3(0f, 0f, z);
            var explosion = go.AddComponent<MeshExplosionDistortion>();
            explosion.Distortion = true;
            // Strength rises from 0 to 10 and alpha falls from 1 to 0 over one second of the
            // curve.
            explosion.DistortionStrength = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 10f));
            explosion.DistortionAlpha = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f));
            return explosion;
        }

        /// <summary>
        /// Returns null when the camera has no pass for that id, since a cast of null stays null;
        /// Passes relies on this.
        /// </summary>
        static T Pass<T>(Camera camera, RenderPassID id) where T : RenderPass { return (T)camera.GetComponent<RenderPassPipeline>().GetRenderPass(id); }

        // the ids of the camera's passes, e.g. "RTT POSTPROCESS"
        static string Passes(Camera camera)
        {
            var ids = System.Enum.GetValues(typeof(RenderPassID)).Cast<RenderPassID>();
            // Substring(5) strips the "RPID_" prefix; ids follow enum order, and the result is ""
            // when the camera has no passes.
            return string.Join(" ", ids.Where(id => Pass<RenderPass>(camera, id) != null).Select(id => id.ToString().Substring(5)));
        }

        static EngineHost.DrawCall[] Draws(string kind) { return EngineHost.Draws.Where(d => d.Kind == kind).ToArray(); }

        /// <summary>
        /// Single also asserts that the named camera was drawn exactly once this frame.
        /// </summary>
        static EngineHost.DrawCall CameraDraw(string name) { return Draws("Camera").Single(d => d.Camera.name == name); }

        static string Size(Texture t) { return t.width + "x" + t.height; }

        [Fact]
        public void BloomDofColorGradingRendersTheCameraToATextureAndDrawsItToTheScreen()
        {
            Camera camera = MainCamera();
            var chart = new Texture2D(256, 16);
            var bloom = Bloom(camera);
            bloom.ColorChart2D = chart;
            bloom.CGQualityLevel = 0;
            bloom.DOFPattern = MOGO2_MobileBloomDofColorGrading.DOFPATTERN.DOFP_BOTH;
            var rtt = Pass<RenderToTextureRenderPass>(camera, RenderPassID.RPID_RTT);
            Assert.Equal("RTT POSTPROCESS", Passes(camera));
            var effect = (PostProcessMobileBloomDofColorGrading)Pass<PostProcessRenderPass>(camera, RenderPassID.RPID_POSTPROCESS)
                .GetPostEffect(PostProcessEffectID.PPEID_BLOOMDOFCG);

            EngineHost.Frame();
            // The camera renders into the RTT pass's texture instead of the screen.
            Assert.Same(rtt.RTOutput, CameraDraw("Main Camera").Target);
            var blits = Draws("Blit");
            // The first blits downscale 1280x720 to a quarter (320x180) twice and then to an
            // eighth (160x90).
            Assert.Equal(new[] { "320x180", "320x180", "160x90" }, blits.Take(3).Select(b => Size(b.Target)));
            // Every temporary texture taken during the frame has been released by its end.
            Assert.Empty(EngineHost.TemporaryTextures);
            var last = EngineHost.Draws.Last();
            // The final draw reads the RTT output and writes to the screen (null target) with pass
            // 4.
            Assert.Equal(new object[] { rtt.RTOutput, null, 4 }, new object[] { last.Source, last.Target, last.Pass });
            Assert.Equal(new[] { 0.4f, 0.45f, 1f }, new[] { "_BloomCutoff", "_BloomStrength", "_DOFApature" }.Select(Shader.GetGlobalFloat));
            Assert.Equal(new Vector4(0.1f, 0.05f, 0f, 0f), Shader.GetGlobalVector("_DepthFar"));
            Material material = effect.MateralApply;
            Assert.Same(chart, material.GetTexture("_ClutTex"));
            // With a 256x16 chart and height h = 16, this is ((h-1)/h, 0.5/h, h, 1/h).
            Assert.Equal(new Vector4(15f / 16f, 0.5f / 16f, 16f, 1f / 16f), material.GetVector("_ScaleBias"));

            // edits reach the effect on the next frame; quality 1 grades with the matrix
            bloom.BloomStrength = 0.8f;
            bloom.CGQualityLevel = 1;
            bloom.Saturation = 0.5f;
            bloom.SelColor = Color.red;
            EngineHost.Frame();
            Assert.Equal(0.8f, Shader.GetGlobalFloat("_BloomStrength"));
            Assert.Equal(0.5f, material.GetFloat("_Saturation"));
            Assert.Equal(new Vector4(1f, 0f, 0f, 1f), material.GetVector("_SelColor"));
            // Quality 1 switches the final draw to pass 3 and lowers the apply shader's maximum
            // LOD to 250.
            Assert.Equal(3, EngineHost.Draws.Last().Pass);
            Assert.Equal(250, effect.ShaderApply.maximumLOD);

            // a screen distortion draws the last image through its grid (none before its mesh exists);
            // a light shaft draws between the blurs: downscale, blur, blur, light shaft, bloom
            var distortion = new GameObject("Distortion").AddComponent<MOGO2_ScreenDistortionEffect>();
            distortion.amount = 2f;
            distortion.speed = 3f;
            distortion.Draw(chart, null, material, 5);
            // Drawing before the effect has built its mesh records no mesh draw.
            Assert.Empty(Draws("Mesh"));
            var shaft = new GameObject("Sun").AddComponent<MOGO2_LightShaftEffect>();
            shaft.transform.position = new Vector3(0f, 0f, 10f);
            bloom.ScreenDistortion = distortion;
            bloom.LightShaft = shaft;
            EngineHost.ScreenWidth = 1920;
            EngineHost.ScreenHeight = 1080;
            EngineHost.Frame();
            last = EngineHost.Draws.Last();
            // The grid mesh is expected to have 9 * 5 = 45 vertices, and it is drawn to the screen
            // with the given material and pass.
            Assert.Equal(9 * 5, last.Mesh.vertexCount);
            Assert.Equal(new object[] { null, material, 5 }, new object[] { last.Target, last.Material, last.Pass });
            // The amount and speed land in x and y.
            Assert.Equal(new Vector4(2f, 3f, 20f, 0f), material.GetVector("_DistortParam"));
            blits = Draws("Blit");
            // The light shaft reads the first blur's output and writes back into the downscale
            // texture.
            Assert.Equal(new[] { blits[1].Target, blits[0].Target }, new[] { blits[3].Source, blits[3].Target });
            // The sun lies on the camera's axis, so it projects to the viewport centre (0.5, 0.5).
            Assert.Equal(new Vector4(0.5f, 0.5f, 0f, 0f), blits[3].Material.GetVector("_LightShaftCenter"));

            bloom.enabled = false;
            // Disabling the component removes both of its passes at once, so the next frame draws
            // the camera straight to the screen.
            Assert.Equal("", Passes(camera));
            EngineHost.Frame();
            Assert.Null(EngineHost.Draws.Single().Target);
        }

        [Fact]
        public void MeshExplosionDistortionSharesOneDistortionPassAndDrivesItsMaterial()
        {
            Camera camera = MainCamera();
            MeshExplosionDistortion first = Explosion(5f);
            MeshExplosionDistortion second = Explosion(6f);
            var rtt = Pass<RenderToTextureRenderPass>(camera, RenderPassID.RPID_RTT);
            var pass = Pass<DistortionRenderPass>(camera, RenderPassID.RPID_DISTORTION);
            Assert.Equal("RTT DISTORTION", Passes(camera));
            // Both explosions share one distortion pass, which counts its users.
            Assert.Equal(2, pass._DistortionTotalCount);

            Material material = first.GetComponent<Renderer>().material;
            float[] strengths = { 2500f, 5000f, 5000f, 0f };
            float[] alphas = { 0.75f, 0.5f, 0.25f, 1f };
            for (int frame = 0; frame < 4; frame++)
            {
                EngineHost.Frame(0.25f);
                // Each frame advances 0.25 s; after four frames the curves read their start values
                // again (strength 0, alpha 1).
                Assert.Equal(strengths[frame], material.GetFloat("_strength"), 3);
                Assert.Equal(alphas[frame], material.GetColor("_baseColor").a);
            }
            // The reciprocal of the 1280x720 screen size.
            Assert.Equal(new Vector4(1f / 1280f, 1f / 720f, 0f, 0f), material.GetVector("_screenParam"));

            // Version 0: the helper draws the distortion layer into its own texture, the scene is published
            // and, with no post-process pass, the helper's texture is copied to the screen
            var helper = CameraDraw("DistortCamera");
            // The helper renders only the distortion layer into the distortion pass's texture, and
            // the main camera renders every other layer into the RTT texture.
            Assert.Equal(new object[] { pass.RTOutput, DistortionLayer }, new object[] { helper.Target, helper.CullingMask });
            Assert.Same(rtt.RTOutput, Shader.GetGlobalTexture("_DistortionTexture"));
            var main = CameraDraw("Main Camera");
            Assert.Equal(new object[] { rtt.RTOutput, ~DistortionLayer }, new object[] { main.Target, main.CullingMask });
            var last = EngineHost.Draws.Last();
            // With no post-process pass, the final blit copies the distortion texture to the
            // screen.
            Assert.Equal(new object[] { "Blit", pass.RTOutput, null }, new object[] { last.Kind, last.Source, last.Target });

            first.enabled = false;
            // Disabling one explosion lowers the count; disabling the last removes the distortion
            // pass and the RTT pass with it.
            Assert.Equal(1, pass._DistortionTotalCount);
            second.enabled = false;
            Assert.Equal("", Passes(camera));
            EngineHost.Frame();
            // With no passes, the camera culls nothing again (-1 sets every bit).
            Assert.Equal(-1, Draws("Camera").Single().CullingMask);
        }

        [Fact]
        public void DistortionVersion1PublishesAQuarterSizeCopyOfTheSceneAndTheRTTPassOutlivesIt()
        {
            DistortionRenderPassSettings.UseVersion = 1;
            Camera camera = MainCamera();
            var bloom = Bloom(camera);
            MeshExplosionDistortion explosion = Explosion(5f);
            EngineHost.Frame();

            var rtt = Pass<RenderToTextureRenderPass>(camera, RenderPassID.RPID_RTT);
            Texture published = Shader.GetGlobalTexture("_DistortionTexture");
            // Version 1 publishes a quarter-size (320x180) copy of the RTT output, made by the
            // frame's first blit, and the helper camera then renders into the RTT texture itself.
            Assert.Equal("320x180", Size(published));
            var copy = Draws("Blit").First();
            Assert.Equal(new object[] { rtt.RTOutput, published, RenderPass.g_BlitMaterial }, new object[] { copy.Source, copy.Target, copy.Material });
            Assert.Same(rtt.RTOutput, CameraDraw("DistortCamera").Target);
            // the published copy stays out of the pool while it is bound, and goes back with the pass
            Assert.NotSame(published, RenderTexture.GetTemporary(320, 180, 0, rtt.RTOutput.format));

            // the distortion pass gone, the post-process pass keeps the RTT pass and the layer comes back
            explosion.enabled = false;
            EngineHost.Frame();
            var main = CameraDraw("Main Camera");
            // The RTT pass survives through the post-process pass, while the main camera's culling
            // mask is back to every layer.
            Assert.Equal(new object[] { rtt.RTOutput, -1 }, new object[] { main.Target, main.CullingMask });
            // Removing the distortion pass has released the published copy, so it is no longer
            // held in the temporary pool.
            Assert.DoesNotContain(published, EngineHost.TemporaryTextures);
            bloom.enabled = false;
            Assert.Equal("", Passes(camera));
        }

        [Fact]
        public void NormalDepthPassPublishesTheReplacementRenderAndColorGradingDrawsTheScene()
        {
            NormalDepthRenderPassSettings.AllowNormalDepthTotalCount = 2;
            Camera camera = MainCamera();
            // The allowed count is 2, so this first request is accepted.
            Assert.True(NormalDepthRenderPass.EnableNormalDepthRenderPassFor(camera));
            Assert.True(PostProcessRenderPass.EnablePostProcessRenderPassFor(camera));
            var post = Pass<PostProcessRenderPass>(camera, RenderPassID.RPID_POSTPROCESS);
            var chart = new Texture2D(1024, 32);
            var grading = new PostProcessColorGrading { ColorChart = chart };
            Assert.True(post.AddPostEffects(PostProcessEffectID.PPEID_BLOOMDOFCG, grading));
            EngineHost.Frame();

            var normalDepth = CameraDraw("NormalDepthCamera");
            Assert.Equal("MOGO2/Replacement/NormalDepthGeneration", normalDepth.Shader.name);
            // The normal-depth camera renders with the replacement shader at quarter size, and the
            // result is blurred twice with blit pass 2.
            Assert.Equal("320x180", Size(normalDepth.Target));
            var blurs = Draws("Blit");
            Assert.True(blurs.Length == 2 && blurs.All(b => b.Material == RenderPass.g_BlitMaterial && b.Pass == 2));
            Assert.Same(normalDepth.Target, Shader.GetGlobalTexture("_GlobalNormalDepthTex"));
            // While the texture is bound as a global it is kept out of the temporary pool.
            Assert.NotSame(normalDepth.Target, RenderTexture.GetTemporary(320, 180, 16, RenderTextureFormat.ARGB32));
            // The third component is the second minus the first (18 - 0.3 = 17.7), and the fourth
            // is its reciprocal.
            Assert.Equal(new Vector4(0.3f, 18f, 17.7f, 1f / 17.7f), Shader.GetGlobalVector("_NormalDepthCameraParams"));

            Material material = grading.MateralApply;
            var quad = EngineHost.Draws.Last();
            // Colour grading finishes with a GL quad drawn to the screen, which samples the main
            // camera's render target.
            Assert.Equal(new object[] { "GL", null, material, 0 }, new object[] { quad.Kind, quad.Target, quad.Material, quad.Pass });
            Assert.Same(CameraDraw("Main Camera").Target, material.GetTexture("_MainTex"));
            Assert.Same(chart, material.GetTexture("_ClutTex"));
            // Same layout as for the bloom chart, now with h = 32.
            Assert.Equal(new Vector4(31f / 32f, 0.5f / 32f, 32f, 1f / 32f), material.GetVector("_ScaleBias"));
            grading.QualityLevel = 1;
            grading.ColorMatrix1 = new Vector4(0f, 0.5f, 0.5f, 0f);
            EngineHost.Frame();
            // Quality 1 selects pass 1 and passes ColorMatrix1 to the material.
            Assert.Equal(1, EngineHost.Draws.Last().Pass);
            Assert.Equal(new Vector4(0f, 0.5f, 0.5f, 0f), material.GetVector("_ColorMatrix1"));

            // normal-depth: refused past the allowed count, removed when the count is back to 0;
            // post-process: the last effect removed takes the post-process and RTT passes with it
            Assert.True(NormalDepthRenderPass.EnableNormalDepthRenderPassFor(camera));
            // The second request reaches the allowed count of 2, and a third is refused.
            Assert.False(NormalDepthRenderPass.EnableNormalDepthRenderPassFor(camera));
            NormalDepthRenderPass.DisableNormalDepthRenderPassFor(camera);
            // One disable leaves the pass in place while its count is still 1; the second disable
            // brings the count to 0 and removes it.
            Assert.Equal("RTT NORMALDEPTH POSTPROCESS", Passes(camera));
            NormalDepthRenderPass.DisableNormalDepthRenderPassFor(camera);
            Assert.True(post.RemovePostEffects(PostProcessEffectID.PPEID_BLOOMDOFCG));
            // The last post effect removed takes the post-process pass and, with no pass left that
            // needs it, the RTT pass.
            Assert.Equal("", Passes(camera));
        }
    }
}
