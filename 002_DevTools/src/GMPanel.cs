/*
 * Builds a runtime IMGUI debug panel whose commands toggle, count, destroy or retune scene objects
 * and engine settings, and report back through a result text. The panel is created on demand as
 * one hidden persistent GameObject, and Awake registers every command into a tree of GMMenu nodes
 * addressed by slash-separated paths. Each frame, OnGUI draws either a small expand button or a
 * draggable window holding a text input, the last result, and the current menu's submenus and
 * items; a stack of parent menus drives the back button. Choosing an item either runs it at once
 * or selects it, so that a later execute press runs it with the typed input. ExecuteCurItem splits
 * that input on spaces into mCurArgs, which command methods check with CheckArgsLen and then
 * parse. UpdateEventSys disables any EventSystem while the full window is showing, and is called
 * from Toggle and from the collapse and close buttons.
 */
using System.Collections.Generic;
using System;
using System.Reflection;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

namespace DevTools
{
    /// <summary>
    /// Lazily created singleton component; every command is a private method registered through
    /// AddGMItem, and all of them share the input, argument and result fields below.
    /// </summary>
    public class GMPanel : MonoBehaviour
    {
		/// <summary>
		/// The default size applies when the window is first created and when it leaves full-screen
		/// mode.
		/// </summary>
		private const float DefaultWinWidth = 300f;
		private const float DefaultWinHeight = 300f;

        /// <summary>
        /// Stays null until the first read of instance or the first call to Toggle.
        /// </summary>
        private static GMPanel sInstance = null;

        /// <summary>
        /// Reading this property creates the panel if needed, and the new panel starts hidden.
        /// </summary>
        public static GMPanel instance
        {
            get
            {
                CreateInstanceIfNeed();
                return sInstance;
            }
        }

        /// <summary>
        /// Handles three cases: if the panel is visible but collapsed, it is only expanded;
        /// otherwise its active state flips. The first call after creation therefore shows the
        /// panel, because the panel is created inactive. The EventSystem is then synced to the new
        /// state.
        /// </summary>
        public static void Toggle()
        {
            CreateInstanceIfNeed();
            if (sInstance.gameObject.activeSelf && sInstance.mShrink)
            {
                sInstance.mShrink = false;
            }
            else
            {
                sInstance.gameObject.SetActive(!sInstance.gameObject.activeSelf);
            }
            sInstance.UpdateEventSys();
        }

        /// <summary>
        /// AddComponent runs while the new object is still active, so Awake builds the menu tree
        /// before SetActive(false) hides the object.
        /// </summary>
        private static void CreateInstanceIfNeed()
        {
            if (sInstance == null)
            {
                var objInstance = new GameObject();
                objInstance.name = "GMPanel";
                sInstance = objInstance.AddComponent<GMPanel>();
                objInstance.SetActive(false);
                GameObject.DontDestroyOnLoad(objInstance);
                if (DevTools.instance != null)
                {
                    // Passing false as the second argument keeps the local transform values
                    // instead of preserving world position.
                    sInstance.transform.SetParent(DevTools.instance.transform, false);
                }
            }
        }

		/// <summary>
		/// IMGUI is immediate mode, so the scroll offset must live in a field to persist between
		/// frames.
		/// </summary>
		private Vector2 mScrollPos;

		/// <summary>
		/// Passed to GUILayout.Window as the fixed id that identifies this window from frame to
		/// frame.
		/// </summary>
		private int mWinId = 1801172109;
		private string mTitle = "GM 面板";
		/// <summary>
		/// OnGUI writes the value returned by GUILayout.Window back here, so drags and layout
		/// changes persist.
		/// </summary>
		private Rect mWinRect = new Rect(0, 0, DefaultWinWidth, DefaultWinHeight);
		/// <summary>
		/// Sized to the screen when the component is created; because it covers the whole window,
		/// the window can be dragged from any free spot.
		/// </summary>
		private Rect mDragAreaRect = new Rect(0, 0, UnityEngine.Screen.width, UnityEngine.Screen.height);
		/// <summary>
		/// When true, OnGUI draws only the expand button at mShrinkRect, and enableInput reports
		/// true.
		/// </summary>
		private bool mShrink = false;
		/// <summary>
		/// The collapse button moves this rect to the window's top-left corner, so the button
		/// appears where the window was.
		/// </summary>
		private Rect mShrinkRect = new Rect(0, 0, 48, 27);
		private bool mFullScreen = false;

		private GMMenu mRootMenu;
		/// <summary>
		/// The menu whose children are currently listed; the back button restores it from
		/// mMenuStack.
		/// </summary>
		private GMMenu mCurMenu;
		/// <summary>
		/// Set only for items that have a guiFunc; while it is set, that function is drawn in place
		/// of the menu list.
		/// </summary>
		private GMItem mCurItem;
		private string mCurInput;
		/// <summary>
		/// The result of splitting mCurInput on spaces. Index 0 is the command word, so parameters
		/// start at index 1.
		/// </summary>
		private string[] mCurArgs;
		private string mCurResult;
		/// <summary>
		/// An index into mCurMenu.gmItems for the item waiting for the execute button, or -1 when
		/// none is selected.
		/// </summary>
		private int mCurItemIndex = -1;
		/// <summary>
		/// Parent menus in visiting order; the last entry is the one that back returns to.
		/// </summary>
		private List<GMMenu> mMenuStack;

		private int mDefaultScreenWidth;
		private int mDefaultScreenHeight;
		/// <summary>
		/// Holds the lightmaps removed by ToggleLightmaps so they can be put back; it is null until
		/// they are first turned off.
		/// </summary>
		private LightmapData[] mLightmapDatas = null;

        /// <summary>
        /// True when the panel is hidden or collapsed; UpdateEventSys copies this value into the
        /// EventSystem's enabled flag.
        /// </summary>
        public bool enableInput
        {
            get
            {
                return !gameObject.activeSelf || mShrink;
            }
        }

        /// <summary>
        /// Every path segment except the last names a menu, and a missing menu is created on the
        /// way. For example, "A/B/C" walks from the root to A and then to B, and adds item C to B.
        /// A path with no slash adds the item directly to the root menu. The full path is also
        /// passed along with the item name.
        /// </summary>
        public void AddGMItem(string menuPath, Action executeFunc, string defaultInput = null, Action guiFunc = null)
        {
            var paths = menuPath.Split('/');
            var currMenu = mRootMenu;
            for (int i = 0, imax = paths.Length - 1; i < imax; ++i)
            {
                currMenu = currMenu.AddChildMenuIfNeed(paths[i]);
            }
            currMenu.AddGMItem(menuPath, paths[paths.Length - 1], executeFunc, defaultInput, guiFunc);
        }

