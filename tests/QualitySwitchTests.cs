/*
 * Drives the QualitySwitch component through a mock engine by building a small scene, stepping
 * frames and clicking its GUI buttons. Each test then reads back light, shader, quality, renderer
 * and GameObject state to fix the cycle of settings each button walks through. The constructor
 * resets the engine host before each test. Scene creates every object a button acts on and adds
 * QualitySwitch last, then runs one frame so its start-up work has happened before any assertion.
 * Click always pairs a button press with a frame, so each press is handled before the test reads
 * state.
 */
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Game.PerformanceProfiler;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class QualitySwitchTests
    {
        /// <summary>
        /// The fifteen button labels in the order the switch is expected to draw them; the first
        /// test compares the drawn GUI against this list prefixed with "Button: ".
        /// </summary>
        static readonly string[] Buttons = { "ShowUI", "Shadow", "Bloom", "Shader", "Terrain", "Character", "Animation", "AlphaTest",
            "TexQuality", "Desaturate", "ShadowDist", "Particles", "Distortion", "Alpha Blend", "Test Objects" };

        /// <summary>
        /// Filled by Scene so that tests can check what each button changed; terrain stays null
        /// when the scene is built without one.
        /// </summary>
        GameObject terrain, emitter, legacyParticles;
        Light sun, lamp;
        Renderer opaque, alphaTest, alphaBlend;
        SkinnedMeshRenderer skin;
        Animator[] animators;
        GameObject[] tagged;
        ParticleSystem particles;

        public QualitySwitchTests()
        {
            // xUnit builds a new instance for each test, so every test starts from an empty engine
            // with no objects, logs, GUI or draws left over.
            EngineHost.Reset();
        }

        static T Add<T>(string name) where T : Component
        {
            return new GameObject(name).AddComponent<T>();
        }

        /// <summary>
        /// Unity's Geometry (2000), AlphaTest (2500) and Transparent (3000) queues tell the
        /// switch's opaque, cutout and blended renderers apart.
        /// </summary>
        static Material Queue(int queue)
        {
            return new Material(Shader.Find("Standard")) { renderQueue = queue };
        }

        // the performance test scene
        QualitySwitch Scene(bool fps = true, bool memory = false, bool withTerrain = true)
        {
            terrain = withTerrain ? Add<Terrain>("Terrain").gameObject : null;
            sun = Add<Light>("Sun");
            sun.type = LightType.Directional;
            // Starts disabled so that the first test can show the switch turning the directional
            // light on.
            sun.enabled = false;
            lamp = Add<Light>("Lamp");
            opaque = Add<MeshRenderer>("Opaque");
            opaque.sharedMaterial = Queue(2000);
            alphaTest = Add<MeshRenderer>("Cutout");
            alphaTest.sharedMaterial = Queue(2500);
            alphaBlend = Add<MeshRenderer>("Transparent");
            alphaBlend.sharedMaterial = Queue(3000);
            skin = Add<SkinnedMeshRenderer>("Character");
            skin.sharedMaterial = Queue(2000);
            particles = Add<ParticleSystem>("Particles");
            emitter = particles.gameObject;
            emitter.GetComponent<ParticleSystemRenderer>().sharedMaterial = Queue(3000);
            legacyParticles = Add<ParticleRenderer>("LegacyParticles").gameObject;
            legacyParticles.GetComponent<Renderer>().sharedMaterial = Queue(3000);
            animators = new[] { Add<Animator>("Hero"), Add<Animator>("Monster") };
            // Only the first animator starts with root motion, so the Animation cycle's end state,
            // with root motion on for both, is not simply the start state.
            animators[0].applyRootMotion = true;
            tagged = new[] { new GameObject("Test1"), new GameObject("Test2") };
            foreach (GameObject go in tagged)
                go.tag = "TestObject";

            // Added after every other object so that it finds them all when it starts.
            var qs = Add<QualitySwitch>("QualitySwitch");
            qs.FPSProfile = fps;
            qs.MemoryProfile = memory;
            EngineHost.Frame();
            return qs;
        }

        /// <summary>
        /// Each press is followed by a frame, so clicking twice means two separate frames, not two
        /// presses within one.
        /// </summary>
        static void Click(string button, int times = 1)
        {
            for (int i = 0; i < times; i++)
            {
                EngineHost.Click(button);
                EngineHost.Frame();
            }
        }

        static string Log(string start)
        {
            // Single throws unless exactly one log line matches, so a bare Log call also asserts
            // that its message was logged once.
            return EngineHost.Logs.Single(l => l.Contains(start));
        }

        [Fact]
        public void TheSwitchBoardStartsProfilesSwitchesAndReportsTheFrameRate()
        {
            var clock = Stopwatch.StartNew();
            QualitySwitch qs = Scene(memory: true);

            Assert.Equal(0, QualitySettings.pixelLightCount);
            Assert.True(sun.enabled);
            Assert.Equal(LightShadows.Hard, sun.shadows);
            string[] starts = { "Game Profiler Start", "FPS Statistics Start", "Memory Statistics Start" };
            // Picks out the start messages in the order they were logged: profiler first, then
            // FPS, then memory.
            Assert.Equal(starts, EngineHost.Logs.Where(l => l.Contains("Start")).Select(l => starts.First(l.Contains)));
            Assert.Equal(Buttons.Select(b => "Button: " + b), EngineHost.Gui);

            Click("Shadow");
            Assert.Equal(LightShadows.None, sun.shadows);

            // the counter shows after a second of real time: 3 frames over the time since Start
            Thread.Sleep(1050);
            EngineHost.Frame();
            float elapsed = (float)clock.Elapsed.TotalSeconds;
            string text = GameObject.Find("FPSCounter").GetComponent<GUIText>().text;
            Match figures = Regex.Match(text, "^ MS : (\\S+) FPS : (\\S+)$");
            Assert.True(figures.Success, text);
            float fps = float.Parse(figures.Groups[2].Value);
            // After three frames the rate cannot exceed 3 per second and cannot fall below 3 over
            // the whole elapsed time since the stopwatch began.
            Assert.InRange(fps, 3f / elapsed, 3f);
            // The MS figure is the frame time for the shown rate, e.g. 2.9 FPS gives about 344.83
            // ms, compared to two decimals.
            Assert.Equal(1000f / fps, float.Parse(figures.Groups[1].Value), 2);

            Object.Destroy(qs);
            EngineHost.Frame();
            // Destroying the switch also removes the counter object it created and logs the end of
            // each profile.
            Assert.Null(GameObject.Find("FPSCounter"));
            Log("Game Profiler End");
            Log("FPS Statistics End");
            Log("Memory Statistics End");
            string f = figures.Groups[2].Value, ms = figures.Groups[1].Value;
            // Only one reading was taken, so the minimum, maximum and average all equal the figure
            // the counter showed.
            Assert.Equal("[Log] FPS : min : " + f + " max : " + f + " avg : " + f, Log("FPS : min"));
            Assert.Equal("[Log] MS : min : " + ms + " max : " + ms + " avg : " + ms, Log("MS : min"));
            Match heap = Regex.Match(Log("Used Heap Size"), "min : (\\d+) Bytes max : (\\d+) Bytes");
            // The used heap must have been sampled as at least one byte, and its minimum can be no
            // larger than its maximum.
            Assert.InRange(long.Parse(heap.Groups[1].Value), 1, long.Parse(heap.Groups[2].Value));
        }

        [Fact]
        public void WithoutProfilesOnlyTheProfilerStartsAndShowUIHidesTheOtherButtons()
        {
            Scene(fps: false);
            Assert.Single(EngineHost.Logs, l => l.Contains("Start"));
            Log("Game Profiler Start");

            Click("ShowUI");
            Assert.Equal(new[] { "Button: ShowUI" }, EngineHost.Gui);
            Click("Shadow"); // not drawn, so not clicked
            Assert.Equal(LightShadows.Hard, sun.shadows);
            Click("ShowUI");
            // Pressing ShowUI a second time brings back all fifteen buttons.
            Assert.Equal(15, EngineHost.Gui.Count);

            EngineHost.Reset(); // a scene without terrain starts all the same
            Scene(fps: false, withTerrain: false);
            Assert.True(sun.enabled);
            Log("Game Profiler Start");
        }

        [Fact]
        public void CountingButtonsCycleThroughTheirSettings()
        {
            Scene();
            var shadows = new LightShadows[4];
            for (int i = 0; i < 4; i++)
            {
                Click("Shadow");
                Assert.True(sun.enabled && lamp.enabled);
                shadows[i] = sun.shadows;
            }
            // Shadow alternates the sun between no shadows and hard shadows and keeps both lights
            // on.
            Assert.Equal(new[] { LightShadows.None, LightShadows.Hard, LightShadows.None, LightShadows.Hard }, shadows);

            Assert.Equal(300, Shader.globalMaximumLOD);
            Click("Shader");
            Assert.Equal(100, Shader.globalMaximumLOD);
            Click("Shader");
            Assert.Equal(300, Shader.globalMaximumLOD);

            Click("Terrain", 2); // 3: as it was
            Assert.True(terrain.activeSelf);
            Click("Terrain"); // 0
            Assert.False(terrain.activeSelf);
            Click("Terrain"); // 1
            Assert.True(terrain.activeSelf);

            Assert.Equal(AnisotropicFiltering.Disable, QualitySettings.anisotropicFiltering);
            var filtering = new AnisotropicFiltering[4];
            var limits = new int[4];
            for (int i = 0; i < 4; i++)
            {
                Click("TexQuality");
                filtering[i] = QualitySettings.anisotropicFiltering;
                limits[i] = QualitySettings.masterTextureLimit;
            }
            // TexQuality runs a four-step cycle, and the third step also raises the master texture
            // limit to 3; the fourth puts filtering and limit back to the start values.
            Assert.Equal(new[] { AnisotropicFiltering.Enable, AnisotropicFiltering.ForceEnable, AnisotropicFiltering.ForceEnable, AnisotropicFiltering.Disable }, filtering);
            Assert.Equal(new[] { 0, 0, 3, 0 }, limits);

            var distances = new float[6];
            for (int i = 0; i < 6; i++)
            {
                Click("ShadowDist");
                distances[i] = QualitySettings.shadowDistance;
            }
            // Shadow distance steps down by 2 from 12 to 4 and then wraps back to 12.
            Assert.Equal(new[] { 10f, 8f, 6f, 4f, 12f, 10f }, distances);
        }

        [Fact]
        public void ToggleButtonsSwitchTheirPartOfTheScene()
        {
            Scene();
            Click("Character", 4);
            Assert.True(skin.enabled);
            // Four presses keep the skinned mesh visible and the fifth turns it off; one more
            // turns it back on.
            Click("Character"); // the sixth state is off
            Assert.False(skin.enabled);
            Click("Character");
            Assert.True(skin.enabled);

            Click("Animation");
            // Animation cycles three states: root motion off, animators disabled with root motion
            // on, then both on.
            Assert.All(animators, a => Assert.True(!a.applyRootMotion && a.enabled));
            Click("Animation");
            Assert.All(animators, a => Assert.True(a.applyRootMotion && !a.enabled));
            Click("Animation");
            Assert.All(animators, a => Assert.True(a.applyRootMotion && a.enabled));

            Click("AlphaTest");
            Assert.Equal(new[] { true, false, true }, new[] { opaque.enabled, alphaTest.enabled, alphaBlend.enabled });
            Click("Alpha Blend");
            // Alpha Blend hides every renderer on the Transparent queue, including the particle
            // system's renderer, while opaque renderers stay on.
            Assert.Equal(new[] { true, false, false }, new[] { opaque.enabled, alphaTest.enabled, alphaBlend.enabled });
            Assert.False(emitter.GetComponent<Renderer>().enabled);
            Click("AlphaTest");
            Click("Alpha Blend");
            Assert.Equal(new[] { true, true, true, true }, new[] { opaque.enabled, alphaTest.enabled, alphaBlend.enabled, skin.enabled });

            Click("Particles");
            Assert.False(particles.enableEmission);
            Assert.False(legacyParticles.activeSelf);
            // Particles stops emission and deactivates the legacy particle object, but keeps the
            // emitter's GameObject active.
            Assert.True(emitter.activeSelf);
            Click("Particles");
            Assert.True(particles.enableEmission && legacyParticles.activeSelf);

            Click("Test Objects");
            // Acts on the two objects tagged TestObject, toggling them inactive and back.
            Assert.All(tagged, t => Assert.False(t.activeSelf));
            Click("Test Objects");
            Assert.All(tagged, t => Assert.True(t.activeSelf));
        }
    }
}
