/*
 * Turns a prepared object into a button: it builds the children as non-interactive, adds a plain
 * or shrinkable KButton when asked, and sets the button's tint colors from the first Graphic found
 * on the object or its children. When interactable is false, no button component is added and no
 * colors are touched.
 */
using UnityEngine;
using UnityEngine.UI;
using Type = System.Type;
using KButton = Game.UI.UIComponent.KButton;

namespace Game.UI.Builder
{
    public class ButtonBuilder : ContainerBuilder
    {
        public override string Type { get { return ComponentBuilder.TYPE_BUTTON; } }

        public static ColorBlock defaultColorBlock { get {
                ColorBlock colors = new ColorBlock();
                colors.normalColor = new Color32(255, 255, 255, 255);
                colors.highlightedColor = new Color32(225, 225, 225, 255);
                colors.pressedColor = new Color32(200, 200, 200, 255);
                colors.disabledColor = new Color32(200, 200, 200, 128);
                colors.colorMultiplier = 1F;
                colors.fadeDuration = 0F;
                return colors;
            }
        }

        public override void Build(GameObject go, bool interactable)
        {
            // Children are built with interactable false, so nested elements do not become
            // separate input targets inside the button.
            BuildChildren(go, false);

            UIComponent.KButton button = null;
            if (interactable)
            {
                // The param value picks the shrinking variant; any other value gives a plain
                // KButton.
                if (GetParam(go) == ComponentBuilder.JSON_SHRINK)
                {
                    button = go.AddComponent<UIComponent.KShrinkableButton>();
                }
                else
                {
                    button = go.AddComponent<UIComponent.KButton>();
                }
            }

            if (button != null)
            {
                // GetComponentInChildren also searches the object itself, so a Graphic on the
                // button wins over its children.
                Graphic bg = button.GetComponentInChildren<Graphic>();
                // A fully opaque background gets the shared default colors; any other alpha is
                // kept in every state.
                if(bg.color.a == 1f){
                    bg.color = Color.white;
                    button.targetGraphic = bg;
                    button.colors = defaultColorBlock;
                }else{
                    // The RGB is reset to white so the ColorBlock alone sets the tint, while the
                    // alpha stays as authored.
                    bg.color = new Color(Color.white.r, Color.white.g,Color.white.b, bg.color.a);
                    button.targetGraphic = bg;
                    // For example, alpha 0.5 gives (byte)127.5, which is 127 in each of the four
                    // state colors.
                    var colorBlock =  new ColorBlock
                    {
                        normalColor = new Color32(255, 255, 255, (byte)(bg.color.a * 255)),
                        highlightedColor = new Color32(225, 225, 225, (byte)(bg.color.a * 255)),
                        pressedColor = new Color32(200, 200, 200, (byte)(bg.color.a * 255)),
                        disabledColor = new Color32(200, 200, 200, (byte)(bg.color.a * 255)),
                        colorMultiplier = 1f,
                        fadeDuration = 0f
                    };
                    button.colors = colorBlock;
                }
            }
            
        }

    }
}
