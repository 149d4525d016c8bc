// Stand-in for Unity's Time (UnityEngine.dll): frame times advanced by the stand-in's frame loop,
// real time from the wall clock.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// Started when this class initializes, so realtimeSinceStartup counts from then rather
        /// than from player start as in Unity.
        /// </summary>
        static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        static float s_TimeScale = 1f;

        public static float deltaTime { get; private set; }

        public static float unscaledDeltaTime { get; private set; }

        public static float time { get; private set; }

        public static float timeSinceLevelLoad
        {
            get { return time; }
        }

        public static float realtimeSinceStartup
        {
            get { return (float)s_Clock.Elapsed.TotalSeconds; }
        }

        public static float timeScale
        {
            get { return s_TimeScale; }
            set { s_TimeScale = value; }
        }

        public static float fixedDeltaTime { get; set; } = 0.02f;

        /// <summary>
        /// Internal here; Unity's Time.frameCount is public.
        /// </summary>
        internal static int frameCount { get; private set; }

        internal static void Advance(float unscaled)
        {
            frameCount++;
            unscaledDeltaTime = unscaled;
            deltaTime = unscaled * s_TimeScale;
            time += deltaTime;
        }

        internal static void ResetState()
        {
            s_TimeScale = 1f;
            deltaTime = 0f;
            unscaledDeltaTime = 0f;
            time = 0f;
            fixedDeltaTime = 0.02f;
        }
    }
}
