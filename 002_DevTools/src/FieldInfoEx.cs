using System.Reflection;

namespace DevTools
{
	/// <summary>
	/// FieldInfo的扩展方法
	/// </summary>
	public static class FieldInfoEx
	{
		/// <summary>
		/// 判断这个字段对象是否表示一个const字段。
		/// </summary>
		/// <returns><c>true</c> if ex is const the specified fieldInfo; otherwise, <c>false</c>.</returns>
		/// <param name="fieldInfo">这个字段对象</param>
		/// <remarks>
		/// http://stackoverflow.com/questions/10261824/how-can-i-get-all-constants-of-a-type-by-reflection
		/// </remarks>
		public static bool ExIsConst(this FieldInfo fieldInfo)
		{
			if (fieldInfo == null)
				return false;
			return !fieldInfo.IsInitOnly && fieldInfo.IsLiteral;
		}

		/// <summary>
		/// 判断这个字段对象是否表示一个readonly字段。
		/// </summary>
		/// <returns><c>true</c> if ex is read only the specified fieldInfo; otherwise, <c>false</c>.</returns>
		/// <param name="fieldInfo">这个字段对象</param>
		/// <remarks>
		/// http://stackoverflow.com/questions/10261824/how-can-i-get-all-constants-of-a-type-by-reflection
		/// </remarks>
		public static bool ExIsReadOnly(this FieldInfo fieldInfo)
		{
			if (fieldInfo == null)
				return false;
			return fieldInfo.IsInitOnly && !fieldInfo.IsLiteral;
		}

		/// <summary>
		/// 能否设置字段的值
		/// </summary>
		/// <returns><c>true</c>, if set was caned, <c>false</c> otherwise.</returns>
		/// <param name="fieldInfo">Field info.</param>
		public static bool ExCanSet(this FieldInfo fieldInfo)
		{
			return !fieldInfo.ExIsConst() && !fieldInfo.ExIsReadOnly();
		}
	}
}
