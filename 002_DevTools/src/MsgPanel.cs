/*
 * Collects messages and Unity log entries into named groups and draws them as a draggable,
 * searchable, colour-coded list in an IMGUI window. AppendMsg merges a message into the last group
 * when the names match, and otherwise starts a new group typed Send, Recv, Log or Other; the list
 * is halved once it passes its cap. Each OnGUI pass draws the type toggles, the search bar, the
 * scrolling list and a row of control buttons, and clicking a group opens it in ObjectConsole. The
 * single instance lives on its own persistent GameObject and starts disabled, so nothing is drawn
 * until Toggle enables it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DevTools
{
    /// <summary>
    /// 输入、输出的消息窗口
    /// </summary>
    public class MsgPanel : MonoBehaviour
    {
        #region Constants

        /// <summary>
        /// Auto is resolved when a group is created: a LogMsg payload becomes Log and anything else
        /// becomes Other.
        /// </summary>
        public enum MsgType {
            Auto, Other, Send, Recv, Log
        }
        
        private const string PrefKey_LastSearchInput = "MsgPanel_LastSearchInput";
        
        /// <summary>
        /// Limit on the number of groups, not on the number of messages; several messages can share
        /// one group.
        /// </summary>
        private const int MaxMsgs = 10000;

        private const float DEFAULT_WIN_WIDTH = 300;

        private const float DEFAULT_WIN_HEIGHT = 300;

        #endregion


        #region Members, Properties

		private int mWinId = 1802011441;

		private string mTitle = "消息流";

		private float mWinWidth = DEFAULT_WIN_WIDTH;

		private float mWinHeight = DEFAULT_WIN_HEIGHT;

		private Rect mWinRect = new Rect(0, 0, DEFAULT_WIN_WIDTH, DEFAULT_WIN_HEIGHT);

        /// <summary>
        /// Because this rect is as large as the screen, GUI.DragWindow treats every point inside
        /// the window as a drag handle. Its size is read from Screen when the component is
        /// constructed.
        /// </summary>
        private Rect mDragAreaRect = new Rect(0, 0, Screen.width, Screen.height);
        
        private Vector2 mScrollPos = new Vector2();
        
        /// <summary>
        /// Highest real scroll offset seen so far. Scrolling back above it turns auto-scroll off.
        /// Halving the list resets it to zero.
        /// </summary>
        private float mMaxScrollPos;
        
        private bool mAutoScrollToBottom = true;

        private List<MsgGroup> mMsgGroups = new List<MsgGroup>();
        
        private bool mOnlyAppendMyMsg = true;
        
        private bool mShowSendMsgs = true;
        
        private bool mShowRecvMsgs = true;

        private bool mShowLogMsgs = true;

        private bool mShowOtherMsgs = true;

        private string mSearchInput = "";

        /// <summary>
        /// Space-separated pieces of mSearchInput with empty pieces dropped. It is rebuilt only
        /// through UpdateSearchTokens.
        /// </summary>
        private List<string> mSearchTokens = new List<string>();
        
        
        /// <summary>
        /// Starts paused on mobile platforms. While it is true, both AppendMsg overloads discard
        /// their input.
        /// </summary>
        public bool stopAppendMsg = Application.isMobilePlatform;
        
        
        static MsgPanel sInstance;

        /// <summary>
        /// Lazily creates the MsgPanel GameObject. It is disabled at once so OnGUI does not run,
        /// and it is marked DontDestroyOnLoad so it survives scene loads.
        /// </summary>
        public static MsgPanel instance
        {
            get
            {
                if (sInstance == null)
                {
                    var obj = new GameObject();
                    obj.name = "MsgPanel";
                    sInstance = obj.AddComponent<MsgPanel>();
                    sInstance.enabled = false;
                    DontDestroyOnLoad(obj);
                }
                return sInstance;
            }
        }

        #endregion
        

        #region Public Functions

        /// <summary>
        /// Flipping enabled is what starts or stops OnGUI. The first call also creates the
        /// instance.
        /// </summary>
        public static void Toggle()
        {
            instance.enabled = !instance.enabled;
        }

        //===========================
        //初定：msgType指哪端发出的消息，name为消息名
        public void AppendMsg(object msg, string name = null, MsgType msgType = MsgType.Auto)
        {
            if (stopAppendMsg)
                return;
            if (!Filter(msg, name))
                return;

            // 一直没有关闭的特大输出面板，会崩溃
            if (mMsgGroups.Count > MaxMsgs)
            {
                // With the group count at 10001, this removes the oldest 5000 groups and keeps the
                // newest 5001.
                mMsgGroups.RemoveRange(0, mMsgGroups.Count / 2);
                // 滚动条位置归零，防止误操作把过多内容滚进显示区域
                mMaxScrollPos = 0;
            }

            // Only the most recent group is compared, so A, A, B, A yields three groups: A x2, B
            // and A.
            if (mMsgGroups.Count > 0)
            {
                var last = mMsgGroups[mMsgGroups.Count - 1];
                // With no name given, the message's own text becomes its name, so consecutive
                // identical messages merge into one group.
                if (name == null)
                    name = msg.ToString();
                if (last.name == name)
                    last.msgs.Add(msg);
                else
                    AppendMsgGroup(msg, name, msgType);
            }
            else
            {
                AppendMsgGroup(msg, name, msgType);
            }
        }

        /// <summary>
        /// 增加Log信息
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="stackTrace"></param>
        /// <param name="type"></param>
        public void AppendMsg(string msg, string stackTrace, LogType type)
        {
            // Assert entries are dropped. No name is passed, so Filter lets the entry through and
            // grouping uses LogMsg.ToString, which is at most 25 characters plus an ellipsis.
            if (stopAppendMsg || type == LogType.Assert)
                return;
            AppendMsg(new LogMsg {msg = msg, stackTrace = stackTrace, type = type});
        }
        
        #endregion


        #region Private Method

        void Start()
        {
            // Restores the search text saved on the last edit, then rebuilds the tokens from it.
            mSearchInput = PlayerPrefs.GetString(PrefKey_LastSearchInput, "");
            UpdateSearchTokens();
        }

        void OnGUI()
        {
            ScaleInNeed();
            // GUILayout.Window returns the rect after any drag, so storing it back keeps the new
            // position on the next frame.
            mWinRect = GUILayout.Window(mWinId, mWinRect, WinFunc, mTitle);
            GUI.Box(mWinRect, "");
        }
        
        void WinFunc(int id)
        {
            DrawToggles();
            DrawSearchBar();
            UserWinFunc();

            GUILayout.BeginHorizontal();
            if (GUILayout.Button("关闭"))
                enabled = false;
            if (GUILayout.Button("清除"))
                mMsgGroups.Clear();
            if (GUILayout.Button(mOnlyAppendMyMsg ? "接收非主要消息" : "只接收主要消息"))
                mOnlyAppendMyMsg = !mOnlyAppendMyMsg;
            if (GUILayout.Button(stopAppendMsg ? "启动" : "暂停"))
                stopAppendMsg = !stopAppendMsg;
            if (GUILayout.Button("滚到底部"))
                mAutoScrollToBottom = true;
            GUILayout.EndHorizontal();

            // Must stay the last call in the window function so the buttons above receive their
            // clicks first.
            GUI.DragWindow(mDragAreaRect);
        }
        
        void DrawToggles()
        {
            GUILayout.BeginHorizontal();
            {
                mShowSendMsgs = GUILayout.Toggle(mShowSendMsgs, " Send", GUILayout.ExpandWidth(false));
                mShowRecvMsgs = GUILayout.Toggle(mShowRecvMsgs, " Recv", GUILayout.ExpandWidth(false));
                mShowLogMsgs = GUILayout.Toggle(mShowLogMsgs, " Log", GUILayout.ExpandWidth(false));
                mShowOtherMsgs = GUILayout.Toggle(mShowOtherMsgs, " Other", GUILayout.ExpandWidth(false));
            }
            GUILayout.EndHorizontal();
        }
        
        void DrawSearchBar()
        {
            GUILayout.BeginHorizontal();
            {
                var searchInput = mSearchInput;
                mSearchInput = GUILayout.TextField(mSearchInput);
                // The search text is saved and the tokens rebuilt only when this frame's edit
                // actually changed the text.
                if (searchInput != mSearchInput)
                {
                    PlayerPrefs.SetString(PrefKey_LastSearchInput, mSearchInput);
                    UpdateSearchTokens();
                }
            }
            GUILayout.EndHorizontal();
        }

        void UpdateSearchTokens()
        {
            mSearchTokens.Clear();
            // For example, "login  resp" splits into "login", "", "resp", and the empty middle
            // piece is skipped.
            foreach (var str in mSearchInput.Split(new char[]{ ' ' }))
            {
                if (!string.IsNullOrEmpty(str))
                    mSearchTokens.Add(str);
            }
        }
        
        void UserWinFunc()
        {
            var defColor = GUI.contentColor;
            
            // Setting y to float.MaxValue asks the scroll view to show its bottom.
            if (mAutoScrollToBottom)
                mScrollPos.y = float.MaxValue;
            mScrollPos = GUILayout.BeginScrollView(mScrollPos);
            // A y still equal to float.MaxValue is the auto-scroll request, not a real offset, so
            // it is not recorded as the maximum.
            if (mScrollPos.y != float.MaxValue && mMaxScrollPos < mScrollPos.y)
                mMaxScrollPos = mScrollPos.y;
            if (mScrollPos.y < mMaxScrollPos)
                mAutoScrollToBottom = false;
            
            for (int i = 0, count = mMsgGroups.Count; i < count; i++)
            {
                var msgGroup = mMsgGroups[i];
                
                // 消息搜索过滤
                {
                    var str = msgGroup.name;
                    bool found = true;
                    // A group is shown only if its name contains every token as a case-sensitive
                    // substring. With no tokens, every group passes.
                    foreach (var token in mSearchTokens)
                    {
                        if (str.IndexOf(token) == -1)
                        {
                            found = false;
                            break;
                        }
                    }
                    if (!found)
                        continue;
                }
                
                // The type toggle is checked after the search, and each type gets its own text
                // colour.
                if (msgGroup.msgType == MsgType.Send)
                {
                    if (!mShowSendMsgs) continue;
                    GUI.contentColor = SendMsgColor;
                }
                else if (msgGroup.msgType == MsgType.Recv)
                {
                    if (!mShowRecvMsgs) continue;
                    GUI.contentColor = RecvMsgColor;
                }
                else if (msgGroup.msgType == MsgType.Log)
                {
                    if (!mShowLogMsgs) continue;
                    GUI.contentColor = LogMsgColor;
                }
                else
                {
                    if (!mShowOtherMsgs) continue;
                    GUI.contentColor = OtherMsgColor;
                }
                
                var name = msgGroup.name;
                // Groups holding several messages show their count, for example "Heartbeat X3".
                if (msgGroup.msgs.Count > 1)
                    name = name + " X" + msgGroup.msgs.Count;
                if (GUILayout.Button(name))
                {
                    // A multi-message group is opened as a whole; a single message is opened by
                    // itself.
                    if (msgGroup.msgs.Count > 1)
                        ObjectConsole.CreateObjectConsole(msgGroup);
                    else
                    {
                        var msg = msgGroup.msgs[0];
                        ObjectConsole.CreateObjectConsole(msg);
                    }
                }
            }
            
            GUILayout.EndScrollView();
            // Restores the colour that was active before the list, since each row overwrote it.
            GUI.contentColor = defColor;
        }

        void ScaleInNeed()
        {
            // Scale is the screen DPI relative to 160, so a 320 dpi screen gives 2. Values below
            // 1.1, including an unknown DPI of 0, leave the matrix unchanged.
            var scale = Screen.dpi / 160;
            if (scale >= 1.1f)
                GUI.matrix = Matrix4x4.Scale(new Vector3(scale, scale, scale));
        }

        private void AppendMsgGroup(object obj, string name = null, MsgType msgType = MsgType.Auto)
        {
            var msgGroup = new MsgGroup();
            // An explicit type wins. Only Auto looks at the payload's runtime type.
            if (msgType != MsgType.Auto)
            {
                msgGroup.msgType = msgType;
            }
            else
            {
                if (obj is LogMsg)
                    msgGroup.msgType = MsgType.Log;
                else
                    msgGroup.msgType = MsgType.Other;
            }

            if (name == null)
                name = obj.ToString();
            msgGroup.name = name;
            msgGroup.msgs.Add(obj);
            mMsgGroups.Add(msgGroup);
        }

        /// <summary>
        /// 过滤器，根据msgType(发送/接收)、name(消息名)过滤消息
        /// </summary>
        bool Filter(object proto, string name)
        {
            // A null name always passes. Otherwise a name starting with any of the three prefixes
            // is rejected.
            if (name == null)
                return true;
            if (name.IndexOf("1_0 ") == 0)
                return false;
            if (name.IndexOf("3_") == 0) // WorldService
                return false;
            if (name.IndexOf("4_") == 0) // IMService
                return false;
            return true;
        }

        #endregion
        

        #region Private Members, Types
        
        /// <summary>
        /// A run of consecutive messages sharing one name. msgType comes from the first message,
        /// and msgs keeps arrival order.
        /// </summary>
        private class MsgGroup
        {
            public string name;

            public MsgType msgType;
            
            public List<object> msgs = new List<object>();
        }

        /// <summary>
        /// A Unity log entry wrapped so it can be stored and grouped like any other message.
        /// </summary>
        struct LogMsg
        {
            public LogType type;

            public string msg;

            public string stackTrace;

            public override string ToString()
            {
                // For example, a 30-character message shows its first 25 characters followed by
                // "...".
                if (msg.Length > 25)
                    return msg.Substring(0, 25) + "...";
                else
                    return msg;
            }
        }
        
        /// <summary>
        /// Text colours used for each message type in the list.
        /// </summary>
        private static readonly Color RecvMsgColor = Color.green;
        private static readonly Color SendMsgColor = Color.yellow;
        private static readonly Color LogMsgColor = Color.red;
        private static readonly Color OtherMsgColor = Color.cyan;
        
        #endregion
    }
}
