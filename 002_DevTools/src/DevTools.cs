/*
 * Provides an in-game developer overlay whose visibility toggles from a one-second two-finger hold
 * on mobile or the Insert key elsewhere, with other hotkeys opening panels directly. Visibility is
 * a static flag mirrored in PlayerPrefs, so ToggleDisplay needs no instance and Start restores it.
 * GMMenu builds a tree of named menus of GMItem entries, each remembering its last input in
 * PlayerPrefs under a key built from its menu path.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

////********************************////
// -AutoAddToGameObject: no
// -Dependency: MsgPanel, GMPanel, PerformanceGraph, GUIUtil, ScreenUtil
// -Usage: call DevTools.Create(), hold two fingers for a second or press Insert to show or hide
// -Commands:
//   1. DevTools.ToggleDisplay();   (Insert)
//   2. MsgPanel.Toggle();          (Home)
//   3. GMPanel.Toggle();           (PageUp)
//   4. PerformanceGraph.Toggle();  (Delete)
////********************************////
namespace DevTools
{
    public class DevTools : MonoBehaviour
    {
        const string PrefKey_DevTools = "DevTools";

        public static DevTools instance;

        private static string mDisplayName;

        public static string DisplayName
        {
            get { return mDisplayName; }
            set { mDisplayName = value; }
        }

        #region private variables

        /// <summary>
        /// Static so the static ToggleDisplay can flip it; mirrored in PlayerPrefs under
        /// PrefKey_DevTools as 1 or 0.
        /// </summary>
        static bool mDisplay;
        /// <summary>
        /// Seconds the current two-finger touch has lasted; reset whenever the touch count is not
        /// two.
        /// </summary>
        float mDoubleTouchTimer;

        bool mShowSubItems;

        GUILayoutOption mBtnHeight;
        GUILayoutOption mExpandWidthFalse;

        float mSpaceNum;

        #endregion

        //----------------------------------
        #region core

        public static void Create()
        {
            DevTools ins = FindObjectOfType<DevTools>();
            if (ins == null)
            {
                GameObject obj = new GameObject(PrefKey_DevTools);
                DontDestroyOnLoad(obj);
                instance = obj.AddComponent<DevTools>();
            }
        }

        void Start()
        {
            DisplayName = PrefKey_DevTools;

            mDisplay = PlayerPrefs.GetInt(PrefKey_DevTools, 0) == 1;

            mBtnHeight = GUILayout.Height(40f);
            mExpandWidthFalse = GUILayout.ExpandWidth(false);
            // Screen.height / 2 is integer division, so 1080 gives 540, and a DPIFactor of 2 makes
            // the gap 270.
            mSpaceNum = Screen.height / 2 / ScreenUtil.DPIFactor;
        }

        void Update()
        {
            if (Application.isMobilePlatform)
            {
                if (Input.touchCount == 2)
                {
                    // The guard stops accumulating once past the threshold, so a held touch
                    // toggles only once; lifting a finger resets the timer for the next hold.
                    if (mDoubleTouchTimer < 1)
                    {
                        mDoubleTouchTimer += Time.deltaTime;
                        if (mDoubleTouchTimer > 1)
                            ToggleDisplay();
                    }
                }
                else
                    mDoubleTouchTimer = 0;
            }
            else
            {
                // Because this is an else-if chain, at most one of these keys is handled per
                // frame.
                if (Input.GetKeyUp(KeyCode.Insert))
                    ToggleDisplay();
                else if (Input.GetKeyUp(KeyCode.Home))
                    MsgPanel.Toggle();
                else if (Input.GetKeyUp(KeyCode.PageUp))
                    GMPanel.Toggle();
                else if (Input.GetKeyUp(KeyCode.Delete))
                    PerformanceGraph.Toggle();
            }
        }

        #endregion

        //----------------------------------
        #region OnGUI

