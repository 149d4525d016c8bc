/*
 * Named BindingFlags combinations covering public and non-public members: instance only, static
 * only, or both. TypeUtil and ObjectInspector use them for reflection lookups.
 */
using System.Reflection;

namespace DevTools
{
	/// <summary>
	/// 部分标志的合集
	/// </summary>
	public class BindingFlagsCombine
	{
		public const BindingFlags AllInstance = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
		public const BindingFlags AllStatic = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static;
		public const BindingFlags All = AllStatic | AllInstance;
	}
}
