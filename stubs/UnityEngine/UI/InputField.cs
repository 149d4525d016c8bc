// Stand-in for Unity's UnityEngine.UI.InputField (UI module): its text (cut to characterLimit and
// shown in textComponent) and focus. A press, a selection or a submit focuses the field and calls
// the project's non-stock overridable OpenInputKeyboard; deselecting or disabling unfocuses it.
// No typing is simulated: the host sets text.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable, ISubmitHandler
    {
        Text m_TextComponent;
        string m_Text = string.Empty;
        int m_CharacterLimit;
        bool m_Focused;

        public string text
        {
            get { return m_Text; }
            set
            {
                string newText = value ?? string.Empty;
                if (m_CharacterLimit > 0 && newText.Length > m_CharacterLimit)
                {
                    newText = newText.Substring(0, m_CharacterLimit);
                }
                m_Text = newText;
                if (m_TextComponent != null)
                {
                    m_TextComponent.text = newText;
                }
            }
        }

        // Only stored: the label shows the field's text from the next text change.
        public Text textComponent
        {
            get { return m_TextComponent; }
            set { m_TextComponent = value; }
        }

        // 0: no limit. A lower limit cuts the current text.
        public int characterLimit
        {
            get { return m_CharacterLimit; }
            set
            {
                m_CharacterLimit = Mathf.Max(0, value);
                text = m_Text;
            }
        }

        public bool isFocused
        {
            get { return m_Focused; }
        }

        // The base press selects the field in the current EventSystem (which focuses it through
        // OnSelect); without one the press focuses it directly.
        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                ActivateInputField();
            }
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            ActivateInputField();
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }

        // Non-stock hook (the project's platform keyboards override it).
        protected virtual void OpenInputKeyboard()
        {
        }

        void ActivateInputField()
        {
            if (m_Focused || !IsActive() || !IsInteractable())
            {
                return;
            }
            m_Focused = true;
            OpenInputKeyboard();
        }

        void DeactivateInputField()
        {
            m_Focused = false;
        }
    }
}
