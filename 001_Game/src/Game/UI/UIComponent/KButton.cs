/*
 * Extends the UI Button with click audio, an optional pair of normal and disabled images, and
 * separate pointer up, down, enter and exit events for each button. Awake registers the audio
 * click listener and centres every direct child Text. If a direct child named "disabledstate" and
 * a target graphic both exist, Awake also stores the two images, so SetButtonActive and
 * SetButtonDisable can swap their alpha values. Each pointer override runs the base Button
 * handling first and then updates the pressed or inside flag. It then raises the matching event,
 * but only if that event's property has been read at least once, because the backing fields are
 * created lazily.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Game.UI.UIComponent
{
    public class KButton : Button, IKContainer
    {
        /// <summary>
        /// Stays null until the matching public property is first read. The pointer overrides check
        /// for null, so no event object is created for a button that nobody listens to.
        /// </summary>
        private KComponentEvent<KButton, PointerEventData> _onPointerUp;
        private KComponentEvent<KButton, PointerEventData> _onPointerDown;
        private KComponentEvent<KButton, PointerEventData> _onPointerEnter;
        private KComponentEvent<KButton, PointerEventData> _onPointerExit;

        /// <summary>
        /// True between OnPointerEnter and OnPointerExit, and reset to false by Initialize on every
        /// enable.
        /// </summary>
        private bool _isPointerInside;

        /// <summary>
        /// True between OnPointerDown and OnPointerUp, and also reset by Initialize.
        /// </summary>
        private bool _isPointerDown;

        /// <summary>
        /// Checked in OnClick and exposed through EnableAudio. It defaults to true, so a button
        /// plays click audio unless this is turned off.
        /// </summary>
        private bool _enableAudio = true;

        private Image _normal;
        private Image _disable;

        /// <summary>
        /// Stores the image pair and shows the normal image. If either image is null, no alpha is
        /// touched here, and SetButtonActive and SetButtonDisable then change only interactable.
        /// </summary>
        void SetButtonStates(Image normal, Image disable)
        {
            _normal = normal;
            _disable = disable;

            if (_normal != null && _disable != null)
            {
                _normal.alpha = 1;
                _disable.alpha = 0;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            AddClickEventListener();
            SetButtonTextAlignment();

            // Matches only a direct child with exactly this name. Without that child, or without a
            // targetGraphic, _normal and _disable stay null.
            Transform trans = transform.Find("disabledstate");
            if (trans != null && targetGraphic != null)
            {
                // The normal image comes from the targetGraphic's GameObject and the disabled one
                // from the child, so they sit on different objects. GetComponent may return null
                // for either, and SetButtonStates handles that case.
                Image normal = targetGraphic.GetComponent<Image>();
                Image disable = trans.GetComponent<Image>();
                SetButtonStates(normal, disable);
            }
        }

        /// <summary>
        /// Checks only direct children, so a Text deeper in the hierarchy keeps its own alignment.
        /// </summary>
        private void SetButtonTextAlignment()
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                Transform child = transform.GetChild(i);
                Text txt = child.GetComponent<Text>();
                if (txt != null)
                {
                    txt.alignment = TextAnchor.MiddleCenter;
                }
            }
        }

        /// <summary>
        /// Runs from OnEnable, so a press or hover that was under way when the object was disabled
        /// is not carried over when it is enabled again.
        /// </summary>
        protected virtual void Initialize()
        {
            _isPointerDown = false;
            _isPointerInside = false;
        }


        protected override void OnEnable()
        {
            base.OnEnable();
            Initialize();
        }

        private void AddClickEventListener()
        {
            // The listener is added once in Awake and stays for the component's lifetime. Removing
            // all onClick listeners elsewhere would also remove the click audio.
            onClick.AddListener(OnClick);
        }

        private void OnClick()
        {
            if (_enableAudio)
                KComponentAudioCollective.PlayClickAudio(gameObject);
        }

        /// <summary>
        /// The base call runs first, then the flag is set, and then listeners receive this button
        /// together with the raw event data.
        /// </summary>
        public override void OnPointerDown(PointerEventData evtData)
        {
            base.OnPointerDown(evtData);

            _isPointerDown = true;

            if (_onPointerDown != null)
                _onPointerDown.Invoke(this, evtData);
        }

        public override void OnPointerUp(PointerEventData evtData)
        {
            base.OnPointerUp(evtData);

            _isPointerDown = false;
            if (_onPointerUp != null)
                _onPointerUp.Invoke(this, evtData);
        }

        public override void OnPointerEnter(PointerEventData evtData)
        {
            base.OnPointerEnter(evtData);

            _isPointerInside = true;

            if (_onPointerEnter != null)
            {
                _onPointerEnter.Invoke(this, evtData);
            }
        }

        public override void OnPointerExit(PointerEventData evtData)
        {
            base.OnPointerExit(evtData);

            _isPointerInside = false;

            if (_onPointerExit != null)
            {
                _onPointerExit.Invoke(this, evtData);
            }

        }
        public void SetButtonActive()
        {
            interactable = true;
            if (_normal != null && _disable != null)
            {
                _normal.alpha = 1;
                _disable.alpha = 0;
            }
        }

        /// <summary>
        /// Shows the disabled image when the pair exists, then sets interactable from intera. The
        /// default of false blocks clicks, while passing true gives a button that looks disabled
        /// but can still be clicked.
        /// </summary>
        public void SetButtonDisable(bool intera = false)
        {
            if (_normal != null && _disable != null)
            {
                _normal.alpha = 0;
                _disable.alpha = 1;
            }
            interactable = intera;
        }

        #region IKContainer 接口
        public bool EnableAudio
        {
            get { return _enableAudio; }
            set { _enableAudio = value; }
        }

        /// <summary>
        /// Returns the first direct child that has a Text, or null if there is none. It repeats the
        /// scan every time it is read, using the same search as SetButtonTextAlignment.
        /// </summary>
        public Text Label
        {
            get
            {
                for (int i = 0; i < transform.childCount; i++)
                {
                    Transform child = transform.GetChild(i);
                    Text txt = child.GetComponent<Text>();
                    if (txt != null)
                    {
                        return txt;
                    }
                }

                return null;
            }
        }

        public GameObject GetChild(string childPath)
        {
            return KComponentUtil.GetChild(gameObject, childPath);
        }

        public T GetChildComponent<T>(string childPath) where T : Component
        {
            return GetChild(childPath).GetComponent<T>();
        }

        public T AddChildComponent<T>(string childPath) where T : Component
        {
            return GetChild(childPath).AddComponent<T>();
        }

        /// <summary>
        /// Reads activeSelf, so it can be true while an inactive parent keeps the button hidden.
        /// </summary>
        public bool Visible
        {
            get { return gameObject.activeSelf; }
            set { gameObject.SetActive(value); }
        }

        /// <summary>
        /// Creates the event the first time it is read. Subscribing through this property is what
        /// makes OnPointerUp start raising it, and the other three events below work the same way.
        /// </summary>
        public KComponentEvent<KButton, PointerEventData> onPointerUp
        {
            get
            {
                if (_onPointerUp == null)
                    _onPointerUp = new KComponentEvent<KButton, PointerEventData>();
                return _onPointerUp;
            }
        }

        public KComponentEvent<KButton, PointerEventData> onPointerDown
        {
            get
            {
                if (_onPointerDown == null)
                    _onPointerDown = new KComponentEvent<KButton, PointerEventData>();
                return _onPointerDown;
            }
        }

        public KComponentEvent<KButton, PointerEventData> onPointerEnter
        {
            get
            {
                if (_onPointerEnter == null)
                    _onPointerEnter = new KComponentEvent<KButton, PointerEventData>();
                return _onPointerEnter;
            }
        }

        public KComponentEvent<KButton, PointerEventData> onPointerExit
        {
            get
            {
                if (_onPointerExit == null)
                    _onPointerExit = new KComponentEvent<KButton, PointerEventData>();
                return _onPointerExit;
            }
        }
        #endregion
    }
}