        /// <summary>
        /// Registers all command groups; called once, from Awake.
        /// </summary>
        private void CreateGMItems()
        {
            AddGMItems_Performance();
            AddGMItems_Stats();
            AddGMItems_Destroy();
            AddGMItems_Graphics();
            AddGMItems_Other();
        }

        /// <summary>
        /// mRootMenu must exist before CreateGMItems, because every AddGMItem call starts its walk
        /// from it.
        /// </summary>
        private void Awake()
        {
            mRootMenu = new GMMenu();
            mCurMenu = mRootMenu;
            mCurInput = "";
            SetCurResult("");
            mMenuStack = new List<GMMenu>();
            CreateGMItems();
        }

        private void OnGUI()
        {
            GUIUtil.ScaleOnMobile();

            // In collapsed state only the expand button is drawn, and clicking it clears mShrink.
            if (mShrink)
            {
                if (GUI.Button(mShrinkRect, "展开"))
                {
                    mShrink = false;
                }
            }
            else
            {
                // WinFunc is the callback that fills the window.
                mWinRect = GUILayout.Window(mWinId, mWinRect, WinFunc, mTitle);
                GUI.Box(mWinRect, "");
                GUIUtil.ResetScaleOnMobile();
            }
        }

        /// <summary>
        /// Draws the user area first, then a row with the collapse, full-screen, close and back
        /// buttons, and finally makes the window draggable.
        /// </summary>
        private void WinFunc(int id)
        {
            UserWinFunc();

            GUILayout.BeginHorizontal();
			if (GUILayout.Button("收起"))
            {
                // UpdateEventSys runs after mShrink is set, so game UI input is re-enabled while
                // the panel is collapsed.
                mShrink = true;
                mShrinkRect.x = mWinRect.x;
                mShrinkRect.y = mWinRect.y;
                UpdateEventSys();
            }
			if (GUILayout.Button(mFullScreen ? "小屏" : "全屏"))
            {
                // Entering full screen moves the window to the origin and sizes it to the screen.
                // Leaving full screen restores only the default size, so the window stays at the
                // origin.
                mFullScreen = !mFullScreen;
                if (mFullScreen)
                {
                    mWinRect = new Rect(0, 0, Screen.width, Screen.height);
                }
                else
                {
                    mWinRect.width = DefaultWinWidth;
                    mWinRect.height = DefaultWinHeight;
                }
            }
            if (GUILayout.Button("关闭"))
            {
                // Once the object is hidden, OnGUI stops running. UpdateEventSys then gives input
                // back to the EventSystem.
                gameObject.SetActive(false);
                UpdateEventSys();
            }
            // Back first leaves a custom item view. Otherwise it pops one menu level. At the root
            // with no item open, it only clears the input and the selection.
            if (GUILayout.Button("返回"))
            {
                if (mCurItem != null)
                {
                    mCurItem = null;
                }
                else if (mMenuStack.Count > 0)
                {
                    var last = mMenuStack.Count - 1;
                    mCurMenu = mMenuStack[last];
                    mMenuStack.RemoveAt(last);
                }
                mCurInput = "";
                mCurItemIndex = -1;
            }
            GUILayout.EndHorizontal();

            // Called after the buttons, so they still receive their clicks.
            GUI.DragWindow(mDragAreaRect); 
        }

        /// <summary>
        /// The execute button runs the selected item when either a custom item or an item index is
        /// set; otherwise it falls through to SendNetMsg.
        /// </summary>
        private void UserWinFunc()
        {
            GUILayout.BeginHorizontal();
            mCurInput = GUILayout.TextArea(mCurInput);
            if (GUILayout.Button("执行"))
            {
                if (mCurItem != null || mCurItemIndex != -1)
                {
                    ExecuteCurItem();
                }
                else
                {
                    SendNetMsg();
                }
            }
            GUILayout.EndHorizontal();

			// The scroll view holds the last result, followed by either the custom item GUI or the
			// current menu's entries.
			mScrollPos = GUILayout.BeginScrollView(mScrollPos);
			if (mCurResult.Length > 0)
			{
				GUILayout.Label(mCurResult);
			}

			if (mCurItem != null)
			{
				// Called every frame while mCurItem is set, which lets an item draw its own
				// controls.
				mCurItem.guiFunc();
			}
			else if (mCurMenu != null)
			{
                var childMenus = mCurMenu.childMenus;
				for (int i = 0; i < childMenus.Count; ++i)
				{
					// Entering a submenu pushes the current menu and clears any pending item
					// selection.
					if (GUILayout.Button(childMenus[i].menuName + "/..."))
					{
						mMenuStack.Add(mCurMenu);
						mCurMenu = childMenus[i];
						mCurItemIndex = -1;
					}
				}

                var gmItems = mCurMenu.gmItems;
                for (int i = 0; i < gmItems.Count; ++i)
				{
                    var item = gmItems[i];
					// A click loads the item's default input into the text box. Items with a
					// guiFunc become mCurItem. ExecuteImmediately items run at once, through the
					// index of the click. Any other item is only selected, and its result is
					// reset, so the user can edit the arguments and then press execute.
					if (GUILayout.Button(item.itemName))
					{
						mCurInput = item.defaultInput;
						if (item.guiFunc != null)
						{
							mCurItem = item;
						}
						if (item.type == GMItemType.ExecuteImmediately)
						{
							ExecuteCurItem(i);
						}
						else
						{
							mCurItemIndex = i;
							SetCurResult("");
						}
					}
				}
			}
            GUILayout.EndScrollView();
		}

		private void SendNetMsg()
		{
			if (mCurInput.Length > 0)
			{
                SetCurResult("未实现网络消息发送命令，详见 GMPanel.SendNetMsg");
			}
			else
			{
				mCurResult = "请输入 GM 指令";
			}
		}

        /// <summary>
        /// Prefixes the local time in long time format as "[time] ". A null or empty value leaves
        /// only the timestamp.
        /// </summary>
        private void SetCurResult(string val)
        {
            mCurResult = $"[{DateTime.Now.ToLongTimeString()}] ";
			if (!string.IsNullOrEmpty(val))
				mCurResult += val;
        }

		/// <summary>
		/// Splitting on a single space means "SetFog 1 0 100" gives { "SetFog", "1", "0", "100" },
		/// and a double space produces an empty entry. mCurResult is cleared first, so a command
		/// that writes no result falls back to the completion message. A command that calls
		/// SetCurResult keeps its own text. The index argument from an immediate click overrides
		/// mCurItemIndex.
		/// </summary>
		private void ExecuteCurItem(int index=-1)
		{
			mCurArgs = mCurInput.Split(' ');
			mCurResult = "";
			if (mCurItem != null)
            {
                mCurItem.itemFunc();
            }
			else
            {
                if (index != -1)
                    mCurItemIndex = index;
                if (mCurItemIndex != -1)
                    mCurMenu.ExecuteGMItem(mCurItemIndex, mCurInput);
                else 
                    SetCurResult("执行失败：mCurItemIndex == -1");
            }
			if (string.IsNullOrEmpty(mCurResult))
				SetCurResult("执行完毕");
		}

