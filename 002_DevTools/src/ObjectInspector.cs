/*
 * Draws an IMGUI inspector for an arbitrary object through reflection, letting the user edit its
 * fields, read and set its properties and invoke its methods. Each inspected object is wrapped in
 * a TargetData entry that holds its member lists and per-member caches for typed text, conversion
 * errors and method results. Entries form a stack: opening a field value, an exception, a return
 * value, a property setter or a method invoker pushes a new entry, and Return pops back. Draw must
 * run inside an OnGUI pass. Any button that changes the stack or a field closes its row and
 * returns at once so the layout groups stay balanced.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Reflection;

namespace DevTools {
    public class ObjectInspector {
        bool mShowFields;
        bool mShowProperties;
        bool mShowMethods;
        /// <summary>
        /// When false, hides fields, properties and methods whose declaring type's full name
        /// contains "UnityEngine".
        /// </summary>
        bool mShowUnityMembers;
        /// <summary>
        /// When false, hides methods, and writable properties only, whose declaring type's name
        /// contains "System". Fields are not filtered by it.
        /// </summary>
        bool mShowSysMembers;

        bool mSort = true;

        /// <summary>
        /// Always the entry currently shown. After PushTarget it is the last element of
        /// mTargetDataStack.
        /// </summary>
        TargetData mTargetData;
        List<TargetData> mTargetDataStack;

        /// <summary>
        /// A null target leaves the stack empty, and Draw then shows the missing-TargetData message
        /// until SetTarget is called.
        /// </summary>
        public ObjectInspector( object target =null ) {
            mTargetDataStack = new List<TargetData>();
            mShowFields = true;
            mShowProperties = false;
            mShowMethods = false;
            mShowUnityMembers = false;        // unity 引擎成员
            mShowSysMembers = false;          // .net 系统成员
            SetTarget(target);
        }

        /// <summary>
        /// Pushes rather than replaces, so the earlier targets stay reachable through Return. Null
        /// is ignored.
        /// </summary>
        public void SetTarget( object target ) {
            if (target == null)
                return;
            PushTarget(target);
        }

        public TargetData GetTargetData() {
            return mTargetData;
        }

        /// <summary>
        /// target.Equals(null) catches a UnityEngine.Object whose native object has been destroyed.
        /// Strings are tested before IEnumerable because string is itself enumerable and would
        /// otherwise go to the list view.
        /// </summary>
        public void Draw() {
            //***检查
            if (mTargetData == null)
                GUILayout.Label("Error: TargetData == null");
            else if (mTargetData.target == null)
                GUILayout.Label("Error: TargetData.target == null");
            else if (mTargetData.target.Equals(null))
                GUILayout.Label("Error: object had been destroied or invaild");
            else {
                //***绘制
                if (mTargetData.target is string)
                    GUILayout.Label(mTargetData.target as string);
                else if(mTargetData.target is IEnumerable) {      // 可枚举
                    Draw_Enumerable();
                } else {
                    DrawToggles();

                    if (mShowFields) {
                        GUILayout.Space(2);
                        GUILayout.Box("Fields", GUILayout.ExpandWidth(true));
                        // An invoker target shows the wrapped method's arguments and return slot
                        // instead of its own raw fields.
                        if (mTargetData.target is MethodInvokerData)
                            DrawFields_MethodInvokerData();
                        else
                            DrawFields_Common();
                    }

                    if (mShowProperties) {
                        GUILayout.Space(10);
                        GUILayout.Box("Properties", GUILayout.ExpandWidth(true));
                        DrawProperties();
                    }

                    if (mShowMethods) {
                        GUILayout.Space(10);
                        GUILayout.Box("Methods", GUILayout.ExpandWidth(true));
                        DrawMethods();
                    }
                }
            }

            // The button appears only with at least two entries, so PopTarget always has a
            // previous entry to return to.
            if (mTargetDataStack.Count > 1) {
                if (GUILayout.Button("Return"))
                    PopTarget();
            }
        }

        void PushTarget(object target) {
            SetTargetData(new TargetData(target));
            mTargetDataStack.Add(mTargetData);
        }

        void PopTarget() {
            // The entry just left is removed and the one below becomes current. Its input caches
            // are then reloaded because the child view may have changed this object through a
            // setter, an invoker or a nested edit.
            mTargetDataStack.Remove(mTargetData);
            SetTargetData(mTargetDataStack[mTargetDataStack.Count - 1]);
            RefreshTargetData();
        }

        void SetTargetData(TargetData data) {
            mTargetData = data;
        }

        void DrawToggles() {
            GUILayout.BeginHorizontal();
            mShowFields = GUILayout.Toggle(mShowFields, " Field", GUILayout.ExpandWidth(false));
            mShowProperties = GUILayout.Toggle(mShowProperties, " Prop", GUILayout.ExpandWidth(false));
            mShowMethods = GUILayout.Toggle(mShowMethods, " Method", GUILayout.ExpandWidth(false));
            GUILayout.Label(" | ", GUILayout.ExpandWidth(false));
            mShowUnityMembers = GUILayout.Toggle(mShowUnityMembers, " Unity", GUILayout.ExpandWidth(false));
            mShowSysMembers = GUILayout.Toggle(mShowSysMembers, " Sys", GUILayout.ExpandWidth(false));
            mSort = GUILayout.Toggle(mSort, " A-Z", GUILayout.ExpandWidth(false));
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// The loop index i also addresses fieldInputs and inputErrors, so those arrays are read by
        /// the same position as fieldInfos.
        /// </summary>
        void DrawFields_Common() {
            int len = mTargetData.fieldInfos.Length;
            for (int i = 0; i < len; i++) {
                FieldInfo fi = mTargetData.fieldInfos[i];

                // Names containing "BackingField" cover the storage fields generated for
                // auto-properties.
                if (fi.IsSpecialName || fi.Name.IndexOf("BackingField") != -1)   // 忽略编译器生成的
                    continue;

                //*** 忽略Unity的
                Type type = fi.DeclaringType;
                if (!mShowUnityMembers && type.ToString().IndexOf("UnityEngine") != -1)
                    continue;

                //*** 忽略某些特性
                object[] attrs = fi.GetCustomAttributes(true);
                // HasType compares exact runtime types, so only ExcludeFromObjectInspector itself
                // hides a field, not a subclass of it.
                if (TypeUtil.HasType(attrs, typeof(ExcludeFromObjectInspector)))
                    continue;
                
                Type fieldType = fi.FieldType;
                // Read again on every GUI event. For a static field, the target argument is
                // ignored.
                object value = fi.GetValue(mTargetData.target);

                GUILayout.BeginHorizontal();
                string fieldTypeName = fieldType.Name.ToShortString() + " ";
                string desc = fi.IsStatic ? "static " : "";
                string headerDesc = desc + fieldTypeName + fi.Name;
                GUILayout.Label(headerDesc, GUILayout.ExpandWidth(false));

                // Const and readonly fields fall through to the plain text display at the end.
                if (FieldInfoEx.ExCanSet(fi) ) {
                    // Primitive, string and enum fields are edited as text; everything else gets
                    // Details, Create or Delete buttons.
                    if (fieldType.CanConvertFromString()) {
                        if (value != null) {
                            // The cache is seeded from the live value on the first draw. After
                            // that it holds what the user typed, so the box does not revert while
                            // the text cannot be converted.
                            if (mTargetData.fieldInputs[i] == null)
                                mTargetData.fieldInputs[i] = value.ToString();
                            string inputVal = mTargetData.fieldInputs[i];
                            string newVal = GUILayout.TextArea(inputVal, GUILayout.ExpandWidth(true));
                            mTargetData.fieldInputs[i] = newVal;

                            // Clearing the cache as well as the field means the next frame sees
                            // null and offers Create instead of stale text.
                            if (value is string) {
                                if (GUILayout.Button("Delete", GUILayout.ExpandWidth(false))) {
                                    fi.SetValue(mTargetData.target, null);          // 删除string引用
                                    mTargetData.fieldInputs[i] = null;              // 删除编辑器缓存数据
                                    GUILayout.EndHorizontal();
                                    return;
                                }
                            }

                            // Conversion is tried only on frames where the text changed. For
                            // example, typing "12a" into an int field makes Convert throw, the
                            // field keeps its old value, and the stored exception brings up the EX
                            // button.
                            if (newVal != inputVal) {
                                mTargetData.inputErrors[i] = null;
                                try {
                                    // Converts using the runtime type of the current value.
                                    TypeUtil.SetFieldFromString(mTargetData.target, fi, value.GetType(), newVal);
                                } catch (Exception ex) {
                                    mTargetData.inputErrors[i] = ex;
                                }
                            }

                            var error = mTargetData.inputErrors[i];
                            if (error != null) {
                                // Opens the stored exception in its own entry so its message and
                                // stack can be browsed.
                                if (GUILayout.Button("EX", GUILayout.ExpandWidth(false))) {
                                    PushTarget(error);
                                    GUILayout.EndHorizontal();
                                    return;
                                }
                            }
                        } else {
                            GUILayout.Label(": null", GUILayout.ExpandWidth(false));
                            if(GUILayout.Button("Create", GUILayout.ExpandWidth(false))) {
                                // A string field receives an empty string here, and the cache is
                                // filled with that value's text so the box shows at once.
                                var newVal = TypeUtil.GetDefaultValue(fieldType);
                                fi.SetValue(mTargetData.target, newVal);
                                mTargetData.fieldInputs[i] = newVal.ToString();
                                GUILayout.EndHorizontal();
                                return;
                            }
                        }
                    } else {
                        if (value == null) {
                            GUILayout.Label(": null", GUILayout.ExpandWidth(false));
                            if (GUILayout.Button("Create", GUILayout.ExpandWidth(false))) {
                                var newVal = TypeUtil.GetDefaultValue(fieldType);
                                fi.SetValue(mTargetData.target, newVal);
                                GUILayout.EndHorizontal();
                                return;
                            }
                        } else {
                            // Inspects the field's value as a new entry on the stack.
                            if (GUILayout.Button("Details", GUILayout.ExpandWidth(false))) {
                                PushTarget(value);
                                GUILayout.EndHorizontal();
                                return;
                            }
                            if (GUILayout.Button("Delete", GUILayout.ExpandWidth(false))) {
                                fi.SetValue(mTargetData.target, null);
                                GUILayout.EndHorizontal();
                                return;
                            }
                        }
                    }
                } else {
                    // The empty string is shown as a pair of quotes so it can be told apart from a
                    // blank label.
                    if (value == null)
                        GUILayout.Label(": null");
                    else if(value.ToString() == "")
                        GUILayout.Label(": \"\"");
                    else
                        GUILayout.Label(": " + value.ToString());
                }
                GUILayout.EndHorizontal();
            }
        }

        /// <summary>
        /// Each argument of the wrapped method lives in a field of the invoker whose name comes
        /// from GetArgFieldName. That field is looked up on the invoker's runtime type, and its
        /// position in fieldInfos is found so the shared input and error caches are reused.
        /// </summary>
        void DrawFields_MethodInvokerData() {
            var methodInvokerData = mTargetData.target as MethodInvokerData;
            var type = methodInvokerData.GetType();
            var methodInfo = methodInvokerData.mMethodInfo;
            var parameters = methodInfo.GetParameters();
            var parametersLen = parameters.Length;
            for (int hi = 0; hi < parametersLen; ++hi) {
                var pm = parameters[hi];
                var pType = pm.ParameterType;
                var argName = methodInvokerData.GetArgFieldName(hi);
                var fieldInfo = type.GetField(argName, BindingFlagsCombine.All);
                var valueObj = fieldInfo.GetValue(mTargetData.target);

                GUILayout.BeginHorizontal();
                GUILayout.Label("Arg" + hi, GUILayout.ExpandWidth(false));
                var typeName = pType.ToString().ToShortString();
                GUILayout.Label(typeName, GUILayout.ExpandWidth(false));

                // Editability follows the parameter type, not the type of the value currently
                // stored.
                if (pType.CanConvertFromString()) {
                    var fieldIdx = Array.IndexOf(mTargetData.fieldInfos, fieldInfo);
                    if (valueObj != null) {
                        var inputVal = mTargetData.fieldInputs[fieldIdx];
                        var newInputVal = GUILayout.TextArea(inputVal, GUILayout.ExpandWidth(true));
                        mTargetData.fieldInputs[fieldIdx] = newInputVal;
                        if (newInputVal != inputVal) {
                            mTargetData.inputErrors[fieldIdx] = null;
                            try {
                                TypeUtil.SetFieldFromString(mTargetData.target, fieldInfo, valueObj.GetType(), newInputVal);
                            } catch (Exception ex) {
                                mTargetData.inputErrors[fieldIdx] = ex;
                            }
                        }
                        var error = mTargetData.inputErrors[fieldIdx];
                        if (error != null) {
                            if (GUILayout.Button("EX", GUILayout.ExpandWidth(false))) {
                                PushTarget(error);
                                GUILayout.EndHorizontal();
                                return;
                            }
                        }
                    } else {
                        GUILayout.Label(": null", GUILayout.ExpandWidth(false));
                        if (GUILayout.Button("Create", GUILayout.ExpandWidth(false))) {
                            var newVal = TypeUtil.GetDefaultValue(pType);
                            fieldInfo.SetValue(mTargetData.target, newVal);
                            mTargetData.fieldInputs[fieldIdx] = newVal.ToString();
                            GUILayout.EndHorizontal();
                            return;
                        }
                    }
                } else {
                    if (valueObj == null) {
                        GUILayout.Label(": null", GUILayout.ExpandWidth(false));
                        if (GUILayout.Button("Create", GUILayout.ExpandWidth(false))) {
                            var newVal = TypeUtil.GetDefaultValue(pType);
                            fieldInfo.SetValue(mTargetData.target, newVal);
                            GUILayout.EndHorizontal();
                            return;
                        }
                    } else {
                        // The button is labelled with the short type name and opens the argument
                        // value for inspection.
                        if (GUILayout.Button(typeName, GUILayout.ExpandWidth(false))) {
                            PushTarget(valueObj);
                            GUILayout.EndHorizontal();
                            return;
                        }
                        if (GUILayout.Button("Delete", GUILayout.ExpandWidth(false))) {
                            fieldInfo.SetValue(mTargetData.target, null);
                            GUILayout.EndHorizontal();
                            return;
                        }
                    }
                }

                GUILayout.EndHorizontal();
            }
            // 返回值
            GUILayout.BeginHorizontal();
            // The invoker keeps the last result in a field with a fixed name. A result whose text
            // equals the VOID marker is shown as void; convertible values are printed inline, and
            // anything else becomes a button.
            var returnInfo = type.GetField(MethodInvokerData.RETURN_FIELD_NAME, BindingFlagsCombine.All);
            var retVal = returnInfo.GetValue(mTargetData.target);
            if (retVal == null) {
                GUILayout.Label("Return: null", GUILayout.ExpandWidth(false));
            } else if (retVal.ToString() == ObjectConsoleConfig.VOID) {
                GUILayout.Label("Return: void", GUILayout.ExpandWidth(false));
            } else if (retVal.CanConvertFromString()) {
                GUILayout.Label("Return: " + retVal.ToString(), GUILayout.ExpandWidth(false));
            } else {
                GUILayout.Label("Return: ", GUILayout.ExpandWidth(false));
                if (GUILayout.Button(retVal.ToString())) {
                    PushTarget(retVal);
                    GUILayout.EndHorizontal();
                    return;
                }
            }
            GUILayout.EndHorizontal();
        }

        void DrawProperties() {
            int len = mTargetData.propertyInfos.Length;
            for (int i = 0; i < len; i++) {
                PropertyInfo pi = mTargetData.propertyInfos[i];

                Type type = pi.DeclaringType;
                //*** 忽略Unity的
                if (!mShowUnityMembers && type.ToString().IndexOf("UnityEngine") != -1)
                    continue;

                // Read-only properties of System types stay visible even with Sys off; only
                // writable ones are hidden.
                if (pi.CanWrite && mShowSysMembers==false && type.ToString().IndexOf("System") != -1)
                    continue;

                object[] attrs = pi.GetCustomAttributes(true);
                //*** 忽略某些特性
                if (TypeUtil.HasType(attrs, typeof(ExcludeFromObjectInspector)))
                    continue;
                
                GUILayout.BeginHorizontal();

                string typeName = pi.PropertyType.Name.ToShortString();
                string desc = typeName + " " + pi.Name;
                GUILayout.Label(desc, GUILayout.ExpandWidth(false));

                if (pi.CanRead) {
                    // The getter runs on every GUI event while properties are shown.
                    GUILayout.Label(": " + pi.GetValue(mTargetData.target, null), GUILayout.ExpandWidth(false));
                }

                if (pi.CanWrite) {
                    if (GUILayout.Button("Set", GUILayout.ExpandWidth(false))) {
                        // Opens a PropertySetterData entry. Its callback reloads the caches of
                        // whichever entry is current when the setter runs.
                        SwitchToPropertySetter(mTargetData.target, pi);
                        GUILayout.EndHorizontal();
                        return;
                    }
                }
                GUILayout.EndHorizontal();
            }
        }

        void DrawMethods() {
            int len = mTargetData.methodInfos.Length;
            for (int i = 0; i < len; i++) {
                MethodInfo mi = mTargetData.methodInfos[i];

                Type type = mi.DeclaringType;
                //*** 忽略Unity的
                if (!mShowUnityMembers && type.ToString().IndexOf("UnityEngine") != -1)
                    continue;

                // IsSpecialName excludes compiler-named methods such as property accessors and
                // operator overloads.
                if (mi.IsSpecialName)           // 忽略编译器生成的
                    continue;

                if (!mShowSysMembers && type.ToString().IndexOf("System") != -1)
                    continue;

                //*** 忽略某些特性
                object[] attrs = mi.GetCustomAttributes(true);
                if (TypeUtil.HasType(attrs, typeof(ExcludeFromObjectInspector)))
                    continue;
                
                GUILayout.BeginHorizontal();

                //: eg. static void SayHello(string a=null, int b=2)
                string desc1 = mi.IsStatic ? "static " : "";
                // The full return type name is trimmed after its last dot, so "System.Void"
                // becomes "Void".
                string typeName = mi.ReturnType.ToString().ToShortString() + " ";
                string desc2 = "";
                var parameters = mi.GetParameters();
                for (int j = 0; j < parameters.Length; j++) {
                    var param = parameters[j];
                    var pTypeName = param.ParameterType.Name.ToShortString();
                    var pName = param.Name;
                    if (desc2.Length > 0)
                        desc2 += ", ";
                    var defaultValStr = "";
                    // DBNull marks a parameter without a default. For example, string a = null and
                    // int b = 2 render as "String a = null, Int32 b = 2".
                    if (!(param.DefaultValue is DBNull))
                        defaultValStr = " = " + (param.DefaultValue != null ? param.DefaultValue.ToString() : "null");
                    desc2 += pTypeName + " " + pName + defaultValStr;
                }

                string desc = desc1 + typeName + mi.Name + "(" + desc2 + ")";
                GUILayout.Label(desc, GUILayout.ExpandWidth(false));

                if (GUILayout.Button("Invoke", GUILayout.ExpandWidth(false))) {
                    // Parameterless methods run immediately. Methods with parameters open an
                    // invoker entry where the arguments can be filled in first.
                    if (mi.GetParameters().Length == 0) {
                        try {
                            // A void call leaves methodReturns untouched, so the row keeps showing
                            // whatever it held before.
                            if (mi.ReturnType.ToString() == ObjectConsoleConfig.VOID)
                                mi.Invoke(mTargetData.target, null);
                            else
                                mTargetData.methodReturns[i] = mi.Invoke(mTargetData.target, null);
                        } catch (Exception ex) {
                            // An exception is stored as the result, so it can be opened through
                            // the result button like any other value.
                            mTargetData.methodReturns[i] = ex;
                        }
                        // The call may have changed the target, so the text caches are reloaded
                        // from the live values.
                        RefreshTargetData();
                    } else {
                        SwitchToMethodInvoker(mTargetData.target, mi);
                    }
                    GUILayout.EndHorizontal();
                    return;
                }

                object retVal = mTargetData.methodReturns[i];
                // Results equal to the VOID marker string hide the return row entirely.
                if ((retVal as string) != ObjectConsoleConfig.VOID) {
                    GUILayout.Label("return: ", GUILayout.ExpandWidth(false));
                    // CanConvertFromString returns false for null, so a null result reaches the
                    // next branch and is labelled "null".
                    if (retVal.CanConvertFromString()) {
                        GUILayout.Label(retVal.ToString(), GUILayout.ExpandWidth(false));
                    } else if(retVal == null) {
                        GUILayout.Label("null", GUILayout.ExpandWidth(false));
                    } else {
                        if (GUILayout.Button(retVal.ToString(), GUILayout.ExpandWidth(false))) {
                            PushTarget(retVal);
                            GUILayout.EndHorizontal();
                            return;
                        }
                    }
                }

                GUILayout.EndHorizontal();
            }
        }

        /// <summary>
        /// Lists each element under an index header and shows all of its fields as read-only name
        /// and value pairs.
        /// </summary>
        void Draw_Enumerable() {
            try {
                int index = 0;
                GUILayout.BeginVertical();
                var enumerable = mTargetData.target as IEnumerable;
                foreach (var item in enumerable) {
                    var desc = "------------ " + index + " -------------";
                    index++;
                    GUILayout.Label(desc, GUILayout.ExpandWidth(false));

                    // A null element gets only its header.
                    if (item == null)
                        continue;
                    var type = item.GetType();
                    // Fields are listed in reflection order, including non-public and static ones.
                    var fields = type.GetFields(BindingFlagsCombine.All);
                    for (int i = 0; i < fields.Length; i++) {
                        GUILayout.BeginHorizontal();
                        var fieldName = fields[i].Name;
                        var val = fields[i].GetValue(item);
                        // The full field type name is trimmed after its last dot, for example
                        // "System.Int32" becomes "Int32".
                        string fieldTypeName = fields[i].FieldType.ToShortString() + " ";
                        var desc1 = fieldTypeName + fieldName;

                        GUILayout.Label(desc1, GUILayout.ExpandWidth(false));
                        var desc2 = "";
                        if (val != null) {
                            desc2 = val.ToString();
                        }
                        GUILayout.Label(desc2, GUILayout.ExpandWidth(false));
                        GUILayout.EndHorizontal();
                    }
                }
                GUILayout.EndVertical();
            } catch (Exception e) {
                GUILayout.Label("报错了：" + e);
            }
        }

        void SwitchToPropertySetter(object target, PropertyInfo propertyInfo) {
            var setter = new PropertySetterData();
            setter.SetData(target, propertyInfo, RefreshTargetData);
            PushTarget(setter);
        }

        void SwitchToMethodInvoker(object target, MethodInfo methodInfo) {
            // Opens a MethodInvokerData entry. Its callback reloads the caches of whichever entry
            // is current when the invocation finishes.
            var invoker = new MethodInvokerData();
            invoker.SetData(target, methodInfo, RefreshTargetData);
            PushTarget(invoker);
        }

        /// <summary>
        /// Reloads only the current entry; other entries on the stack keep their cached text.
        /// </summary>
        void RefreshTargetData() {
            mTargetData.RefreshInputsDatas();
        }
    }
}
