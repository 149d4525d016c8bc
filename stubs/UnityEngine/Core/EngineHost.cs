// Stand-in only (not Unity API): the host side of the stand-in engine. The Player, the tests and
// any run use it to set what Unity's player would know (screen, paths, platform, Java statics),
// run frames, press keys, click IMGUI controls and read back what the engine recorded.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class EngineHost
    {
        public struct DrawCall
        {
            public string Kind;
            public Texture Source;
            public RenderTexture Target;
            public Material Material;
            public int Pass;
            public Mesh Mesh;
            public Camera Camera;
            public int CullingMask;
            public Shader Shader;
        }

        static readonly string BaseDirectory = AppDomain.CurrentDomain.BaseDirectory;

        public static int ScreenWidth = 1280;
        public static int ScreenHeight = 720;
        public static float ScreenDpi = 96f;
        public static string DataPath = Path.Combine(BaseDirectory, "Data");
        public static string PersistentDataPath = Path.Combine(BaseDirectory, "persistent");
        public static string StreamingAssetsPath = Path.Combine(BaseDirectory, "StreamingAssets");
        public static string ResourcesPath = Path.Combine(BaseDirectory, "Resources");
        public static string ProjectSettingsPath = Path.Combine(BaseDirectory, "TagsAndLayers.txt");
        public static RuntimePlatform Platform = RuntimePlatform.LinuxPlayer;
        public static bool InternetReachable;
        public static int TouchCount;
        public static readonly Dictionary<string, object> JavaStatics = new Dictionary<string, object>();
        public static readonly List<string> JavaCalls = new List<string>();
        public static readonly List<int> PluginEvents = new List<int>();
        public static readonly List<string> Logs = new List<string>();
        public static readonly List<DrawCall> Draws = new List<DrawCall>();

        internal static event Action WillRenderCanvases;

        public static bool QuitRequested { get; internal set; }

        public static IList<string> Gui
        {
            get { return GuiHost.Lines; }
        }

        public static IList<RenderTexture> TemporaryTextures
        {
            get { return RenderTexture.temporaries; }
        }

        public static void Frame(float deltaTime = 1f / 30f)
        {
            EngineLoop.RunFrame(deltaTime, WillRenderCanvases);
        }

        public static void TapKey(KeyCode key)
        {
            Input.Tap(key);
        }

        public static void Click(string text, int occurrence = 0)
        {
            GuiHost.QueueClick(text, occurrence);
        }

        public static void EnterText(int index, string text)
        {
            GuiHost.QueueText(index, text);
        }

        // OnApplicationQuit to every behaviour; the Player stops running frames afterwards.
        public static void Quit()
        {
            foreach (Component component in SceneRegistry.Components())
            {
                if (component is MonoBehaviour && !component.m_Destroyed)
                {
                    Messages.Send(component, "OnApplicationQuit");
                }
            }
            QuitRequested = true;
        }

        // An animation event, as Unity's Animation or Animator fires it: the named function, with the
        // event's parameter, on every script of the animated object.
        public static void FireAnimationEvent(GameObject go, string function, object parameter)
        {
            foreach (Component component in go.m_Components.ToArray())
            {
                if (component is MonoBehaviour && !component.m_Destroyed)
                {
                    Messages.Send(component, function, parameter);
                }
            }
        }

        public static void SetLightProbes(Vector3[] positions)
        {
            LightmapSettings.lightProbes = new LightProbes(positions);
        }

        public static List<UIVertex> Vertices(Graphic graphic)
        {
            graphic.Rebuild();
            return graphic.builtVertices;
        }

        public static List<int> Triangles(Graphic graphic)
        {
            graphic.Rebuild();
            return graphic.builtIndices;
        }

        // Destroys every object and puts the engine's state back to its start, for tests.
        public static void Reset()
        {
            SceneRegistry.DestroyAll();
            foreach (Type type in typeof(EngineHost).Assembly.GetTypes())
            {
                MethodInfo reset = type.GetMethod("ResetState", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, Type.EmptyTypes, null);
                if (reset != null && !type.IsGenericTypeDefinition)
                {
                    reset.Invoke(null, null);
                }
            }
            ScreenWidth = 1280;
            ScreenHeight = 720;
            ScreenDpi = 96f;
            Platform = RuntimePlatform.LinuxPlayer;
            InternetReachable = false;
            TouchCount = 0;
            QuitRequested = false;
            JavaStatics.Clear();
            JavaCalls.Clear();
            PluginEvents.Clear();
            Logs.Clear();
            Draws.Clear();
        }
    }
}