		/// <summary>
		/// The required length counts the command word, so CheckArgsLen(2) accepts "SetFarPlane
		/// 150". On failure it writes an error without a timestamp and returns false, and every
		/// caller returns right away.
		/// </summary>
		private bool CheckArgsLen(int len)
		{
			if (mCurArgs.Length < len)
			{
				mCurResult = "指令错误参数错误";
				return false;
			}
			return true;
		}

        /// <summary>
        /// Does nothing when no active EventSystem exists.
        /// </summary>
        private void UpdateEventSys()
        {
            var eventSys = FindObjectOfType<EventSystem>();
            if (eventSys != null)
            {
                eventSys.enabled = enableInput;
            }
        }

		/// <summary>
		/// Default input strings show the argument format each command expects.
		/// </summary>
		private void AddGMItems_Graphics()
		{
            // 1.UI
            AddGMItem("图形/UI/切换 UIShader 到 UnlitTex", SetUIShader_Texture);

			// 2.场景
			AddGMItem("图形/场景/统一材质（看 Batches 消耗）", UnifySceneMaterials);
			AddGMItem("图形/场景/简化模型（看三角片消耗）", SimplifySceneMeshs);
			AddGMItem("图形/场景/Shader/切换到指定 Shader", SetMeshShader);
			AddGMItem("图形/场景/Shader/切换到 UnlitTex", SetMeshShader_Texture);
			AddGMItem("图形/场景/Shader/切换到 Diffuse", SetMeshShader_Diffuse);
			AddGMItem("图形/场景/Shader/打印使用到的 Shader", PrintMeshShaders);
			AddGMItem("图形/场景/光效/设置雾效", SetFog, "SetFog 1 0 100");
			AddGMItem("图形/场景/光效/打开或关闭 Lightmap", ToggleLightmaps);
			AddGMItem("图形/场景/光效/是否有 LightmapDatas?", HasLightmapDatas);
			AddGMItem("图形/场景/光效/光源开关", () => { ToggleBehaviours<Light>(); });
			AddGMItem("图形/场景/光效/阴影开关", ToggleShadow);
			AddGMItem("图形/场景/设置镜头远截面", SetMainCameraFarPlane, "SetFarPlane 150");

            // 3.GPU
			AddGMItem("图形/GPU/分辨率 x", SetResolution, "SetResolution 0.5");
			AddGMItem("图形/GPU/反锯齿质量", SetAALv, "SetAALv 4");
			AddGMItem("图形/GPU/贴图质量", SetMasterTextureLv, "SetMasterTextureLv 0");
			AddGMItem("图形/GPU/切换垂直同步", SwitchVSync);

            // 4.其它
            AddGMItem("图形/其它/深度贴图开关", ToggleDepthTexture);
        }

        private void SetUIShader_Texture()
        {
            SetUIShader("Unlit/Texture");
        }

        /// <summary>
        /// Applies the shader found by name to the material of every active Graphic in loaded
        /// scenes.
        /// </summary>
        private void SetUIShader(string shaderName)
        {
            Graphic[] objs = FindObjectsOfType<Graphic>();
            foreach (var obj in objs)
            {
                var currMat = obj.material;
                currMat.shader = Shader.Find(shaderName);
            }
            SetCurResult($"设置完毕，{shaderName}");
        }

		private void SetMeshShader() 
		{
            SetCurResult("待做，支持检索游戏 Shader，可以随意切换 Shader");
		}

        private void SetMeshShader_Texture()
        {
            SetMeshShader("Unlit/Texture");
        }

        private void SetMeshShader_Diffuse()
        {
            SetMeshShader("Diffuse");
        }

		/// <summary>
		/// Changes go through sharedMaterial, so every renderer that uses the same material is
		/// affected.
		/// </summary>
		private void SetMeshShader(string shaderName)
		{
			MeshRenderer[] objs = FindObjectsOfType<MeshRenderer>();
			foreach (var obj in objs)
			{
				var currMat = obj.sharedMaterial;
				currMat.shader = Shader.Find(shaderName);
			}
            SetCurResult($"设置完毕，{shaderName}");
		}

		/// <summary>
		/// The HashSet counts each shared material once, even when many renderers use it. The
		/// results go to the console log rather than to the result text.
		/// </summary>
		private void PrintMeshShaders()
		{
            var allRenderers = FindObjectsOfType<Renderer>();
            var allMats = new HashSet<Material>();
            foreach (var renderer in allRenderers)
            {
                var sharedMats = renderer.sharedMaterials;
                foreach (var mat in sharedMats)
                {
                    allMats.Add(mat);
                }
            }
            foreach (var currMat in allMats)
            {
                var shaderName = currMat.shader != null ? currMat.shader.name : "null";
                UnityEngine.Debug.LogError($"Mat: {currMat.name}, Shader: {shaderName}");
            }
		}

        private void SetMaterial()
        {
            SetCurResult("待做，支持检索游戏的材质，可以随意切换");
        }

		/// <summary>
		/// Gives every active MeshRenderer one new Diffuse material with a blank 1024x1024 texture.
		/// The previous materials are not stored anywhere.
		/// </summary>
		private void UnifySceneMaterials()
		{
            Shader diffuse = Shader.Find("Diffuse");
			if (diffuse == null)
			{
				mCurResult = "错误，找不到 UI/Default Shader";
                return;
			}
			Material mat = new Material(diffuse);
			mat.mainTexture = new Texture2D(1024, 1024);
			MeshRenderer[] objs = FindObjectsOfType<MeshRenderer>();
			for (int i = 0; i < objs.Length; ++i)
			{
				var item = objs[i];
				item.sharedMaterial = mat;
			}
		}

		/// <summary>
		/// Replaces each mesh with more than 100 vertices by a cube that covers the renderer's
		/// bounds. The bounds are read before the transform changes, the rotation is reset, and
		/// localScale takes the bounds size. The temporary cube object serves only as the mesh
		/// source and is destroyed afterwards.
		/// </summary>
		private void SimplifySceneMeshs()
		{
			GameObject obj = GameObject.CreatePrimitive(PrimitiveType.Cube);
			Mesh simpleMesh = obj.GetComponent<MeshFilter>().sharedMesh;
			MeshFilter[] meshFilters = FindObjectsOfType<MeshFilter>();
			foreach (var item in meshFilters)
			{
				if (item.sharedMesh.vertexCount <= 100) continue;
                MeshRenderer renderer = item.GetComponent<MeshRenderer>();
				if (renderer)
				{
					var t = item.transform;
					t.position = renderer.bounds.center;
					t.rotation = Quaternion.identity;
					t.localScale = renderer.bounds.size;
					item.sharedMesh = simpleMesh;
				}
			}
			Destroy(obj);
		}

