/*
 * Debug window that inspects an object through reflection. CreateObjectConsole makes a GameObject
 * with an ObjectConsole, hands the target to an ObjectInspector and takes the window title from
 * its TargetData. OnGUI draws the inspector in a draggable, scrollable IMGUI window until the
 * close button destroys it. MethodInvokerData and PropertySetterData hold what is needed to call a
 * method or set a property, keeping inputs in plain fields and bookkeeping in members marked
 * ExcludeFromObjectInspector. TargetData collects a target's fields, properties and methods, with
 * parallel arrays for inputs and return values.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace DevTools
{
	/// <summary>
	/// Marker attribute with no members. The shown classes put it on their bookkeeping fields and
	/// helper methods and leave the mArg fields, mReturn and value unmarked.
	/// </summary>
	public class ExcludeFromObjectInspector : Attribute
	{}
	
	/// <summary>
	/// GameObject查看数据
	/// </summary>
	public class BaseObjectConsoleData
	{
		/// <summary>
		/// TargetData looks this name up by reflection to title the window, so renaming mWinTitle
		/// breaks the lookup without any compile error.
		/// </summary>
		public const string WIN_TITLE_FIELD_NAME = "mWinTitle";
		
		[ExcludeFromObjectInspector]
		protected string mWinTitle;
	}
	
	/// <summary>
	/// 调用GameObject函数的数据
	/// </summary>
	public class MethodInvokerData : BaseObjectConsoleData
	{
		/// <summary>
		/// Matches the ten fields mArg0 to mArg9.
		/// </summary>
		public const int MAX_ARG = 10;
		
		/// <summary>
		/// Prefix plus index must name one of those fields, because InitArgs finds them by this
		/// string.
		/// </summary>
		public const string ARG_FIELD_NAME_PREFIX = "mArg";
		
		public const string RETURN_FIELD_NAME = "mReturn";
		
		public delegate void FinishCallback();
		
		[ExcludeFromObjectInspector]
		object mTarget;

		[ExcludeFromObjectInspector]
		public MethodInfo mMethodInfo;

		[ExcludeFromObjectInspector]
		FinishCallback mFinishedCallback;
		
		//=====================================
		//参数
		
		object mArg0 = null;
		
		object mArg1 = null;
		
		object mArg2 = null;
		
		object mArg3 = null;
		
		object mArg4 = null;
		
		object mArg5 = null;
		
		object mArg6 = null;
		
		object mArg7 = null;
		
		object mArg8 = null;
		
		object mArg9 = null;
		
		//=====================================
		//返回值
		
		protected object mReturn = null;
		
		[ExcludeFromObjectInspector]
		public void SetData(object target, MethodInfo methodInfo, FinishCallback finishCallback = null)
		{
			mTarget = target;
			mMethodInfo = methodInfo;
			mFinishedCallback = finishCallback;
			mWinTitle = target.GetType().ToString() + ": " + methodInfo.Name;
			
			InitArgs();
			// Until InvokeMethod runs, mReturn holds the return type's name, such as
			// "System.Int32".
			mReturn = mMethodInfo.ReturnType.ToString();
		}
		
		[ExcludeFromObjectInspector]
		public string GetArgFieldName(int index)
		{
			return ARG_FIELD_NAME_PREFIX + index;
		}
		
		/// <summary>
		/// 给参数获取默认值
		/// </summary>
		/// <returns>The argument default value.</returns>
		/// <param name="paramInfo">Parameter info.</param>
		[ExcludeFromObjectInspector]
		public object GetArgDefaultValue(ParameterInfo paramInfo)
		{
			// Reflection reports DBNull.Value as DefaultValue for a parameter with no default, so
			// the value for the type comes from TypeUtil instead.
			if (paramInfo.DefaultValue is System.DBNull)
			{
				var type = paramInfo.ParameterType;
				return TypeUtil.GetDefaultValue(type);
			}
			else
				return paramInfo.DefaultValue;
		}
		
		/// <summary>
		/// 调用该方法；参数来自上次输入
		/// </summary>
		public void InvokeMethod()
		{
			// Arguments are whatever the mArg fields hold now. MethodInfo.Invoke throws
			// ArgumentException when a value does not fit its parameter type, and wraps exceptions
			// thrown by the method in TargetInvocationException.
			var returnObject = mMethodInfo.Invoke(mTarget, GetArgs());
			// For void methods, mReturn keeps the type name set in SetData.
			if (mMethodInfo.ReturnType.ToString() != ObjectConsoleConfig.VOID)
				mReturn = returnObject;
			if (mFinishedCallback != null)
				mFinishedCallback();
		}
		
		[ExcludeFromObjectInspector]
		void InitArgs()
		{
			var paramInfos = mMethodInfo.GetParameters();
			var targetType = GetType();
			// Parameters past the tenth have no field, so the null check below skips them.
			for (int i = 0, count = paramInfos.Length; i < count; i++)
			{
				var argFieldName = GetArgFieldName(i);
				var fieldInfo = targetType.GetField(argFieldName, BindingFlagsCombine.All);
				if (fieldInfo == null)
					continue;
				var defaultVal = GetArgDefaultValue(paramInfos[i]);
				
				//设置这个字段值
				fieldInfo.SetValue(this, defaultVal);
			}
		}

		[ExcludeFromObjectInspector]
		object[] GetArgs()
		{
			// Array.Resize trims the array to the parameter count, so a two-parameter method gets
			// only mArg0 and mArg1; with more than ten parameters the extra slots are null.
			object[] args = new object[]{mArg0, mArg1, mArg2, mArg3, mArg4, mArg5, mArg6, mArg7, mArg8, mArg9};
			var infos = mMethodInfo.GetParameters();
			Array.Resize(ref args, infos.Length);
			return args;
		}
	}
	
	/// <summary>
	/// 修改属性的数据
	/// </summary>
	public class PropertySetterData : BaseObjectConsoleData
	{
		public delegate void FinishCallback();

		[ExcludeFromObjectInspector]
		object mTarget;

		[ExcludeFromObjectInspector]
		PropertyInfo mPropertyInfo;

		[ExcludeFromObjectInspector]
		FinishCallback mFinishedCallback;

		object value;
		
		[ExcludeFromObjectInspector]
		public void SetData(object target, PropertyInfo propertyInfo, FinishCallback finishCallback = null)
		{
			mTarget = target;
			mPropertyInfo = propertyInfo;
			mFinishedCallback = finishCallback;

			mWinTitle = mTarget.GetType().ToString() + ": " + propertyInfo.Name;
			// Starts from the type's default via TypeUtil, not from the property's current value.
			value = TypeUtil.GetDefaultValue(propertyInfo.PropertyType);
		}
		
		/// <summary>
		/// 调用该方法；参数来自上次输入
		/// </summary>
		public void Set()
		{
			// The index argument is null, so this sets only non-indexed properties.
			mPropertyInfo.SetValue(mTarget, value, null);
			if (mFinishedCallback != null)
				mFinishedCallback();
		}
	}
	
	/// <summary>
	/// 对象信息[视图数据]
	/// </summary>
	public class TargetData
	{
		/// <summary>
		/// 对象
		/// </summary>
		public object target;
		
		/// <summary>
		/// 对象字段
		/// </summary>
		public FieldInfo[] fieldInfos;
		
		/// <summary>
		/// 对象属性
		/// </summary>
		public PropertyInfo[] propertyInfos;
		
		/// <summary>
		/// 对象方法
		/// </summary>
		public MethodInfo[] methodInfos;
		
		/// <summary>
		/// 字段输入值
		/// </summary>
		public string[] fieldInputs;
		
		/// <summary>
		/// 字段输入值对应的转换错误
		/// </summary>
		public object[] inputErrors;
		
		/// <summary>
		/// 对象方法的返回值
		/// </summary>
		public object[] methodReturns;
		
		/// <summary>
		/// 窗口标题
		/// </summary>
		public string winTitle;
		
		public TargetData(object target_)
		{
			target = target_;
			var type = target.GetType();

			// These arrays keep their order: fieldInputs[i] and inputErrors[i] belong to
			// fieldInfos[i], and methodReturns[i] belongs to methodInfos[i].
			fieldInfos = type.GetFields(BindingFlagsCombine.All);
			propertyInfos = type.GetProperties(BindingFlagsCombine.All);
			methodInfos = type.GetMethods(BindingFlagsCombine.All);
			RefreshInputsDatas();
			ResetMethodReturns();
			
			
			var winTitleFieldName = BaseObjectConsoleData.WIN_TITLE_FIELD_NAME;
			// A target whose type has an mWinTitle field supplies its own title; any other target
			// is titled with its type name.
			var winTitleFieldInfo = target.GetType().GetField(winTitleFieldName, BindingFlagsCombine.All);
			if (winTitleFieldInfo == null)
				winTitle = target.GetType().ToString();
			else
                winTitle = winTitleFieldInfo.GetValue(target).ToString();
        }
		
		//用目标的字段刷新输入值
		public void RefreshInputsDatas()
		{
			var sum = fieldInfos.Length;
			fieldInputs = new String[sum];
			for (int i = 0; i < sum; i++)
			{
				var val = fieldInfos[i].GetValue(target);
				// Field values are stored as their ToString text; a null value stays null.
				fieldInputs[i] = val == null ? null : val.ToString();
			}
			// Conversion errors are reset, one slot per field, whenever the inputs are refreshed.
			inputErrors = new object[sum];
		}
		
		//重置对象方法的返回值
		public void ResetMethodReturns()
		{
			var sum = methodInfos.Length;
			methodReturns = new object[sum];
			for (int i = 0; i < sum; i++)
				methodReturns[i] = ObjectConsoleConfig.VOID;
		}
	}
	
	public class ObjectConsoleConfig
	{
		public const string VOID = "System.Void";
	}
	
	/// <summary>
	/// 检查器；可以检查一个对象的许多信息
	/// </summary>
	public class ObjectConsole : MonoBehaviour
	{
		int mWinId;

		Rect mWinRect;
		
		string mWinTitle;

		Vector2 mScrollPos;

		ObjectInspector mObjInspector;
		
		private void Awake()
		{
			// Uses this component's hash code, so each console window gets its own IMGUI id.
			mWinId = GetHashCode();
			mWinRect = new Rect(50, 50, 400, 300);
			mWinTitle = "ObjectConsole";
			mScrollPos = new Vector2();
			
			mObjInspector = new ObjectInspector(null);
		}
		
		void OnGUI()
		{
			mWinRect = GUILayout.Window(mWinId, mWinRect, WinFunc, mWinTitle);
			// Draws an empty box over the window's area on each GUI pass.
			GUI.Box(mWinRect, "");
		}
		
		void WinFunc(int winId)
		{
			mScrollPos = GUILayout.BeginScrollView(mScrollPos);
			mObjInspector.Draw(); //一切刷新动作都只应该在这个位置执行
			GUILayout.EndScrollView();
			
			if (GUILayout.Button("关闭"))
				Destroy(gameObject);
			
			// The drag area covers the whole window, so it can be dragged from any spot that no
			// control takes.
			GUI.DragWindow(new Rect(0, 0, int.MaxValue, int.MaxValue));
		}

		public static void CreateObjectConsole(object target)
		{
			var go = new GameObject();
			go.name = typeof(ObjectConsole).Name;
			var comp = go.AddComponent<ObjectConsole>();
			
			// AddComponent on an active GameObject has already run Awake, so mObjInspector exists
			// when SetTarget uses it.
			comp.SetTarget(target);
		}

		public void SetTarget(object target)
		{
			mObjInspector.SetTarget(target);
			var targetData = mObjInspector.GetTargetData();
			// The title is read once here; later changes to the target's title do not reach the
			// window.
			mWinTitle = targetData.winTitle;
		}
	}
}
