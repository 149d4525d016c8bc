using UnityEngine;

namespace DevTools
{
	public class ScreenUtil
	{
		/// <summary>
		/// DPI因子
		/// </summary>
		public static float DPIFactor = Application.isMobilePlatform ? Screen.dpi / 150 : 1;
		
		/// <summary>
		/// 分辨率：宽
		/// </summary>
		public static readonly int DefaultWidth = Screen.width;

		/// <summary>
		/// 分辨率：高
		/// </summary>
		public static readonly int DefaultHeight = Screen.height;
	}
}
