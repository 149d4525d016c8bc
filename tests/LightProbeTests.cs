/*
 * Checks fake point lighting on a light probe set supplied by EngineHost. A LightProbeMgrProxy in
 * the scene starts LightProbesManager, and each FakePointLight adds its colour times intensity,
 * attenuated by distance, to the constant spherical harmonics term of the baked probes within its
 * range. The tests compare the lit probes with that formula and compare the manager's range query
 * with a brute-force search. They also check that destroying the proxy restores the original
 * probes, check the material values of a light drawn as a mesh, and check that nothing changes
 * when the scene has no probes.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Shading.Runtime;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

namespace Tests
{
    public class LightProbeTests : System.IDisposable
    {
        public LightProbeTests()
        {
            EngineHost.Reset();
            // the manager's and the settings' statics outlive the engine's reset
            LightProbesManager.bInitialized = false;
            FakePointLightSettings.bRealLight = false;
        }

        /// <summary>
        /// Turns the real-light mode off again after each test, because one test turns it on and
        /// the static outlives the engine reset.
        /// </summary>
        public void Dispose()
        {
            FakePointLightSettings.bRealLight = false;
        }

        // 27 probes on a 3x3x3 grid, 2 m apart
        static Vector3[] Grid()
        {
            // Probe index is x + 3y + 9z in grid steps, so the centre (2, 2, 2) is probe 13, (4,
            // 2, 2) is 14 and (4, 4, 2) is 17.
            var positions = new List<Vector3>();
            for (int z = 0; z < 3; z++)
                for (int y = 0; y < 3; y++)
                    for (int x = 0; x < 3; x++)
                        positions.Add(new Vector3(x * 2f, y * 2f, z * 2f));
            return positions.ToArray();
        }

        static LightProbeMgrProxy Proxy()
        {
            // Adding the proxy is what starts the manager on the next frame, as the initialization
            // logs show.
            return new GameObject("LightProbes").AddComponent<LightProbeMgrProxy>();
        }

        static FakePointLight Light(Vector3 position, Color color, float intensity, GameObject go = null)
        {
            // The go parameter lets a light be placed on an existing object, such as the cube with
            // a renderer in the real-light test.
            go = go ?? new GameObject("FakePointLight");
            go.transform.position = position;
            var light = go.AddComponent<FakePointLight>();
            // Range 3 is the radius used for attenuation and the cut-off in the expected values
            // below.
            light.range = 3f;
            light.color = color;
            // Two keys with the same value keep the intensity constant across the curve's span.
            light.intensityCurve = new AnimationCurve(new Keyframe(0f, intensity), new Keyframe(100f, intensity));
            return light;
        }

        static float[] Channel(SphericalHarmonicsL2[] probes, int rgb, int coefficient)
        {
            // In p[rgb, coefficient], rgb 0, 1 or 2 picks red, green or blue, and coefficient 0 is
            // the constant term.
            return probes.Select(p => p[rgb, coefficient]).ToArray();
        }

        [Fact]
        public void AFakePointLightLightsTheProbesInItsRangeEveryFrame()
        {
            Vector3[] grid = Grid();
            EngineHost.SetLightProbes(grid);
            Proxy();
            Vector3 centre = new Vector3(2f, 2f, 2f);
            Light(centre, new Color(1f, 0f, 0.25f), 1.5f);

            EngineHost.Frame();

            Assert.Contains(EngineHost.Logs, l => l.Contains("LightProbesManager : Initialized"));
            Assert.Contains(EngineHost.Logs, l => l.Contains("LightProbesManager : OnLevelLoaded"));
            SphericalHarmonicsL2[] first = LightmapSettings.lightProbes.bakedProbes;
            float[] red = Channel(first, 0, 0);
            float[] blue = Channel(first, 2, 0);
            float y00 = 0.5f / Mathf.Sqrt(Mathf.PI); // the constant SH basis function
            for (int i = 0; i < grid.Length; i++)
            {
                float d = Vector3.Distance(grid[i], centre);
                // Probes farther than the range of 3 keep their default value; the corners, such
                // as (0, 0, 0) at about 3.46, are among them.
                if (d > 3f)
                {
                    Assert.True(first[i] == new SphericalHarmonicsL2(), "probe " + i + " is out of range");
                    continue;
                }
                // colour x intensity x 4 x 1/(1 + d^2/r^2) in the constant term
                Assert.Equal(1f * 1.5f * 4f / (1f + d * d / 9f) * y00, red[i], 4);
                // Blue is a quarter of red because the colour's blue is 0.25, and green stays 0
                // because the colour has none.
                Assert.Equal(red[i] * 0.25f, blue[i], 4);
                Assert.Equal(0f, first[i][1, 0]);
            }
            // Brightness falls with distance. Probe 13 at d 0 gets 6 y00, probe 14 at d 2 gets 6 x
            // 9/13 (about 4.15 y00), and probe 17 at about 2.83 gets 6 x 9/17 (about 3.18 y00).
            Assert.True(red[13] > red[14] && red[14] > red[17] && red[17] > 0f);

            // Ten more frames leave the probes unchanged, so the light's contribution is not added
            // again on each frame.
            for (int f = 0; f < 10; f++)
                EngineHost.Frame();
            Assert.Equal(first, LightmapSettings.lightProbes.bakedProbes);
        }

        [Fact]
        public void CollectLightProbesFindsExactlyTheProbesWithinTheRange()
        {
            // scattered probes, and the grid whose probes lie exactly on some ranges
            var random = new System.Random(7);
            // The fixed seed 7 makes the scattered probes and the random queries the same on every
            // run.
            var scattered = new Vector3[200];
            for (int i = 0; i < scattered.Length; i++)
                scattered[i] = new Vector3((float)random.NextDouble() * 30f - 5f, (float)random.NextDouble() * 4f, (float)random.NextDouble() * 12f);
            foreach (Vector3[] positions in new[] { scattered, Grid() })
            {
                // Each probe set starts from a fresh engine and proxy, so the manager works on
                // these positions only.
                EngineHost.Reset();
                EngineHost.SetLightProbes(positions);
                Proxy();
                EngineHost.Frame();

                // a probe exactly on the range, a point empty, points outside the probes' box, random ones
                var queries = new List<Vector4> { new Vector4(2f, 2f, 2f, 2f), new Vector4(0f, 0f, 0f, 0f),
                    new Vector4(-20f, 1f, 5f, 3f), new Vector4(-8f, 1f, 5f, 4f), new Vector4(10f, 2f, 6f, 100f) };
                // Forty random queries, with radii from 0 to 6, follow the five chosen ones.
                for (int q = 0; q < 40; q++)
                    queries.Add(new Vector4((float)random.NextDouble() * 40f - 10f, (float)random.NextDouble() * 8f - 2f,
                        (float)random.NextDouble() * 16f - 2f, (float)random.NextDouble() * 6f));
                foreach (Vector4 query in queries)
                {
                    // The brute-force answer is every probe whose squared distance is at most the
                    // squared radius, in ascending index order. The query must therefore include
                    // probes lying exactly on the range and return them in index order. On the
                    // grid, (2, 2, 2) with radius 2 gets itself and its six neighbours at exactly
                    // 2, and (0, 0, 0) with radius 0 gets probe 0.
                    var expected = Enumerable.Range(0, positions.Length)
                        .Where(i => (positions[i] - (Vector3)query).sqrMagnitude <= query.w * query.w).ToList();
                    var found = new List<int>();
                    // The bool result must be true exactly when some probe was found.
                    bool any = LightProbesManager.CollectLightProbes(query, query.w, ref found);
                    Assert.Equal(expected, found);
                    Assert.Equal(expected.Count > 0, any);
                }
            }
        }

        [Fact]
        public void LightsAddUpOnTheBakedProbesAndDestroyingTheProxyPutsTheOriginalsBack()
        {
            Vector3[] grid = Grid();
            EngineHost.SetLightProbes(grid);
            // Each baked probe gets a distinct red constant term of 0.1 i and a green one of 0.5,
            // which shows that the lights add to the baked values rather than replace them.
            var baked = new SphericalHarmonicsL2[grid.Length];
            for (int i = 0; i < grid.Length; i++)
            {
                baked[i][0, 0] = 0.1f * i;
                baked[i][1, 0] = 0.5f;
            }
            LightmapSettings.lightProbes.bakedProbes = baked;
            LightProbeMgrProxy proxy = Proxy();
            Vector3 a = new Vector3(0f, 2f, 2f), b = new Vector3(4f, 2f, 2f);
            Light(a, new Color(1f, 0f, 0f), 1f);
            // created where the first light is, moved before its probes are collected
            FakePointLight second = Light(a, new Color(0.5f, 0f, 1f), 2f);
            second.transform.position = b;

            EngineHost.Frame();

            SphericalHarmonicsL2[] lit = LightmapSettings.lightProbes.bakedProbes;
            float y00 = 0.5f / Mathf.Sqrt(Mathf.PI);
            int both = 0;
            for (int i = 0; i < grid.Length; i++)
            {
                float da = Vector3.Distance(grid[i], a), db = Vector3.Distance(grid[i], b);
                // Light a is red at intensity 1, so it adds 4/(1 + d²/9) y00 to red. Light b is
                // (0.5, 0, 1) at intensity 2, so it adds half its term to red and all of it to
                // blue, and green keeps its 0.5.
                float fromA = da <= 3f ? 4f / (1f + da * da / 9f) * y00 : 0f;
                float fromB = db <= 3f ? 2f * 4f / (1f + db * db / 9f) * y00 : 0f;
                both += fromA > 0f && fromB > 0f ? 1 : 0;
                Assert.Equal(0.1f * i + fromA + 0.5f * fromB, lit[i][0, 0], 4);
                Assert.Equal(fromB, lit[i][2, 0], 4);
                Assert.Equal(0.5f, lit[i][1, 0], 4);
            }
            // Five probes are within 3 of both lights: those at x 2 whose (y, z) is (2, 2) or one
            // step from it, at 2 or about 2.83 from each light. The diagonal ones lie at about
            // 3.46.
            Assert.Equal(5, both);

            // Destroying the proxy and running a frame restores the exact baked probes, without
            // the lights' contributions.
            Object.Destroy(proxy);
            EngineHost.Frame();
            Assert.Equal(baked, LightmapSettings.lightProbes.bakedProbes);
        }

        [Fact]
        public void ARealLightSetsItsMaterialAndSwitchesStencilAsTheCameraEntersAndLeavesItsSphere()
        {
            FakePointLightSettings.bRealLight = true;
            EngineHost.SetLightProbes(Grid());
            Proxy();
            var eye = new GameObject("Camera");
            // The MainCamera tag lets Camera.main find this camera. It sits at the origin, looking
            // along +z.
            eye.tag = "MainCamera";
            eye.AddComponent<Camera>();
            GameObject mesh = GameObject.CreatePrimitive(PrimitiveType.Cube);
            mesh.transform.localScale = Vector3.one * 4f; // the light's sphere: radius 2
            // The light is put on the cube at (0, 0, 5), so the cube's renderer is the one whose
            // material receives the light's values.
            FakePointLight light = Light(new Vector3(0f, 0f, 5f), new Color(1f, 0.5f, 0.25f), 1.5f, mesh);
            var material = new Material(Shader.Find("FakePointLight"));
            // The shared material starts with these stencil settings at 0, so the values read
            // below are set by the light.
            foreach (string name in new[] { "_StencilCompFront", "_StencilPassFrontOp", "_StencilCompBack", "_StencilPassBackOp" })
                material.SetInt(name, 0);
            mesh.GetComponent<Renderer>().sharedMaterial = material;

            EngineHost.Frame();
            // Renderer.material gives the renderer its own material instance. _LightColor holds
            // the colour in xyz and the intensity in w.
            Material own = light.GetComponent<Renderer>().material;
            Assert.Equal(new Vector4(1f, 0.5f, 0.25f, 1.5f), own.GetVector("_LightColor"));
            Vector4 posVS = own.GetVector("_LightPosVS");
            Assert.Equal(new Vector3(0f, 0f, -5f), (Vector3)posVS); // view space looks down -z
            // With the range of 3, w is 1/3.
            Assert.Equal(1f / 3f, posVS.w, 5);

            // _ZComp, then the front's compare, pass and z-fail, then the back's pass and z-fail
            int[] outside = { (int)CompareFunction.LessEqual, (int)CompareFunction.Always, (int)StencilOp.IncrementWrap, (int)StencilOp.Keep, (int)StencilOp.DecrementWrap, (int)StencilOp.Keep };
            int[] inside = { (int)CompareFunction.Always, (int)CompareFunction.Always, (int)StencilOp.Keep, (int)StencilOp.DecrementWrap, (int)StencilOp.Keep, (int)StencilOp.IncrementWrap };
            // The camera's distances from the light are 5, 1, 1.5 and 2.5, so it is inside the
            // radius-2 sphere only at z 4 and 3.5. The order goes out, in, in, out, which covers
            // both switches; at z 4, for example, _LightPosVS is (0, 0, -1).
            foreach (float z in new[] { 0f, 4f, 3.5f, 2.5f })
            {
                eye.transform.position = new Vector3(0f, 0f, z);
                EngineHost.Frame();
                bool isInside = z > 3f;
                int[] expected = isInside ? inside : outside;
                var values = new[] { "_ZComp", "_StencilCompFront", "_StencilPassFrontOp", "_StencilZFailFrontOp", "_StencilPassBackOp", "_StencilZFailBackOp" }
                    .Select(own.GetInt).ToArray();
                Assert.Equal(expected, values);
                Assert.Equal(new Vector3(0f, 0f, z - 5f), (Vector3)own.GetVector("_LightPosVS"));
            }
        }

        [Fact]
        public void WithoutLightProbesTheProxyFailsAndLightsChangeNothing()
        {
            // EngineHost.SetLightProbes is not called, so the scene has no probes. Over two frames
            // the manager logs its failure and never logs a loaded level, and the light collects
            // no probes.
            Proxy();
            FakePointLight light = Light(Vector3.zero, Color.red, 1f);
            EngineHost.Frame();
            EngineHost.Frame();
            Assert.Contains(EngineHost.Logs, l => l.Contains("LightProbesManager : OnLevelStart : failed cos the lightprobes not exist"));
            Assert.DoesNotContain(EngineHost.Logs, l => l.Contains("OnLevelLoaded"));
            Assert.Null(LightmapSettings.lightProbes);
            Assert.True(light.lightProbes == null || light.lightProbes.Count == 0);
        }
    }
}
