/*
 * Xunit tests that build cameras and cubes in a simulated engine, step it with EngineHost.Frame,
 * and check what several visibility components do to renderers, scales and their own enabled
 * flags. Each test runs in a fresh instance, so the constructor's EngineHost.Reset clears objects
 * left by earlier tests. Cam, Cube and Frames are the shared setup: cameras sit at the origin and
 * turn only about y, and time advances in fixed steps. AssertNear compares vectors with a 1e-3
 * tolerance, since rotations and cube roots are not exact.
 */
using Game.Shading.Runtime;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class VisibilityTests
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so this reset runs before each one.
        /// </summary>
        public VisibilityTests()
        {
            EngineHost.Reset();
        }

        // A camera at the origin looking along +z (1280x720, 60 degrees).
        static Camera Cam(string tag = "MainCamera", float yaw = 0f)
        {
            var go = new GameObject("Camera");
            go.tag = tag;
            // Yaw turns the view about y: 90 looks along +x and 180 along -z, which puts objects
            // at positive z behind the camera.
            go.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
            return go.AddComponent<Camera>();
        }

        static GameObject Cube(Vector3 position)
        {
            // A Unity primitive cube is one metre wide, is named "Cube" and already carries a
            // renderer, which the components under test switch.
            var go = GameObject.CreatePrimitive(PrimitiveType.Cube);
            go.transform.position = position;
            return go;
        }

        /// <summary>
        /// Each step advances dt seconds, so with the default 0.05 s, Frames(2) is 0.1 s and
        /// Frames(3) is 0.15 s.
        /// </summary>
        static void Frames(int n, float dt = 0.05f)
        {
            for (int i = 0; i < n; i++) EngineHost.Frame(dt);
        }

        [Fact]
        public void InvisibleHideShowsTheRendererWhileItsScaledBoundsTouchTheFrustum()
        {
            Cam();
            // its left edge is 1 m inside the frustum, the default scale's (half its width) outside
            var edge = Cube(new Vector3(15f, 0f, 10f));
            edge.transform.localScale = new Vector3(12f, 1f, 1f);
            edge.AddComponent<InvisibleHide>();
            var ahead = Cube(new Vector3(0f, 0f, 10f)).AddComponent<InvisibleHide>();
            Frames(1);
            Assert.True(ahead.GetComponent<Renderer>().enabled);
            Assert.False(edge.GetComponent<Renderer>().enabled);

            ahead.transform.position = new Vector3(0f, 0f, -10f);
            Frames(2);   // 0.1 s: not checked yet
            Assert.True(ahead.GetComponent<Renderer>().enabled);
            // This brings the total to 0.25 s, by which time the check has run and seen the cube
            // behind the camera.
            Frames(3);
            Assert.False(ahead.GetComponent<Renderer>().enabled);
        }

        [Fact]
        public void FrustumCullingProxySwitchesItsParentsRendererWithTheFrustum()
        {
            var cam = Cam();
            var cube = Cube(new Vector3(0f, 0f, 10f));
            cube.transform.localScale = new Vector3(2f, 3f, 4f);
            // The parent renderer is switched off by hand, so the assert after two frames shows
            // that the proxy, not the setup, turned it back on.
            cube.AddComponent<FrustumCullingProxy>();
            var parentRenderer = cube.GetComponent<Renderer>();
            parentRenderer.enabled = false;
            Frames(2);

            // The proxy child's name is the parent's name ("Cube") followed by "_FCProxy".
            Transform proxy = cube.transform.Find("Cube_FCProxy");
            Assert.NotNull(proxy);
            Mesh mesh = proxy.GetComponent<MeshFilter>().sharedMesh;
            Assert.Equal(3, mesh.vertexCount);
            // The three-vertex proxy mesh spans the parent's local scale, so it culls with the
            // same extent as the scaled cube.
            Assert.Equal(new Vector3(2f, 3f, 4f), mesh.bounds.size);
            Assert.True(proxy.GetComponent<MeshRenderer>() && proxy.GetComponent<FrustumCulling>());
            Assert.True(parentRenderer.enabled);

            // Turning the camera 180 degrees puts the cube at z=10 behind it, and turning it back
            // brings the cube into view again.
            cam.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
            Frames(2);
            Assert.False(parentRenderer.enabled);
            cam.transform.rotation = Quaternion.identity;
            Frames(2);
            Assert.True(parentRenderer.enabled);
        }

        [Fact]
        public void LightStreakEyeDependentScalesByTheCubedReflectionFactorAndFacesTheCamera()
        {
            var cam = Cam();
            // the parent's down axis is -z, the light comes along -z and reflects to +z
            var parent = new GameObject("Lamp");
            parent.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            var streak = new GameObject("Streak");
            streak.transform.SetParent(parent.transform);
            streak.transform.localScale = new Vector3(2f, 2f, 2f);
            streak.AddComponent<LightStreakEyeDependent>().lightDirZ = -1f;

            cam.transform.position = new Vector3(0f, 0f, 10f);
            Frames(1);
            // With the camera straight along +z the factor is 1, so the scale is unchanged and the
            // streak faces the camera.
            AssertNear(new Vector3(2f, 2f, 2f), streak.transform.localScale);
            AssertNear(Vector3.forward, streak.transform.forward);

            cam.transform.position = new Vector3(0f, 10f, 10f);
            Frames(1);
            float f = Mathf.Sqrt(0.5f);
            // Here the direction to the camera is (0, 0.707, 0.707), so the factor is 0.707, its
            // cube is about 0.354, and the scale becomes about 0.707 per axis.
            AssertNear(new Vector3(2f, 2f, 2f) * (f * f * f), streak.transform.localScale);
            AssertNear(new Vector3(0f, f, f), streak.transform.forward);

            cam.transform.position = new Vector3(10f, 0f, 1.5f);   // factor 0.15
            Frames(1);
            // Cubing 0.15 would leave about 0.0066 per axis, which fails the tolerance, so a
            // factor this small must give an exact zero scale.
            AssertNear(Vector3.zero, streak.transform.localScale);
        }

        [Fact]
        public void LightStreakOcclusionFadesOutOffScreenOrOccludedAndBackWhenClear()
        {
            Cam("Untagged");                            // sees the streak
            var main = Cam("MainCamera", 90f);          // looks along +x: the streak is off its screen
            var streak = Cube(new Vector3(2f, 0f, 10f));
            var occlusion = streak.AddComponent<LightStreakOcclusion>();
            Frames(6);   // seen by the first camera and tested at once, then 0.25 s of fading
            float x = streak.transform.localScale.x;
            Assert.True(x > 0.2f && x < 0.8f, "half way: " + x);
            // After eight more frames, 0.65 s of fading in all, the scale has reached zero.
            Frames(8);
            AssertNear(Vector3.zero, streak.transform.localScale);

            main.transform.rotation = Quaternion.identity;
            // Facing +z, the main camera now sees the streak, and 0.7 s is enough for the scale to
            // grow back to one.
            Frames(14);
            AssertNear(Vector3.one, streak.transform.localScale);

            // The wall sits at the midpoint of the line from both cameras at the origin to the
            // streak, so it blocks that line only while it is on the occluder layer.
            var wall = Cube(new Vector3(1f, 0f, 5f));
            wall.layer = LayerMask.NameToLayer("LightStreakOccluder");
            Frames(14);
            AssertNear(Vector3.zero, streak.transform.localScale);
            wall.layer = 0;
            Frames(14);
            AssertNear(Vector3.one, streak.transform.localScale);

            streak.transform.position = new Vector3(0f, 0f, -10f);   // behind both cameras
            Frames(2);
            Assert.False(occlusion.enabled);
        }

        [Fact]
        public void RainsplashBoxesShareTheManagersMeshAndRunOnlyWhileVisible()
        {
            var cam = Cam();
            var manager = new GameObject("Rain").AddComponent<RainsplashManager>();
            RainsplashBox Box(Vector3 position)
            {
                var go = new GameObject("Box");
                go.transform.SetParent(manager.transform);
                go.transform.position = position;
                // The tilt is there so the assert below can show that the box's local rotation is
                // reset to identity.
                go.transform.rotation = Quaternion.Euler(10f, 20f, 30f);
                go.AddComponent<MeshFilter>();
                go.AddComponent<MeshRenderer>();
                return go.AddComponent<RainsplashBox>();
            }
            var ahead = Box(new Vector3(0f, -2f, 30f));
            var behind = Box(new Vector3(0f, -2f, -30f));
            Frames(1);

            Assert.Equal(Quaternion.identity, ahead.transform.localRotation);
            Mesh mesh = ahead.GetComponent<MeshFilter>().sharedMesh;
            Assert.Same(mesh, behind.GetComponent<MeshFilter>().sharedMesh);
            // Four vertices per splash, one quad each; the flat y size and the x range show the
            // splashes are spread over a level area about areaSize wide.
            Assert.Equal(manager.splashCount * 4, mesh.vertexCount);
            Assert.True(mesh.bounds.size.x > manager.areaSize * 0.8f && mesh.bounds.size.x <= manager.areaSize + manager.splashSize);
            Assert.Equal(0f, mesh.bounds.size.y);
            Assert.True(ahead.enabled);
            Assert.False(behind.enabled);

            cam.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
            Frames(1);
            Assert.False(ahead.enabled);
            Assert.True(behind.enabled);
        }

        static void AssertNear(Vector3 expected, Vector3 actual)
        {
            // The message prints both vectors, so a failure shows how far off the value is.
            Assert.True((expected - actual).magnitude < 1e-3f, "expected " + expected + ", got " + actual);
        }
    }
}
