/*
 * Scales IMGUI drawing on mobile platforms and restores the previous matrix afterwards. Call
 * ScaleOnMobile and ResetScaleOnMobile as a pair within one OnGUI pass, because the saved matrix
 * is a single static slot that the next ScaleOnMobile overwrites.
 */
using UnityEngine;

namespace DevTools
{
	/// <summary>
	/// GUI工具
	/// </summary>
	public  class GUIUtil
	{
        private static Matrix4x4 sLastGUIMatrix;
        
		/// <summary>
		/// 在移动平台上缩放OnGUI
		/// </summary>
		public static void ScaleOnMobile()
		{
			if (Application.isMobilePlatform)
			{
                sLastGUIMatrix = GUI.matrix;
				// Ratio of the current resolution width to the width captured when ScreenUtil was
				// first used. It is then multiplied by DPIFactor; for example, 1080/1080 with a
				// 300 dpi factor of 2 gives a uniform scale of 2.
				var scaleFactor = (float)Screen.currentResolution.width / ScreenUtil.DefaultWidth;
				var totalFactor = ScreenUtil.DPIFactor * scaleFactor;
				GUI.matrix = Matrix4x4.Scale(new Vector3(totalFactor, totalFactor, totalFactor));
			}
        }

        public static void ResetScaleOnMobile()
        {
            if (Application.isMobilePlatform)
            {
                GUI.matrix = sLastGUIMatrix;
            }
        }
    }
}