		/// <summary>
		/// Whether the lightmap array is null or empty decides the direction. Turning lightmaps off
		/// saves the array into mLightmapDatas, and turning them on assigns the saved array back.
		/// </summary>
		private void ToggleLightmaps()
		{
			if (LightmapSettings.lightmaps == null || LightmapSettings.lightmaps.Length == 0)
			{
				LightmapSettings.lightmaps = mLightmapDatas;
                SetCurResult($"Lightmap 已打开");
			}
			else
			{
				mLightmapDatas = LightmapSettings.lightmaps;
				LightmapSettings.lightmaps = null;
				SetCurResult($"Lightmap 已关闭");
			}
		}

		private void HasLightmapDatas()
		{
			if (LightmapSettings.lightmaps == null || LightmapSettings.lightmaps.Length == 0)
				SetCurResult($"没有 LightmapDatas");
			else
				SetCurResult($"有 LightmapDatas");
		}

		/// <summary>
		/// The first light found decides the new state, since the first loop breaks after one
		/// element. Turning shadows back on sets every light to Soft, whatever type each light had
		/// before.
		/// </summary>
		private void ToggleShadow()
		{
	        Light[] lights = FindObjectsOfType<Light>();
            if (lights.Length > 0)
            {
    			var isActive = false;
    			foreach (var light in lights)
    			{
    				isActive = (light.shadows != LightShadows.None);
    				break;
    			}
    			foreach (var light in lights)
    			{
    				light.shadows = isActive ? LightShadows.None : LightShadows.Soft;
    			}
                SetCurResult($"设置完毕，当前：{!isActive}");
            }
            else
            {
                SetCurResult("错误，没找到 Light 组件");
            }
		}

		/// <summary>
		/// Expects "SetFarPlane &lt;distance&gt;"; a non-numeric value makes Convert.ToSingle throw
		/// FormatException.
		/// </summary>
		private void SetMainCameraFarPlane()
		{
			if (!CheckArgsLen(2)) return;
			float val = Convert.ToSingle(mCurArgs[1]);
			Camera.main.farClipPlane = val;
			SetCurResult($"当前：{val}");
		}

		/// <summary>
		/// Splits mCurInput itself, because the preset lambdas only set mCurInput and call this
		/// method without going through ExecuteCurItem. The size is scaled and truncated: with a
		/// default width of 1920 and a factor of 0.7, the width is 1344. Full screen is requested.
		/// </summary>
		private void SetResolution()
		{
			mCurArgs = mCurInput.Split(' ');
			if (!CheckArgsLen(2)) return;
			float factor = Convert.ToSingle(mCurArgs[1]);
			var width = (int)(ScreenUtil.DefaultWidth * factor);
			var height = (int)(ScreenUtil.DefaultHeight * factor);
			Screen.SetResolution(width, height, true);
		}

		/// <summary>
		/// The result reads the value back from QualitySettings, so it shows the setting Unity
		/// actually holds.
		/// </summary>
		private void SetAALv()
		{
			if (!CheckArgsLen(2)) return;
			int aalv = Convert.ToInt32(mCurArgs[1]);
			QualitySettings.antiAliasing = aalv;
            SetCurResult($"设置完毕，当前：{QualitySettings.antiAliasing}");
		}

		/// <summary>
		/// A limit of 0 uses full-resolution mipmaps, and each step up halves the texture
		/// resolution.
		/// </summary>
		private void SetMasterTextureLv()
		{
			if (!CheckArgsLen(2)) return;
			int limit = Convert.ToInt32(mCurArgs[1]);
			QualitySettings.masterTextureLimit = limit;
            SetCurResult($"设置完毕，当前：{QualitySettings.masterTextureLimit}");
		}

		private void SwitchVSync()
		{
            // Cycles 0, 1, 2 and back to 0.
            QualitySettings.vSyncCount = (QualitySettings.vSyncCount + 1) % 3;
            SetCurResult($"当前 vSyncCount：{QualitySettings.vSyncCount}");
		}

		private void ToggleDepthTexture()
		{
			if (Camera.main.depthTextureMode != DepthTextureMode.None)
				Camera.main.depthTextureMode = DepthTextureMode.None;
			else
				Camera.main.depthTextureMode = DepthTextureMode.Depth;
			SetCurResult($"设置完毕，当前：{Camera.main.depthTextureMode}");
		}

		/// <summary>
		/// A first argument of 1 enables fog, and any other integer disables it. The mode is always
		/// linear between the start and end distances given.
		/// </summary>
		private void SetFog()
		{
			if (!CheckArgsLen(4)) return;
			bool enable = Convert.ToInt32(mCurArgs[1]) == 1;
			float start = Convert.ToSingle(mCurArgs[2]);
			float end = Convert.ToSingle(mCurArgs[3]);
			RenderSettings.fog = enable;
			RenderSettings.fogMode = FogMode.Linear;
			RenderSettings.fogStartDistance = start;
			RenderSettings.fogEndDistance = end;
			SetCurResult($"设置完毕，当前：{RenderSettings.fog}, {RenderSettings.fogStartDistance}, {RenderSettings.fogEndDistance}");
		}

        /// <summary>
        /// DestroyObjects skips panel tool types and cameras in each of these commands.
        /// </summary>
        private void AddGMItems_Destroy()
        {
            AddGMItem("销毁/基础组件/MonoBehaviour", () => { DestroyObjects<MonoBehaviour>(); });
            AddGMItem("销毁/基础组件/Behaviour", () => { DestroyObjects<Behaviour>(); });
            AddGMItem("销毁/基础组件/Component", () => { DestroyObjects<Component>(); });
			AddGMItem("销毁/基础组件/GameObject", DestroyAllGameObjects);
            AddGMItem("销毁/2D 渲染/Canvas", () => { DestroyObjects<Canvas>(); });
            AddGMItem("销毁/2D 渲染/CanvasRenderer", () => { DestroyObjects<CanvasRenderer>(); });
            AddGMItem("销毁/3D 渲染/Renderer", () => { DestroyObjects<Renderer>(); });
            AddGMItem("销毁/3D 渲染/MeshRenderer", () => { DestroyObjects<MeshRenderer>(); });
            AddGMItem("销毁/3D 渲染/SkinnedMeshRenderer", () => { DestroyObjects<SkinnedMeshRenderer>(); });
            AddGMItem("销毁/3D 渲染/ParticleSystemRenderer", () => { DestroyObjects<ParticleSystemRenderer>(); });
            AddGMItem("销毁/3D 渲染/Terrain", () => { DestroyObjects<Terrain>(); });
            AddGMItem("销毁/动作/Animator", () => { DestroyObjects<Animator>(); });
            AddGMItem("销毁/动作/Animation", () => { DestroyObjects<Animation>(); });
            AddGMItem("销毁/动作/SkinnedMeshRenderer", () => { DestroyObjects<SkinnedMeshRenderer>(); });
            AddGMItem("销毁/物理/Collider", () => { DestroyObjects<Collider>(); });
        }

