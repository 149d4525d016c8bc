/*
 * Frame-rate overlay. Update writes each frame's unscaled delta time into a 100-slot ring buffer.
 * The window shows current, lowest and highest FPS from those samples, plus one bar per sample
 * with the oldest on the left. The single instance is created on first access, survives scene
 * loads and starts disabled, so Toggle is what turns both sampling and drawing on.
 */
using UnityEngine;

namespace DevTools
{
    /// <summary>
    /// 性能视图：当前、最低、最高帧率和最近每帧耗时的柱状图
    /// </summary>
    public class PerformanceGraph : MonoBehaviour
    {
        #region Constants

        private const int SampleCount = 100;

        private const float BarWidth = 3f;

        private const float GraphHeight = 100f;

        // 柱子画满 GraphHeight 时的帧耗时（秒）
        private const float MaxFrameTime = 0.1f;

        /// <summary>
        /// 100 bars of 3 px plus 10 px of margin on each side: 320 px.
        /// </summary>
        private const float WinWidth = SampleCount * BarWidth + 20;

        /// <summary>
        /// Bars end 10 px above the window bottom, and the rest of the space above the 100 px graph
        /// holds the title and labels.
        /// </summary>
        private const float WinHeight = GraphHeight + 110;

        #endregion


        #region Members

        /// <summary>
        /// Fixed IMGUI window id; it must not equal the id of any other window shown at the same
        /// time.
        /// </summary>
        private int mWinId = 1802011442;

        private string mTitle = "性能视图";

        private Rect mWinRect = new Rect(0, 0, WinWidth, WinHeight);

        // 最近的帧耗时，环形存放
        private float[] mSamples = new float[SampleCount];

        private int mNextSample;

        private int mSampleNum;

        static PerformanceGraph sInstance;

        public static PerformanceGraph instance
        {
            get
            {
                if (sInstance == null)
                {
                    var obj = new GameObject();
                    obj.name = "PerformanceGraph";
                    sInstance = obj.AddComponent<PerformanceGraph>();
                    sInstance.enabled = false;
                    DontDestroyOnLoad(obj);
                }
                return sInstance;
            }
        }

        #endregion


        public static void Toggle()
        {
            instance.enabled = !instance.enabled;
        }

        void Update()
        {
            mSamples[mNextSample] = Time.unscaledDeltaTime;
            // mNextSample is the slot written next, so the newest sample sits just before it.
            mNextSample = (mNextSample + 1) % SampleCount;
            // Counts filled slots and stops at 100.
            if (mSampleNum < SampleCount)
                mSampleNum++;
        }

        void OnGUI()
        {
            GUIUtil.ScaleOnMobile();
            mWinRect = GUILayout.Window(mWinId, mWinRect, WinFunc, mTitle);
            GUIUtil.ResetScaleOnMobile();
        }

        void WinFunc(int id)
        {
            if (mSampleNum == 0)
                return;

            // Adding SampleCount before the modulo keeps the index non-negative when mNextSample
            // is 0: (0+100-1)%100 = 99.
            float current = mSamples[(mNextSample + SampleCount - 1) % SampleCount];
            float shortest = float.MaxValue;
            float longest = 0;
            // Slots 0 to mSampleNum-1 are exactly the filled ones, both before and after the
            // buffer wraps.
            for (int i = 0; i < mSampleNum; i++)
            {
                shortest = Mathf.Min(shortest, mSamples[i]);
                longest = Mathf.Max(longest, mSamples[i]);
            }
            GUILayout.Label(string.Format("当前 FPS: {0:F1}", 1 / current));
            // The longest frame time gives the lowest FPS; a frame of 0.05 s is 20 FPS.
            GUILayout.Label(string.Format("最低 FPS: {0:F1}", 1 / longest));
            GUILayout.Label(string.Format("最高 FPS: {0:F1}", 1 / shortest));

            // 从最旧到最新，每个采样一根柱子，高度随帧耗时
            int oldest = mSampleNum < SampleCount ? 0 : mNextSample;
            for (int i = 0; i < mSampleNum; i++)
            {
                float frameTime = mSamples[(oldest + i) % SampleCount];
                // Clamped at 0.1 s: a 0.05 s frame draws 50 px, and any frame of 0.1 s or longer
                // draws the full 100 px.
                float height = Mathf.Min(frameTime / MaxFrameTime, 1) * GraphHeight;
                // Each bar grows upward from 10 px above the window's bottom edge.
                GUI.Box(new Rect(10 + i * BarWidth, WinHeight - 10 - height, BarWidth, height), "");
            }
        }
    }
}
