/*
 * Keeps named boolean flags for the life of the process in a static dictionary created on the
 * first SetBool. GetBool returns the caller's default for keys that were never set.
 */
using System.Collections.Generic;

namespace DevTools
{
	/// <summary>
	/// 数据缓存(生命周期与程序进程相同)
	/// </summary>
	public class DataCache
	{
		static Dictionary<string, bool> sBools;

		public static bool GetBool(string key, bool defaultVal = false)
		{
			if (sBools == null ||
				!sBools.ContainsKey(key))
			{
				return defaultVal;
			}
			return sBools[key];
		}

		public static bool SetBool(string key, bool val)
		{
			if (sBools == null)
				sBools = new Dictionary<string, bool>();
			return sBools[key] = val;
		}
	}
}