		/// <summary>
		/// Destroys each root object except the DevTools root, together with its children. The
		/// count is the number of roots destroyed. The panel survives whenever it has been parented
		/// under that root.
		/// </summary>
		private void DestroyAllGameObjects()
		{
			var transforms = FindObjectsOfType<Transform>();
			var count = 0;
			foreach (var t in transforms)
			{
				if (t.parent == null && t != DevTools.instance.transform)
				{
					GameObject.Destroy(t.gameObject);
					++count;
				}
			}
			SetCurResult($"销毁了 {count}个 GameObject");
		}

		/// <summary>
		/// Counts come from FindObjectsOfType, which covers active objects in loaded scenes.
		/// </summary>
		private void AddGMItems_Stats()
		{
			// 1.基础组件
			AddGMItem("统计/组件统计/基础组件/GameObject",       PrintObjectNum<GameObject>);
			AddGMItem("统计/组件统计/基础组件/Component",        PrintObjectNum<Component>);
			AddGMItem("统计/组件统计/基础组件/Behaviour",        PrintObjectNum<Behaviour>);
			AddGMItem("统计/组件统计/基础组件/MonoBehaviour",    PrintObjectNum<MonoBehaviour>);
			AddGMItem("统计/组件统计/基础组件/Transform",        PrintObjectNum<Transform>);
			AddGMItem("统计/组件统计/基础组件/RectTransform",    PrintObjectNum<RectTransform>);

			// 2.2D 渲染
			AddGMItem("统计/组件统计/2D 渲染/Canvas",            PrintObjectNum<Canvas>);
			AddGMItem("统计/组件统计/2D 渲染/CanvasRenderer",    PrintObjectNum<CanvasRenderer>);

			// 3.3D 渲染
			AddGMItem("统计/组件统计/3D 渲染/Renderer",                  PrintObjectNum<Renderer>);
			AddGMItem("统计/组件统计/3D 渲染/MeshRenderer",              PrintObjectNum<MeshRenderer>);
			AddGMItem("统计/组件统计/3D 渲染/SkinnedMeshRenderer",       PrintObjectNum<SkinnedMeshRenderer>);
			AddGMItem("统计/组件统计/3D 渲染/ParticleSystemRenderer",    PrintObjectNum<ParticleSystemRenderer>);

			// 5.物理
			AddGMItem("统计/组件统计/物理/Collider",             PrintObjectNum<Collider>);
			AddGMItem("统计/组件统计/物理/MeshCollider",         PrintObjectNum<MeshCollider>);
		
			// 6.ARPG
			AddGMItem("统计/组件统计/动作/Animator",               PrintObjectNum<Animator>);
			AddGMItem("统计/组件统计/动作/Animation",              PrintObjectNum<Animation>);
			AddGMItem("统计/组件统计/动作/SkinnedMeshRenderer",    PrintObjectNum<SkinnedMeshRenderer>);
	
            // 7.Other
			AddGMItem("统计/组件统计/其它/AudioSource",          PrintObjectNum<AudioSource>);

            // 8.业务相关
			AddGMItem("统计/业务统计/Canvas 信息",                ActiveCanvasInfos);
			AddGMItem("统计/业务统计/Component.Update 数",        () => { PrintMethodNum<Component>("Update");});
			AddGMItem("统计/业务统计/Behaviour.Update 数",        () => { PrintMethodNum<Behaviour>("Update");});
			AddGMItem("统计/业务统计/MonoBehaviour.Update 数",    () => { PrintMethodNum<MonoBehaviour>("Update");});
		}

        /// <summary>
        /// For each active canvas, nested ones included, shows active renderers over all renderers,
        /// where the total also counts inactive children. For example, "Renderer: 12/20" means 8
        /// are inactive.
        /// </summary>
        private void ActiveCanvasInfos()
        {
			var canvases = FindObjectsOfType<Canvas>();
			var result = "\n";
			foreach (var canvas in canvases)
			{
                result += "Canvas " + canvas.name + "\n";
				var rendererAll = canvas.GetComponentsInChildren<CanvasRenderer>(true).Length;
				var renderArrAct = canvas.GetComponentsInChildren<CanvasRenderer>().Length;
				result += $"   Renderer: {renderArrAct}/{rendererAll}\n";
                result += "\n";
			}
            SetCurResult(result);
        }

        /// <summary>
        /// Counts components whose runtime type has an instance method with this name, public or
        /// not, found through reflection.
        /// </summary>
        private void PrintMethodNum<T>(string methodName) where T : Component
		{
			var objs = FindObjectsOfType<T>();
			int count = 0;
            foreach (var obj in objs)
			{
                if (obj.GetType().GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic  | BindingFlags.Instance) != null)
                {
					++count;
                }
			}
            SetCurResult($"总计 {count} 个");
		}

		/// <summary>
		/// Preset entries write a full command into mCurInput and call the parser directly.
		/// </summary>
		private void AddGMItems_Other()
		{
			// 1.游戏帧率
			AddGMItem("其它/帧率/设置帧率", SetTargetFrameRate, "SetTargetFrameRate 30");
			AddGMItem("其它/帧率/不限帧率", () => { mCurInput = "SetTargetFrameRate -1"; SetTargetFrameRate(); });
			AddGMItem("其它/帧率/帧率 60", () => { mCurInput = "SetTargetFrameRate 60"; SetTargetFrameRate(); });
			AddGMItem("其它/帧率/帧率 30", () => { mCurInput = "SetTargetFrameRate 30"; SetTargetFrameRate(); });
			AddGMItem("其它/帧率/当前帧率", PrintTargetFrameRate);

			// 2.游戏分辨率
			AddGMItem("其它/分辨率/x",   SetResolution, "SetResolution 0.5");
			AddGMItem("其它/分辨率/1.0", () => { mCurInput = "SetResolution 1.0"; SetResolution(); });
			AddGMItem("其它/分辨率/0.9", () => { mCurInput = "SetResolution 0.9"; SetResolution(); });
			AddGMItem("其它/分辨率/0.7", () => { mCurInput = "SetResolution 0.7"; SetResolution(); });
			AddGMItem("其它/分辨率/0.8", () => { mCurInput = "SetResolution 0.8"; SetResolution(); });
			AddGMItem("其它/分辨率/0.6", () => { mCurInput = "SetResolution 0.6"; SetResolution(); });
			AddGMItem("其它/分辨率/0.5", () => { mCurInput = "SetResolution 0.5"; SetResolution(); });
			AddGMItem("其它/分辨率/0.4", () => { mCurInput = "SetResolution 0.4"; SetResolution(); });

			AddGMItem("其它/清理 PlayerPrefs", DeletePlayerPrefs);
			AddGMItem("其它/打印显卡信息", PrintGraphicsInfos);
            AddGMItem("其它/打印系统信息", PrintTypeStatics<SystemInfo>);
		}

