/*
 * Builds a Unity debug window that lists objects held by weak reference and opens an ObjectConsole
 * for one when its button is clicked. CreateInstance makes a single component on a GameObject that
 * survives scene loads, starting disabled so no window is drawn until enabled is set true. Objects
 * come from three lists: ones added by hand, components found by one coroutine and static field
 * values from Assembly-CSharp found by another, each coroutine running only after its Auto method
 * is called. The window filters these by toggles, or by a space-separated search over type names.
 * ObjectExplorerProxy wraps creation, adding and removing so callers need not check for the
 * instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DevTools
{
    public class ObjectExplorer : MonoBehaviour
    {
        /// <summary>
        /// Singleton set only by CreateInstance; stays null until then, which the proxy relies on
        /// to drop calls made before Init.
        /// </summary>
        static ObjectExplorer sInstance;

        public static ObjectExplorer instance
        { get { return sInstance; } }

        /// <summary>
        /// A second call returns at once, so at most one explorer GameObject is made through this
        /// path.
        /// </summary>
        public static void CreateInstance()
        {
            if (sInstance != null)
                return;
            GameObject go = new GameObject();
            go.name = "__" + typeof(ObjectExplorer).Name + "__";
            DontDestroyOnLoad(go);
            sInstance = go.AddComponent<ObjectExplorer>();
            sInstance.enabled = false;
        }

        public void Init()
        {
        }

        /// <summary>
        /// Null is ignored and an object already listed is not added twice; holding it by
        /// WeakReference lets it still be garbage collected.
        /// </summary>
        public void AddObject(object val)
        {
            AddObjectImpl(mManuallyAddedObjects, val);
        }

        public void RemoveObject(object val)
        {
            RemoveObjectImpl(mManuallyAddedObjects, val);
        }

        /// <summary>
        /// Each call starts another endless coroutine, so calling twice runs two scans side by
        /// side.
        /// </summary>
        public void AutoRetrieveNonUnityDatas()
        {
            StartCoroutine(Service_AutoRetrieveNonUnityDatas());
        }

        public void AutoRetrieveComps()
        {
            StartCoroutine(Service_AutoRetrieveComps());
        }

        int mWinId;
        Rect mWinRect;
        string mWinTitle;
        Vector2 mScrollPos;
        List<WeakReference> mManuallyAddedObjects;
        List<WeakReference> mAutoRetrievedNonUnityDatas;
        List<WeakReference> mAutoRetrievedComps;
        /// <summary>
        /// Rebuilt from the other three lists by UpdateSearchResult and shares their WeakReference
        /// instances.
        /// </summary>
        List<WeakReference> mSearchResults;
        string mSearchBarInput;
        bool mShowComps;
        bool mShowGameObjects;
        bool mShowNonUnityDatas;
        bool mShowManuallyAddObjs;
        bool mShowAutoRetrievedObjs;

        void Awake()
        {
            // Window id comes from the truncated startup time, e.g. created at 12.7 seconds gives
            // id 12.
            mWinId = (int)Time.realtimeSinceStartup;
            mWinRect = new Rect(50, 50, 400, 300);
            mWinTitle = GetType().Name;
            mScrollPos = default(Vector2);
            mManuallyAddedObjects = new List<WeakReference>();
            mAutoRetrievedComps = new List<WeakReference>();
            mAutoRetrievedNonUnityDatas = new List<WeakReference>();
            mSearchResults = new List<WeakReference>();
            mSearchBarInput = "";
            mShowComps = true;
            mShowGameObjects = true;
            mShowNonUnityDatas = true;
            mShowManuallyAddObjs = true;
            mShowAutoRetrievedObjs = true;
        }

        void OnGUI()
        {
            // GUILayout.Window returns the possibly dragged rect; storing it back keeps the window
            // where the user moved it.
            mWinRect = GUILayout.Window(mWinId, mWinRect, WinFunc, mWinTitle);
        }

        void WinFunc(int winId)
        {
            GUILayout.BeginHorizontal();
            mShowComps = GUILayout.Toggle(mShowComps, " Comp", GUILayout.ExpandWidth(false));
            mShowGameObjects = GUILayout.Toggle(mShowGameObjects, " GO", GUILayout.ExpandWidth(false));
            mShowNonUnityDatas = GUILayout.Toggle(mShowNonUnityDatas, " Data", GUILayout.ExpandWidth(false));
            GUILayout.Space(30);
            mShowManuallyAddObjs = GUILayout.Toggle(mShowManuallyAddObjs, " ManuallyAdded", GUILayout.ExpandWidth(false));
            mShowAutoRetrievedObjs = GUILayout.Toggle(mShowAutoRetrievedObjs, " AutoRetrieved", GUILayout.ExpandWidth(false));
            GUILayout.EndHorizontal();
            // Results are recomputed only when the text changes, so objects found later appear in
            // a search only after the text is edited again.
            var oldSearchInput = mSearchBarInput;
            var newSearchInput = mSearchBarInput = GUILayout.TextField(mSearchBarInput);
            if (oldSearchInput != newSearchInput)
            {
                mSearchBarInput = newSearchInput;
                UpdateSearchResult();
            }
            mScrollPos = GUILayout.BeginScrollView(mScrollPos);
            // A non-empty search shows the search results regardless of the toggles.
            if (mSearchBarInput.Length > 0)
                ShowObjects(mSearchResults);
            else
            {
                if (mShowManuallyAddObjs)
                    ShowObjects(mManuallyAddedObjects);
                if (mShowAutoRetrievedObjs && mShowComps)
                    ShowObjects(mAutoRetrievedComps);
                if (mShowAutoRetrievedObjs && mShowNonUnityDatas)
                    ShowObjects(mAutoRetrievedNonUnityDatas);
            }
            GUILayout.EndScrollView();
            // The button disables the component, which stops OnGUI and hides the window.
            if (GUILayout.Button("关闭"))
                enabled = false;
            // Called last so the controls above get mouse events first; the huge rect lets the
            // window be dragged from any spot.
            GUI.DragWindow(new Rect(0, 0, int.MaxValue, int.MaxValue));
        }

        /// <summary>
        /// Dead references are skipped, and each button is labelled with the short type name, so
        /// several objects of one type show identical buttons.
        /// </summary>
        void ShowObjects(List<WeakReference> objects)
        {
            foreach (var x in objects)
            {
                if (!x.IsAlive
                || x.Target == null)
                    continue;
                var body = x.Target;
                var name = body.GetType().Name;
                if (GUILayout.Button(name))
                    ObjectConsole.CreateObjectConsole(body);
            }
        }

        void UpdateSearchResult()
        {
            mSearchResults.Clear();
            // Example: "player ctrl" gives keys "player" and "ctrl"; a type named PlayerController
            // lowered to "playercontroller" contains both and matches. A doubled or trailing space
            // yields an empty key, and IndexOf of an empty string is 0, so that key matches every
            // type.
            var keyLowCase = mSearchBarInput.ToLower();
            var keys = keyLowCase.Split(' ');
            UpdateSearchResultImpl(keys, mManuallyAddedObjects);
            UpdateSearchResultImpl(keys, mAutoRetrievedComps);
            UpdateSearchResultImpl(keys, mAutoRetrievedNonUnityDatas);
        }

        /// <summary>
        /// Every key must occur in the lowercased type name for an object to be added; one miss
        /// breaks out early.
        /// </summary>
        void UpdateSearchResultImpl(string[] searchKeys, List<WeakReference> objects)
        {
            foreach (var x in objects)
            {
                if (!x.IsAlive
                || x.Target == null)
                    continue;
                var body = x.Target;
                var type = body.GetType().Name.ToLower();
                bool ok = true;
                foreach (var key in searchKeys)
                {
                    if (type.IndexOf(key) == -1)
                    {
                        ok = false;
                        break;
                    }
                }
                if (ok)
                    mSearchResults.Add(x);
            }
        }

        /// <summary>
        /// The comparison is by reference; a dead entry's Target is null, so it never equals the
        /// non-null obj.
        /// </summary>
        void AddObjectImpl(List<WeakReference> objects, object obj)
        {
            if (obj == null)
                return;
            foreach (var x in objects)
            {
                if (x.Target == obj)
                    return;
            }
            objects.Add(new WeakReference(obj));
        }

        /// <summary>
        /// Only the first matching entry is removed; the break is needed because the foreach would
        /// throw on its next step after the list changed.
        /// </summary>
        void RemoveObjectImpl(List<WeakReference> objects, object obj)
        {
            foreach (var x in objects)
            {
                if (x.Target == obj)
                {
                    objects.Remove(x);
                    break;
                }
            }
        }

        /// <summary>
        /// Once a second, scans static fields of matching assemblies, yielding a frame per
        /// assembly, type and field so the work is spread out; one full pass takes at least as many
        /// frames as there are fields.
        /// </summary>
        IEnumerator Service_AutoRetrieveNonUnityDatas()
        {
            const float cUpdateInterval = 1;
            while (true)
            {
                yield return new WaitForSeconds(cUpdateInterval);
                var assemblies = AppDomain.CurrentDomain.GetAssemblies();
                foreach (var assembly in assemblies)
                {
                    if (!ShouldThisRetrieveAsm(assembly.FullName))
                        continue;
                    yield return null;
                    var types = assembly.GetTypes();
                    foreach (var type in types)
                    {
                        yield return null;
                        var fields = type.GetFields(BindingFlagsCombine.AllStatic);
                        foreach (var field in fields)
                        {
                            yield return null;
                            // Open generic types have no concrete static storage to read, so they
                            // are skipped.
                            if (field.FieldType.ContainsGenericParameters)
                                continue;
                            if (field.DeclaringType.ContainsGenericParameters)
                                continue;
                            // The field's own type must also be declared in an assembly whose name
                            // contains Assembly-CSharp.
                            if (field.FieldType.AssemblyQualifiedName.IndexOf("Assembly-CSharp") == -1)
                                continue;
                            // GetValue can throw, for example if a type initializer fails; the
                            // field is then skipped silently.
                            try
                            {
                                var val = field.GetValue(null);
                                if (val == null)
                                    continue;
                                // MonoBehaviours and GameObjects are left out here, primitives,
                                // strings and enums are dropped as plain values, and types with no
                                // fields are dropped as having nothing to inspect.
                                if (val is MonoBehaviour)
                                    continue;
                                if (val is GameObject)
                                    continue;
                                if (CanConvertFromString(val))
                                    continue;
                                if (val.GetType().GetFields(BindingFlagsCombine.All).Length == 0)
                                    continue;
                                AddObjectImpl(mAutoRetrievedNonUnityDatas, val);
                            }
                            catch (Exception)
                            {

                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A substring test, so any assembly whose name contains Assembly-CSharp is accepted.
        /// </summary>
        bool ShouldThisRetrieveAsm(string asmName)
        {
            if (asmName == null)
                return false;
            if (asmName.IndexOf("Assembly-CSharp") != -1)
                return true;
            return false;
        }

        /// <summary>
        /// Once a second, purges dead entries, then adds every found MonoBehaviour except the
        /// explorer and console themselves, yielding one frame per component.
        /// </summary>
        IEnumerator Service_AutoRetrieveComps()
        {
            const float cUpdateInterval = 1;
            var selfType = typeof(ObjectExplorer);
            var consoleType = typeof(ObjectConsole);
            while (true)
            {
                yield return new WaitForSeconds(cUpdateInterval);
                ClearReclaimedObjs(mAutoRetrievedComps);
                var comps = FindObjectsOfType<MonoBehaviour>();
                foreach (var x in comps)
                {
                    var type = x.GetType();
                    if (type != selfType && type != consoleType)
                        AddObjectImpl(mAutoRetrievedComps, x);
                    yield return null;
                }
            }
        }

        /// <summary>
        /// Dead entries are collected first and removed afterwards, because removing inside the
        /// foreach over the same list would throw.
        /// </summary>
        void ClearReclaimedObjs(List<WeakReference> objects)
        {
            var reclaimedObjs = GetReclaimedObjs(objects);
            foreach (var x in reclaimedObjs)
                objects.Remove(x);
        }

        List<WeakReference> GetReclaimedObjs(List<WeakReference> objects)
        {
            var result = new List<WeakReference>();
            foreach (var x in objects)
            {
                if (!x.IsAlive)
                    result.Add(x);
            }
            return result;
        }

        public bool CanConvertFromString(object val)
        {
            if (val == null)
                return false;
            return CanConvertFromString(val.GetType());
        }

        /// <summary>
        /// Primitive covers types such as int, bool, float and char; decimal is not primitive in
        /// .NET, so it returns false here.
        /// </summary>
        public bool CanConvertFromString(Type type)
        {
            if (type.IsPrimitive || type == typeof(string))
                return true;
            if (type.IsEnum)
                return true;
            return false;
        }
    }

    public class ObjectExplorerProxy
    {
        public static void Init()
        {
            // Creates and initialises the explorer only once; later calls do nothing.
            if (ObjectExplorer.instance == null)
            {
                ObjectExplorer.CreateInstance();
                ObjectExplorer.instance.Init();
            }
        }

        public static void AddObject(object obj)
        {
            // Uses Unity's bool conversion, so calls are dropped both before Init and after the
            // explorer's GameObject is destroyed.
            if (ObjectExplorer.instance)
                ObjectExplorer.instance.AddObject(obj);
        }

        public static  void RemoveObject(object obj)
        {
            if (ObjectExplorer.instance)
                ObjectExplorer.instance.RemoveObject(obj);
        }
    }
}
