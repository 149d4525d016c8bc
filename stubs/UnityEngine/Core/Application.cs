// Stand-in for Unity's Application and Screen (UnityEngine.dll): platform, paths, reachability and
// screen size as the host set them on EngineHost; Quit ends the host's run after OnApplicationQuit.
namespace UnityEngine
{
    public static class Application
    {
        static int s_TargetFrameRate = -1;

        public static bool isEditor
        {
            get { return false; }
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        public static bool isMobilePlatform
        {
            get { return false; }
        }

        public static RuntimePlatform platform
        {
            get { return EngineHost.Platform; }
        }

        public static string dataPath
        {
            get { return EngineHost.DataPath; }
        }

        public static string persistentDataPath
        {
            get { return EngineHost.PersistentDataPath; }
        }

        public static string streamingAssetsPath
        {
            get { return EngineHost.StreamingAssetsPath; }
        }

        /// <summary>
        /// Always empty here, where Unity returns the last loaded level's name.
        /// </summary>
        public static string loadedLevelName
        {
            get { return ""; }
        }

        /// <summary>
        /// Never reports a carrier data network, which Unity can.
        /// </summary>
        public static NetworkReachability internetReachability
        {
            get { return EngineHost.InternetReachable ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable; }
        }

        public static int targetFrameRate
        {
            get { return s_TargetFrameRate; }
            set { s_TargetFrameRate = value; }
        }

        public static void Quit()
        {
            EngineLoop.s_QuitPending = true;
        }

        internal static void ResetState()
        {
            s_TargetFrameRate = -1;
        }
    }

    public struct Resolution
    {
        public int width { get; set; }

        public int height { get; set; }
    }

    public static class Screen
    {
        public static int width
        {
            get { return EngineHost.ScreenWidth; }
        }

        public static int height
        {
            get { return EngineHost.ScreenHeight; }
        }

        public static float dpi
        {
            get { return EngineHost.ScreenDpi; }
        }

        public static Resolution currentResolution
        {
            get { return new Resolution { width = EngineHost.ScreenWidth, height = EngineHost.ScreenHeight }; }
        }

        /// <summary>
        /// Ignores fullscreen, which Unity applies along with the size.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            EngineHost.ScreenWidth = width;
            EngineHost.ScreenHeight = height;
        }
    }
}