		private void DeletePlayerPrefs()
		{
			// Afterwards the result shows the default completion message, because ExecuteCurItem
			// cleared mCurResult beforehand.
			PlayerPrefs.DeleteAll();
		}

        /// <summary>
        /// Splits the input itself for the same reason as SetResolution. A value of -1 asks for the
        /// platform default frame rate.
        /// </summary>
        private void SetTargetFrameRate()
        {
            mCurArgs = mCurInput.Split(' ');
            if (mCurArgs.Length < 2)
            {
                SetCurResult("指令错误，没找到 framerate 参数");
                return;
            }

            int framerate = Convert.ToInt32(mCurArgs[1]);
            Application.targetFrameRate = framerate;
            SetCurResult($"设置成功，当前帧率：{Application.targetFrameRate}");
        }

        private void PrintTargetFrameRate()
        {
			SetCurResult($"当前：{Application.targetFrameRate}");
        }

        /// <summary>
        /// Reads every parameterless static getter on SystemInfo whose name contains "graphics"
        /// (case-sensitive). The name and value of each are appended to mCurResult without a
        /// timestamp, and the list is also logged.
        /// </summary>
        private void PrintGraphicsInfos()
		{
            var flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
			var methods = typeof(SystemInfo).GetMethods(flags);
			foreach (var method in methods)
			{
                if (method.GetParameters().Length > 0) continue;
                if (method.Name.IndexOf("get_") == -1) continue;
				string name = method.Name.Replace("get_", "");
                if (name.IndexOf("graphics") == -1) continue;
				var value = method.Invoke(null, null);
				mCurResult += name + ": " + value + "\n";
			}
            UnityEngine.Debug.LogError(mCurResult);
		}

        /// <summary>
        /// Lists every parameterless static getter of T as "Type.name: value", one per line, under
        /// a single timestamp.
        /// </summary>
        private void PrintTypeStatics<T>()
        {
            var typeName = typeof(T).Name;
            var flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            var methods = typeof(T).GetMethods(flags);
            var result = "";
            foreach (var method in methods)
            {
                if (method.GetParameters().Length > 0) continue;
                if (method.Name.IndexOf("get_") == -1) continue;
                string name = method.Name.Replace("get_", "");
                var value = method.Invoke(null, null);
                result += $"{typeName}.{name}: {value}\n";
            }
            SetCurResult(result);
        }

        private void AddGMItems_Performance()
        {
            // 1.镜头
			AddGMItem("性能/镜头开关/UI 镜头",        ToggleUICameras);
			AddGMItem("性能/镜头开关/MainCamera",     ToggleMainCamera);
			AddGMItem("性能/镜头开关/RT 镜头",        ToggleRenderTextureCameras);

            // 2.3D 渲染
			AddGMItem("性能/3D 渲染开关/Renderer",                () => { ToggleObjects<Renderer>(); });
			AddGMItem("性能/3D 渲染开关/MeshRenderer",            () => { ToggleObjects<MeshRenderer>(); });
			AddGMItem("性能/3D 渲染开关/SkinnedMeshRenderer",     () => { ToggleObjects<SkinnedMeshRenderer>(); });
			AddGMItem("性能/3D 渲染开关/ParticleSystemRenderer",  () => { ToggleObjects<ParticleSystemRenderer>(); });

            // 3.动作
            AddGMItem("性能/动作/蒙皮离屏更新开关", ToggleSkinnedMeshRendererUpdateWhenOffScreen);
			AddGMItem("性能/动作/设置 BlendWeights Bones",   SetBlendWeightsBones, "SetBlendWeightsBones 1");
			AddGMItem("性能/动作/设置 Animator 裁剪模式", SetAnimatorCullMode, "SetAnimatorCullMode 0");

            // 4.UI 渲染
            AddGMItem("性能/UI/拆分 Canvas", SplitCanvas);
            AddGMItem("性能/UI/恢复 Canvas", RestoreCanvas);
			AddGMItem("性能/UI/Text 开关",  () => { ToggleObjects<Text>(); });
			AddGMItem("性能/UI/GraphicRaycaster 开关",   () => { ToggleObjects<GraphicRaycaster>(); });
			AddGMItem("性能/UI/RaycastTarget 开关",      ToggleRaycastTarget);

            // 5.物理
			AddGMItem("性能/物理/设置物理更新时间", SetFixedDeltaTime, "SetFixedDeltaTime 0.02");
			// The "All=" flag selects the All variant when its text contains "1".
			AddGMItem("性能/物理/测量 Raycast 消耗", MeasureRaycastCost, "Raycast 100 1000 All=0");
			AddGMItem("性能/物理/测量 Sphereast 消耗", MeasureSphereCastCost, "Sphereast 100 0.25 1000 All=0");
			AddGMItem("性能/物理/测量 OverlapSphere 消耗", MeasureOverlapSphereCost, "OverlapSphere 100 1");

            // 6.其它
			AddGMItem("性能/其它/遮挡剔除开关", ToggleOcclusionCulling);
            AddGMItem("性能/其它/AudioSource", () => { ToggleObjects<AudioSource>(); });
        }

		/// <summary>
		/// Toggles the Camera on the first object tagged MainCamera. When no such camera is found,
		/// it reports an error and changes nothing.
		/// </summary>
		private void ToggleMainCamera()
		{
			var objCam = GameObject.FindGameObjectWithTag("MainCamera");
			if (objCam != null)
			{
				var cam = objCam.GetComponent<Camera>();
				if (cam)
				{
					cam.enabled = !cam.enabled;
					SetCurResult($"当前，{cam.name},{cam.enabled}");
					return;
				}
			}
			SetCurResult($"错误，找不到 MainCamera");
		}

        /// <summary>
        /// Orthographic cameras that render to the screen are treated as UI cameras. The first one
        /// found decides the new state for all of them.
        /// </summary>
        private void ToggleUICameras()
        {
            var cams = FindObjectsOfType<Camera>();
            var enabled = false;
            foreach (var cam in cams)
            {
                if (cam.orthographic && cam.targetTexture == null)
                {
                    enabled = cam.enabled;
                    break;
                }
            }
            foreach (var cam in cams)
            {
                if (cam.orthographic && cam.targetTexture == null)
                {
                    cam.enabled = !enabled;
                }
            }
            SetCurResult($"当前：{!enabled}");
        }

