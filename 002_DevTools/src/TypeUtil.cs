/*
 * Reflection helpers used by the inspector: deciding which types can be edited as text, converting
 * text to int, uint, float, double, bool, string and enum values and assigning it to fields,
 * creating default instances, trimming namespace prefixes from names, and finding types by name
 * across the loaded assemblies.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using UnityEngine;

namespace DevTools
{
	/// <summary>
	/// Type:类型工具类
	/// </summary>
	public static class TypeUtil
	{
		/// <summary>
		/// 将字符串参数转为对应type的类型
		/// </summary>
		/// <returns>The from string.</returns>
		/// <param name="type">Type.</param>
		public static object ConvertFromString(Type type, string val)
		{
			// Only int, float, double and string are handled; any other type yields null.
			// Malformed text makes Convert throw, and the exception reaches the caller.
			if (type == typeof(int))
				return Convert.ToInt32(val);
			if (type == typeof(float))
				return Convert.ToSingle(val);
			if (type == typeof(double))
				return Convert.ToDouble(val);
			if (type == typeof(string))
				return val;
			return null;
		}

		/// <summary>
		/// val是否能转为字符串
		/// </summary>
		/// <returns><c>true</c>, if can convert from string was caned, <c>false</c> otherwise.</returns>
		/// <param name="val">Value.</param>
		public static bool CanConvertFromString(this object val)
		{
			if (val == null)
				return false;
			return CanConvertFromString(val.GetType());
		}

		/// <summary>
		/// type是否能转为字符串
		/// </summary>
		/// <returns><c>true</c>, if can convert from string was caned, <c>false</c> otherwise.</returns>
		/// <param name="val">Value.</param>
		public static bool CanConvertFromString(this Type type)
		{
			// IsPrimitive covers bool, char and the built-in numeric types but not decimal, so
			// decimal values are not editable as text.
			if (type.IsPrimitive ||
				type == typeof(string) ||
				type.IsEnum)
				return true;
			return false;
		}

		/// <summary>
		/// 容器中是否含有type类型的物体；容器为可迭代对象，类似IEnumable
		/// </summary>
		/// <returns><c>true</c>, if type was hased, <c>false</c> otherwise.</returns>
		/// <param name="container">Container.</param>
		/// <param name="type">Type.</param>
		/// <typeparam name="T">这个容器的元素类型</typeparam>
		public static bool HasType<T>(IEnumerable<T> container, Type type)
		{
			foreach (var e in container)
			{
				// The match is on the exact runtime type; derived types do not count. An empty
				// container returns false.
				if (e.GetType() == type)
					return true;
			}
			return false;
		}

		/// <summary>
		/// 返回给定类型的默认对象，仅仅对于有无参数构造函数或基本值类型的才有
		/// </summary>
		/// <returns>The default value.</returns>
		/// <param name="type">Type.</param>
		public static object GetDefaultValue(Type type)
		{
			if (type == null)
				return null;
			// A public parameterless constructor or a primitive type is instantiated by Activator.
			// A string gets "". Any other type returns null.
			if (type.GetConstructor(new Type[]{}) != null ||
				type.IsPrimitive)
				return Activator.CreateInstance(type);
			if (type == typeof(string))
				return "";
			return null;
		}

		public static void SetFieldFromString(object target, FieldInfo fieldInfo, Type fieldValType, string strFieldVal)
		{
			// Types outside the listed ones fall through with no assignment and no exception.
			// Conversion failures from Convert throw to the caller.
			if (fieldValType == typeof(int))
				fieldInfo.SetValue(target, Convert.ToInt32(strFieldVal));
			else if (fieldValType == typeof(uint))
				fieldInfo.SetValue(target, Convert.ToUInt32(strFieldVal));
			else if (fieldValType == typeof(float))
				fieldInfo.SetValue(target, Convert.ToSingle(strFieldVal));
			else if (fieldValType == typeof(double))
				fieldInfo.SetValue(target, Convert.ToDouble(strFieldVal));
			else if (fieldValType == typeof(bool))
				fieldInfo.SetValue(target, Convert.ToBoolean(strFieldVal));
			else if (fieldValType == typeof(string))
				fieldInfo.SetValue(target, strFieldVal);
			else if (fieldValType.IsEnum)
			{
				// "0" is handled first, before any lookup by member name.
				if (strFieldVal == "0")
					fieldInfo.SetValue(target, 0);
				else
				{
					// First tries the text as a case-sensitive member name, such as "Red".
					var fi = fieldValType.GetField(strFieldVal, BindingFlagsCombine.AllStatic);
					if (fi != null)
					{
						var e = fi.GetValue(null);
						fieldInfo.SetValue(target, e);
					}
					else
					{
						var fieldInfos = fieldValType.GetFields(BindingFlagsCombine.AllStatic);
						bool found = false;
						foreach (var info in fieldInfos)
						{
							var val = info.GetValue(null);
							// For an enum backed by int, GetHashCode gives the underlying value,
							// so typing "2" selects the member whose value is 2. If no member
							// matches, an exception is thrown.
							var hashCode = val.GetHashCode();
							if ((hashCode).ToString() == strFieldVal)
							{
								fieldInfo.SetValue(target, val);
								found = true;
								break;
							}
						}
						if (!found)
							throw new Exception("非法枚举值");
					}
				}
			}
		}

		public static string ToShortString<T>(this T val)
		{
			if (val == null)
				return null;
			var strVal = val.ToString();
			// Keeps only the text after the last dot, so "UnityEngine.Vector3" becomes "Vector3".
			// Text without a dot is returned unchanged.
			int idx = strVal.LastIndexOf(".");
			if (idx != -1)
				strVal = strVal.Substring(idx + 1);
			return strVal;
		}

		public static int StringToHash(string str)
		{
			return Animator.StringToHash (str);
		}

		/// <summary>
		/// 返回给定名字的类型
		/// </summary>
		/// <returns>The type.</returns>
		/// <param name="className">Class name.</param>
		public static Type GetType(string className)
		{
			if(string.IsNullOrEmpty(className))
				return null;
			
			var assemblies = AppDomain.CurrentDomain.GetAssemblies();

			// Assemblies are checked in the order AppDomain returns them, and the first match
			// wins. Assembly.GetType needs the namespace-qualified name, so "Foo" does not find
			// "DevTools.Foo".
			foreach(var a in assemblies)
			{
				Type t = a.GetType(className);
				if(t != null)
				{
					return t;
				}
			}
			
			return null;
		}
	}
}
