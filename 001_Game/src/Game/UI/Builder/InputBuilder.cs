using UnityEngine;
using UnityEngine.UI;
using Type = System.Type;

namespace Game.UI.Builder
{
    public class InputBuilder : ContainerBuilder
    {
        public override string Type { get { return ComponentBuilder.TYPE_INPUT; } }

        /// <summary>
        /// Children are built as non-interactive so that only the input field takes input. The
        /// first Text becomes the editable label.
        /// </summary>
        public override void Build(GameObject go, bool interactable)
        {
            BuildChildren(go, false);

            Text label = go.GetComponentInChildren<Text>();

            RectTransform rt = label.GetComponent<RectTransform>();
            rt.pivot = new Vector2(0.5f, 0.5f);
            // The shift matches a move from a top-left pivot (0,1) to the center; for a 200x40
            // label it is (+100, -20).
            rt.anchoredPosition += new Vector2(rt.sizeDelta.x * 0.5f, -rt.sizeDelta.y * 0.5f);

            // The lazy pattern strips each tag separately, so "<b>Name</b>" becomes "Name" and is
            // then shown as plain text.
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex("<.*?>");
            label.supportRichText = false;
            label.text = reg.Replace(label.text, string.Empty);
            label.raycastTarget = true;

            UIComponent.KInputField field = go.AddComponent<UIComponent.KInputField>();
            field.transition = Selectable.Transition.None;
            field.textComponent = label;
            field.text = label.text;
        }
    }
}