        /// <summary>
        /// A nullable flag separates the case with no render-texture camera, which is reported as
        /// an error, from a real enabled state. The first such camera found decides the new state
        /// for all of them.
        /// </summary>
        private void ToggleRenderTextureCameras()
        {
            var cams = FindObjectsOfType<Camera>();
            bool? enabled = null;
            foreach (var cam in cams)
            {
                if (cam.targetTexture != null)
                {
                    enabled = cam.enabled;
                    break;
                }
            }
            if (enabled != null)
            {
                foreach (var cam in cams)
                {
                    if (cam.targetTexture != null)
                    {
                        cam.enabled = !enabled.Value;
                    }
                }
            }
            if (enabled != null)
            {
                SetCurResult($"当前：{!enabled.Value}");
            }
            else
            {
                SetCurResult($"错误，没找到 RT Camera");
            }
        }

		/// <summary>
		/// The last renderer read decides the new state, because this loop has no break.
		/// </summary>
		private void ToggleSkinnedMeshRendererUpdateWhenOffScreen()
		{
			var active = false;
	        var renderers = FindObjectsOfType<SkinnedMeshRenderer>();
			foreach (var renderer in renderers)
			{
                active = renderer.updateWhenOffscreen;
			}
			foreach (var renderer in renderers)
			{
				renderer.updateWhenOffscreen = !active;
			}
			SetCurResult($"当前：{!active}");
		}

		/// <summary>
		/// The state of Camera.main decides the new value, which is then set on every camera in
		/// Camera.allCameras.
		/// </summary>
		private void ToggleOcclusionCulling()
		{
			var cam = Camera.main;
			if (cam)
			{
				var active = cam.useOcclusionCulling;
				foreach (var c in Camera.allCameras)
				{
					c.useOcclusionCulling = !active;
				}
				SetCurResult($"当前：{cam.useOcclusionCulling}");
			}
			else
			{
				SetCurResult($"错误，找不到 Camera.main");
			}

		}

		/// <summary>
		/// Expects "SetFixedDeltaTime &lt;seconds&gt;"; the result shows the default completion
		/// message.
		/// </summary>
		private void SetFixedDeltaTime()
		{
			if (!CheckArgsLen(2)) return;
			var d = Convert.ToSingle(mCurArgs[1]);
			Time.fixedDeltaTime = d;
		}

		/// <summary>
		/// Maps 1, 2 or 4 to both the global blend weights and the per-renderer skin quality. Any
		/// other value is rejected before anything changes.
		/// </summary>
		private void SetBlendWeightsBones()
		{
			if (!CheckArgsLen(2)) return;
			int value = Convert.ToInt32(mCurArgs[1]);
			SkinQuality quality = SkinQuality.Auto;
			if (value == 1)
			{
				quality = SkinQuality.Bone1;
				QualitySettings.blendWeights = BlendWeights.OneBone;
			}
			else if (value == 2)
			{
                quality = SkinQuality.Bone2;
                QualitySettings.blendWeights = BlendWeights.TwoBones;
			}
			else if (value == 4)
			{
                quality = SkinQuality.Bone4;
                QualitySettings.blendWeights = BlendWeights.FourBones;
			}
			else
			{
				SetCurResult("错误输入值，只允许 1，2，4");
                return;
			}
			var skinnedRenderers = FindObjectsOfType<SkinnedMeshRenderer>();
			foreach (var item in skinnedRenderers)
			{
				item.quality = quality;
			}
			SetCurResult($"设置完毕，当前：{QualitySettings.blendWeights}");
		}
		
		/// <summary>
		/// 0, 1 and 2 select AlwaysAnimate, CullUpdateTransforms and CullCompletely; any other
		/// number falls back to CullUpdateTransforms.
		/// </summary>
		private void SetAnimatorCullMode()
		{
			if (!CheckArgsLen(2)) return;
			int value = Convert.ToInt32(mCurArgs[1]);
			AnimatorCullingMode mode = AnimatorCullingMode.CullUpdateTransforms;
			if (value == 0)
				mode = AnimatorCullingMode.AlwaysAnimate;
			else if (value == 1)
				mode = AnimatorCullingMode.CullUpdateTransforms;
			else if (value == 2)
				mode = AnimatorCullingMode.CullCompletely;
			var animators = FindObjectsOfType<Animator>();
			foreach (var item in animators)
			{
				item.cullingMode = mode;
			}
			SetCurResult($"设置完毕，当前：{mode}");
		}

        /// <summary>
        /// Canvases added by SplitCanvas, kept so RestoreCanvas can remove them; the list grows
        /// across repeated splits.
        /// </summary>
        private List<Canvas> mCanvasesAdded = new List<Canvas>();
        /// <summary>
        /// Collects every canvas under the root canvases, inactive ones included, whose own
        /// renderer count is above 50. It then adds a Canvas to each direct child of those
        /// canvases. The null check skips children where AddComponent returns no component. Each
        /// new canvas takes the layer of its root canvas.
        /// </summary>
        private void SplitCanvas()
        {
			List<Canvas> rootCanvases = new List<Canvas>();
			var canvases = FindObjectsOfType<Canvas>();
			foreach (var canvas in canvases)
			{
				if (canvas.isRootCanvas)
				{
					rootCanvases.Add(canvas);
				}
			}

            List<Canvas> waitSplitCanvas = new List<Canvas>();
			foreach (var curr in rootCanvases)
			{
				var rets = curr.GetComponentsInChildren<Canvas>(true);
				foreach (var canvas in rets)
				{
					var num = ComputeCanvasRendererNum(canvas);
					if (num > 50)
					{
						waitSplitCanvas.Add(canvas);
					}
				}
			}

            foreach (var curr in waitSplitCanvas)
            {
                var childCount = curr.transform.childCount;
                for (int i = 0; i < childCount; ++i)
                {
                    var t = curr.transform.GetChild(i);
                    var newCanvas = t.gameObject.AddComponent<Canvas>();
                    if (newCanvas != null)
                    {
                        mCanvasesAdded.Add(newCanvas);
                        newCanvas.gameObject.layer = newCanvas.rootCanvas.gameObject.layer;
                    }
                }
            }
        }

        /// <summary>
        /// Starts from the active CanvasRenderers under the canvas. It then subtracts the renderers
        /// under each nested canvas that has no further canvas below it. For example, 80 renderers
        /// with one leaf child canvas holding 40 gives 40, which is under SplitCanvas's threshold.
        /// </summary>
        private int ComputeCanvasRendererNum(Canvas parentCanvas)
        {
            int num = parentCanvas.GetComponentsInChildren<CanvasRenderer>().Length;
            var includeCanvases = parentCanvas.GetComponentsInChildren<Canvas>();
            foreach (var canvas in includeCanvases)
            {
                var nestCanvases = canvas.GetComponentsInChildren<Canvas>();
                if (canvas == parentCanvas || nestCanvases.Length > 1)
                    continue;
                num -= canvas.GetComponentsInChildren<CanvasRenderer>(true).Length;
            }
            return num;
        }

