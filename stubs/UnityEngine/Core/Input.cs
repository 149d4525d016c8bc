// Stand-in for Unity's Input (UnityEngine.dll): keys the host taps (EngineHost.TapKey) are down and
// up during the next frame; the touch count comes from the host.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly List<KeyCode> s_Queued = new List<KeyCode>();
        static readonly List<KeyCode> s_ThisFrame = new List<KeyCode>();

        public static bool GetKeyDown(KeyCode key)
        {
            return s_ThisFrame.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return s_ThisFrame.Contains(key);
        }

        public static int touchCount
        {
            get { return EngineHost.TouchCount; }
        }

        internal static void Tap(KeyCode key)
        {
            s_Queued.Add(key);
        }

        internal static void BeginFrame()
        {
            s_ThisFrame.Clear();
            s_ThisFrame.AddRange(s_Queued);
            s_Queued.Clear();
        }

        internal static void EndFrame()
        {
            s_ThisFrame.Clear();
        }

        internal static void ResetState()
        {
            s_Queued.Clear();
            s_ThisFrame.Clear();
        }
    }
}
