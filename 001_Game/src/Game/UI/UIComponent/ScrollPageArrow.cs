/*
 * Shows the two page arrows for a zero-based current page.
 */
using UnityEngine;

namespace Game.UI.UIComponent
{
    // 子节点 "left" 在前面还有页时显示, "right" 在后面还有页时显示
    public class ScrollPageArrow : MonoBehaviour
    {
        private const string LEFT = "left";
        private const string RIGHT = "right";

        public void UpdateArrow(int current, int total)
        {
            KComponentUtil.GetChild(gameObject, LEFT).SetActive(current > 0);
            // E.g. with total 3, page 0 shows only right and page 2 only left; with total 1 both
            // hide.
            KComponentUtil.GetChild(gameObject, RIGHT).SetActive(current < total - 1);
        }
    }
}