		/// <summary>
		/// The null check skips canvases that were already destroyed elsewhere; the list is cleared
		/// either way.
		/// </summary>
		private void RestoreCanvas()
		{
            foreach (var canvas in mCanvasesAdded)
            {
                if (canvas != null)
                {
                    GameObject.Destroy(canvas);
                }
            }
			mCanvasesAdded.Clear();
		}
		
		/// <summary>
		/// The first Graphic's raycastTarget decides the new value for all of them.
		/// </summary>
		private void ToggleRaycastTarget()
		{
			var graphics = FindObjectsOfType<Graphic>();
			if (graphics.Length > 0)
			{
				var active = graphics[0].raycastTarget;
				foreach (var item in graphics)
				{
					item.raycastTarget = !active;
				}
				SetCurResult($"当前 {!active}，共 {graphics.Length} 个");
			}
			else
			{
                SetCurResult("没找到任何 Graphic");
			}
		}
		
		/// <summary>
		/// Expects "Raycast &lt;count&gt; &lt;distance&gt; All=&lt;0|1&gt;". It casts count rays
		/// from the origin along +Z against all layers and reports how many calls hit, together
		/// with the elapsed seconds.
		/// </summary>
		private void MeasureRaycastCost()
		{
			if (!CheckArgsLen(4)) return;
			int count = Convert.ToInt32(mCurArgs[1]);
			int dist = Convert.ToInt32(mCurArgs[2]);
			bool all = mCurArgs[3].IndexOf("1") != -1;
			Stopwatch watch = new Stopwatch();
			watch.Start();
			var startT = watch.Elapsed.TotalSeconds;

			Ray ray = new Ray(Vector3.zero, Vector3.forward);
			int mask = ~0;
			int nRet = 0;
			if (all)
			{
				for (int i = 0; i < count; ++i)
				{
					if (Physics.RaycastAll(ray, dist, mask).Length > 0) ++nRet;
				}
			}
			else
			{
				for (int i = 0; i < count; ++i)
				{
					if (Physics.Raycast(ray, dist, mask)) ++nRet;
				}
			}

			var endT = watch.Elapsed.TotalSeconds;
			SetCurResult($"测量完毕，射中 {nRet}，用时：{endT - startT}");
		}

		/// <summary>
		/// Expects "Sphereast &lt;count&gt; &lt;radius&gt; &lt;distance&gt; All=&lt;0|1&gt;", with
		/// the same ray and reporting as MeasureRaycastCost.
		/// </summary>
		private void MeasureSphereCastCost()
		{
			if (!CheckArgsLen(5)) return;
			int count = Convert.ToInt32(mCurArgs[1]);
			float radius = Convert.ToSingle(mCurArgs[2]);
			int dist = Convert.ToInt32(mCurArgs[3]);
			bool all = mCurArgs[4].IndexOf("1") != -1;
			Stopwatch watch = new Stopwatch();
			watch.Start();
			var startT = watch.Elapsed.TotalSeconds;

			Ray ray = new Ray(Vector3.zero, Vector3.forward);
			int mask = ~0;
			int nRet = 0;
			if (all)
			{
				for (int i = 0; i < count; ++i)
				{
					if (Physics.SphereCastAll(ray, radius, dist, mask).Length > 0) ++nRet;
				}
			}
			else
			{
				for (int i = 0; i < count; ++i)
				{
					if (Physics.SphereCast(ray, radius, dist, mask)) ++nRet;
				}
			}

			var endT = watch.Elapsed.TotalSeconds;
			SetCurResult($"测量完毕，射中 {nRet}，用时：{endT - startT}");
		}

		/// <summary>
		/// Expects "OverlapSphere &lt;count&gt; &lt;radius&gt;". The radius is read as an integer,
		/// and the sphere is centred at the origin.
		/// </summary>
		private void MeasureOverlapSphereCost()
		{
			if (!CheckArgsLen(3)) return;
			int count = Convert.ToInt32(mCurArgs[1]);
			int radius = Convert.ToInt32(mCurArgs[2]);

			Stopwatch watch = new Stopwatch();
			watch.Start();
			var startT = watch.Elapsed.TotalSeconds;

			int mask = ~0;
			int nRet = 0;
			Vector3 center = Vector3.zero;
			for (int i = 0; i < count; ++i)
			{
				if (Physics.OverlapSphere(center, radius, mask).Length > 0) ++nRet;
			}
			var endT = watch.Elapsed.TotalSeconds;
			SetCurResult($"测量完毕，相交 {nRet}，用时：{endT - startT}");
		}

		/// <summary>
		/// Uses reflection to find an "enabled" property, so the method works for types such as
		/// Renderer that are not Behaviours. The first object's value decides the new state. No
		/// objects at all is reported before the property is checked.
		/// </summary>
		private void ToggleObjects<T>() where T : UnityEngine.Object
		{
            var objs = FindObjectsOfType<T>();
            var t = typeof(T);
            var prop = t.GetProperty("enabled");
            if (objs.Length == 0)
            {
                SetCurResult($"错误，没找到 {t}");
            }
            else if (prop != null)
            {
            	bool enabled = (bool)prop.GetValue(objs[0], null);
            	foreach (var obj in objs)
            	{
            		prop.SetValue(obj, !enabled, null);
            	}
                SetCurResult($"当前 {!enabled}，总计 {objs.Length}个");
            }
            else
            {
                SetCurResult($"错误，{t} 没有 enabled 属性");
            }
		}

		/// <summary>
		/// The first component's enabled flag decides the new state for all of them.
		/// </summary>
		private void ToggleBehaviours<T>() where T : Behaviour
		{
			var comps = FindObjectsOfType<T>();
			if (comps.Length > 0)
			{
				var enabled = comps[0].enabled;
                foreach (var c in comps)
                {
                    c.enabled = !enabled;
                }
				SetCurResult($"当前：{!enabled}");
			}
			else
			{
                SetCurResult($"错误，没找到 {typeof(T)}");
			}
		}

		/// <summary>
		/// Skips any object whose type's full name contains "DevTools", which covers this panel,
		/// and skips cameras. Destroy takes effect at the end of the frame, but the count is taken
		/// immediately.
		/// </summary>
		private void DestroyObjects<T>() where T : UnityEngine.Object
        {
            var destroyCount = 0;
            var objs = FindObjectsOfType<T>();
            foreach (var obj in objs)
            {
                if (obj.GetType().FullName.IndexOf("DevTools") != -1)
                    continue;
                if (obj is Camera)
                    continue;
                GameObject.Destroy(obj);
                ++destroyCount;
            }
            SetCurResult($"销毁了 {destroyCount} 个 {typeof(T)}");
        }

        private void PrintObjectNum<T>() where T : UnityEngine.Object
        {
            // Strips the namespace for display, so "UnityEngine.MeshRenderer" is shown as
            // "MeshRenderer".
            SetCurResult($"{typeof(T).ToString().Replace("UnityEngine.", "")} 个数：{FindObjectsOfType<T>().Length}");
        }
	}
}
