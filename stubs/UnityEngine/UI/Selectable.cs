// Stand-in for Unity's UnityEngine.UI.Selectable, ColorBlock and Button (UI module): pointer and
// selection state with the ColorTint transition applied to the target graphic's CanvasRenderer
// colour, and a Button's onClick invoked by a left click or a submit while it is interactable.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; }
        public float fadeDuration { get; set; }

        // The colours a new Selectable starts with in Unity.
        internal static ColorBlock Default
        {
            get
            {
                ColorBlock colors = new ColorBlock();
                colors.normalColor = new Color32(255, 255, 255, 255);
                colors.highlightedColor = new Color32(245, 245, 245, 255);
                colors.pressedColor = new Color32(200, 200, 200, 255);
                colors.disabledColor = new Color32(200, 200, 200, 128);
                colors.colorMultiplier = 1f;
                colors.fadeDuration = 0.1f;
                return colors;
            }
        }
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition
        {
            None,
            ColorTint,
            SpriteSwap,
            Animation
        }

        Graphic m_TargetGraphic;
        ColorBlock m_Colors = ColorBlock.Default;
        Transition m_Transition = Transition.ColorTint;
        bool m_Interactable = true;
        bool m_PointerInside;
        bool m_PointerDown;
        bool m_HasSelection;

        public Graphic targetGraphic
        {
            get { return m_TargetGraphic; }
            set
            {
                m_TargetGraphic = value;
                ApplyState();
            }
        }

        public ColorBlock colors
        {
            get { return m_Colors; }
            set
            {
                m_Colors = value;
                ApplyState();
            }
        }

        public Transition transition
        {
            get { return m_Transition; }
            set
            {
                m_Transition = value;
                ApplyState();
            }
        }

        public bool interactable
        {
            get { return m_Interactable; }
            set
            {
                // Turning this off here only re-tints, whereas Unity also clears the EventSystem's
                // selection when this object is the one selected.
                m_Interactable = value;
                ApplyState();
            }
        }

        /// <summary>
        /// In this stub only the interactable flag counts, whereas Unity's IsInteractable also
        /// returns false when an enclosing CanvasGroup has interactable turned off.
        /// </summary>
        public virtual bool IsInteractable()
        {
            return m_Interactable;
        }

        protected override void Awake()
        {
            base.Awake();
            if (m_TargetGraphic == null)
            {
                m_TargetGraphic = GetComponent<Graphic>();
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            ApplyState();
        }

        protected override void OnDisable()
        {
            m_PointerInside = false;
            m_PointerDown = false;
            m_HasSelection = false;
            ApplyState();
            base.OnDisable();
        }

        // A left press selects the object in the current EventSystem when interactable.
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            if (IsInteractable() && EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            }
            m_PointerDown = true;
            ApplyState();
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            m_PointerDown = false;
            ApplyState();
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            m_PointerInside = true;
            ApplyState();
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            m_PointerInside = false;
            ApplyState();
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
            m_HasSelection = true;
            ApplyState();
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
            m_HasSelection = false;
            ApplyState();
        }

        // ColorTint: the state's colour times colorMultiplier on the target's CanvasRenderer, at
        // once (no fade).
        void ApplyState()
        {
            // The SpriteSwap and Animation transitions do nothing in this stub, whereas Unity
            // swaps the target Image's sprite or sets an Animator trigger for them.
            if (m_Transition != Transition.ColorTint || m_TargetGraphic == null)
            {
                return;
            }
            CanvasRenderer canvasRenderer = m_TargetGraphic.canvasRenderer;
            if (canvasRenderer == null)
            {
                return;
            }
            Color tint;
            if (!IsInteractable())
            {
                tint = m_Colors.disabledColor;
            }
            else if (m_PointerDown)
            {
                tint = m_Colors.pressedColor;
            }
            else if (m_HasSelection || m_PointerInside)
            {
                tint = m_Colors.highlightedColor;
            }
            else
            {
                tint = m_Colors.normalColor;
            }
            canvasRenderer.m_Color = tint * m_Colors.colorMultiplier;
        }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return m_OnClick; }
            set { m_OnClick = value; }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            Press();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            // Unity's Button also shows the pressed tint briefly after a submit before returning
            // to its state, but this stub only invokes onClick.
            Press();
        }

        void Press()
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }
            m_OnClick.Invoke();
        }
    }
}