        void OnGUI()
        {
            // Returning before scaling keeps ScaleOnMobile and ResetScaleOnMobile paired.
            if (!mDisplay)
                return;

            GUIUtil.ScaleOnMobile();

            GUILayout.Space(mSpaceNum);

            // Captured before the button is drawn, so BeginHorizontal and EndHorizontal stay
            // paired even when a click flips mShowSubItems this frame; while expanded, the
            // sub-buttons sit in a row beside the main button.
            bool horizontal = mShowSubItems;
            if (horizontal)
                GUILayout.BeginHorizontal();
            if (GUILayout.Button(DisplayName, mBtnHeight, mExpandWidthFalse))
                ToggleSubItems();
            if (mShowSubItems)
                OnGUI_SubItems();
            if (horizontal)
                GUILayout.EndHorizontal();

            GUIUtil.ResetScaleOnMobile();
        }

        void OnGUI_SubItems()
        {
            if (ToggleOffIfClick("GM 面板"))
                GMPanel.Toggle();
            if (ToggleOffIfClick("性能视图"))
                PerformanceGraph.Toggle();
        }

        /// <summary>
        /// Draws a sub-button; a click collapses the sub-items and returns true so the caller opens
        /// its panel.
        /// </summary>
        bool ToggleOffIfClick(string name)
        {
            if (GUILayout.Button(name, mBtnHeight, mExpandWidthFalse))
            {
                ToggleSubItems();
                return true;
            }
            return false;
        }

        #endregion

        //----------------------------------
        #region public functions

        public static void ToggleDisplay()
        {
            mDisplay = !mDisplay;
            PlayerPrefs.SetInt(PrefKey_DevTools, mDisplay ? 1 : 0);
        }

        void ToggleSubItems()
        {
            mShowSubItems = !mShowSubItems;

            // Disables the EventSystem while the sub-items show, so uGUI stops handling input
            // under the overlay; collapsing re-enables it.
            EventSystem es = FindObjectOfType<EventSystem>();
            if (es != null)
                es.enabled = !mShowSubItems;
        }

        #endregion

    }

    public class GMItem
    {
        /// <summary>
        /// Derived from menuPath alone, so items sharing a menu path share one saved input.
        /// </summary>
        public string prefKey { get { return "GMItem_" + menuPath; } }

        public string menuPath = "";
        public string itemName = "";

        public string defaultInput = "";

        public System.Action itemFunc = null;
        public System.Action guiFunc = null;

        public GMItemType type = GMItemType.ExecuteManually;
    }

    public class GMMenu
    {
        public string menuName;
        public List<GMItem> gmItems;
        public List<GMMenu> childMenus;

        public GMMenu()
        {
            menuName = "GMMenu";
            gmItems = new List<GMItem>();
            childMenus = new List<GMMenu>();
        }

        /// <summary>
        /// Returns the first child with that exact name, else appends a new empty one, so repeated
        /// calls with one name yield the same menu.
        /// </summary>
        public GMMenu AddChildMenuIfNeed(string menuName)
        {
            foreach (var menu in this.childMenus)
            {
                if (menu.menuName == menuName)
                    return menu;
            }
            GMMenu m = new GMMenu();
            m.menuName = menuName;
            this.childMenus.Add(m);
            return m;
        }

        public void AddGMItem(string menuPath, string itemName, System.Action itemFunc, string defaultInput, System.Action guiFunc)
        {
            GMItem item = new GMItem();
            item.menuPath = menuPath;
            item.itemName = itemName;
            bool noDefaultInput = string.IsNullOrEmpty(defaultInput);
            // A null or empty defaultInput makes a manual item whose stored input falls back to
            // itemName; for example, itemName "Reset" with no default shows "Reset" until an input
            // is saved.
            item.type = noDefaultInput ? GMItemType.ExecuteManually : GMItemType.ExecuteWhenChanged;
            item.defaultInput = PlayerPrefs.GetString(item.prefKey, noDefaultInput ? itemName : defaultInput);
            item.itemFunc = itemFunc;
            item.guiFunc = guiFunc;
            this.gmItems.Add(item);
        }

        public void ExecuteGMItem(int index, string input)
        {
            // The index must lie within gmItems; the input is saved and cached before itemFunc
            // runs, so it persists even if the action throws.
            GMItem item = gmItems[index];
            PlayerPrefs.SetString(item.prefKey, input);
            item.defaultInput = input;
            item.itemFunc();
        }
        
    }
    
}
