/*
 * Extends InputField with events that are raised after the base handling of pointer down, select,
 * deselect and submit. It also replaces how the keyboard opens on Android. When half-screen input
 * is enabled there, it measures the text component's screen rectangle and scales the text sizes
 * from the 720x1440 reference layout to the real screen. It then asks the current Android activity
 * to show an edit box through showEditBox. Otherwise, and on every other platform, the base
 * InputField keyboard is used.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System;

namespace Game.UI.UIComponent
{
    public class KInputField : InputField, IPointerDownHandler
    {
        /// <summary>
        /// Reference layout size: text sizes in layout units are multiplied by the screen size and
        /// divided by these values to get pixels.
        /// </summary>
        public static readonly int defaultWidth = 720;//输入框界面初始化宽度（下同）
        public static readonly int defaultHeight = 1440;

        /// <summary>
        /// Created up front, so the overrides can invoke these events without a null check.
        /// </summary>
        public KComponentEvent<KInputField, PointerEventData> onPointerDown = new KComponentEvent<KInputField, PointerEventData>();
        public KComponentEvent<KInputField> onSelect = new KComponentEvent<KInputField>();
        public KComponentEvent<KInputField> onDeSelect = new KComponentEvent<KInputField>();
        public KComponentEvent<KInputField> onSubmit = new KComponentEvent<KInputField>();

        /// <summary>
        /// Converts the text's world corner to screen pixels; when it is null, the world x and y
        /// are used as screen pixels directly.
        /// </summary>
        public Camera IMECamera;
        public bool isEnableHalfScreenInput;

        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);
            onPointerDown.Invoke(this, eventData);
        }

        public override void OnSubmit(BaseEventData eventData)
        {
            base.OnSubmit(eventData);
            onSubmit.Invoke(this);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            onSelect.Invoke(this);
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            base.OnDeselect(eventData);
            onDeSelect.Invoke(this);
        }

        protected override void OpenInputKeyboard()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                    OpenInputKeyboardAndroid();
                    break;
                case RuntimePlatform.IPhonePlayer:
                    OpenInputKeyboardIPhone();
                    break;
                default:
                    base.OpenInputKeyboard();
                    break;
            }
        }

        void OpenInputKeyboardAndroid()
        {
            if (!isEnableHalfScreenInput)
            {
                base.OpenInputKeyboard();
                return;
            }

            RectTransform textRecTf = textComponent.gameObject.GetComponent<RectTransform>();
            Vector3[] ws = new Vector3[4];
            // Corners are returned bottom-left first, so ws[0] is the lower-left corner of the
            // text.
            textRecTf.GetWorldCorners(ws);
            Vector2 lb = Vector2.zero;
            if (IMECamera != null)
            {
                lb = RectTransformUtility.WorldToScreenPoint(IMECamera, ws[0]);
            }
            else
            {
                lb = new Vector2(ws[0].x, ws[0].y);
            }
            
            int x = (int)lb.x;
            // Integer math multiplies before it divides: fontSize 30 on a screen 2880 pixels high
            // gives 30*2880/1440 = 60.
            int singleCharHeight = textComponent.fontSize * Screen.height / defaultHeight; // 文本手动高度
            int width = Mathf.CeilToInt(textComponent.preferredWidth) * Screen.width / defaultWidth;// 文本手动宽度
            int height = Mathf.CeilToInt(textComponent.preferredHeight) * Screen.height / defaultHeight; // 文本手动高度

            // Keeps the edit box at least five text lines tall: with a 60-pixel line and a
            // measured height of 120, height becomes 300.
            if (singleCharHeight * 5 > height)
            {
                height = singleCharHeight * 5;
            }

            // Unity screen y counts up from the bottom, and this flips it to count down from the
            // top. For example, 1000 on a 2880-pixel screen becomes 1880.
            lb.y = Screen.height - lb.y;
            int y = (int)lb.y;
            try
            {
                AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
                // Every argument is passed to the Java method as a string, in this order: text,
                // limit, x, y, line height, width, height.
                jo.Call("showEditBox", new object[] { text, characterLimit.ToString(), x.ToString(), y.ToString(), singleCharHeight.ToString(), width.ToString(), height.ToString() });
            }
            catch (Exception e)
            {
                // On failure, only the stack trace is logged and no keyboard of any kind is
                // opened.
                Debug.LogError("OpenInputKeyboard exception = " + e.StackTrace);
            }
        }

        /// <summary>
        /// Same behaviour as the default branch: the base keyboard.
        /// </summary>
        void OpenInputKeyboardIPhone()
        {
            base.OpenInputKeyboard();
        }
    }
}
