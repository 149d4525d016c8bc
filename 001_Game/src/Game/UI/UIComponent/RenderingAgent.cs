/*
 * Hides and restores an item's graphics as it leaves and enters its boundary. Each LateUpdate
 * compares the world-space rectangles of Item and the boundary, and acts only when the result
 * differs from the last frame. Hiding records exactly which Graphic components it switched off,
 * and showing re-enables only those. Nothing happens until both Item and a boundary are set.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI.UIComponent
{
    // 列表项与边界(一般是列表的显示区域)不相交时隐藏它的 Graphic, 相交时再显示
    public class RenderingAgent : MonoBehaviour
    {
        private RectTransform _boundary;
        /// <summary>
        /// Starts true, matching graphics that begin enabled, so the first check acts only when the
        /// item is outside the boundary.
        /// </summary>
        private bool _shown = true;
        private List<Graphic> _hiddenGraphics = new List<Graphic>();
        /// <summary>
        /// Kept as fields and refilled on each call, so no corner array is allocated per frame.
        /// </summary>
        private Vector3[] _itemCorners = new Vector3[4];
        private Vector3[] _boundaryCorners = new Vector3[4];

        public KList.KListItemBase Item { get; set; }

        public void SetBoundary(RectTransform boundary)
        {
            _boundary = boundary;
        }

        private void LateUpdate()
        {
            if (_boundary == null || Item == null)
            {
                return;
            }
            bool overlaps = Overlaps(Item.transform as RectTransform, _boundary);
            if (overlaps != _shown)
            {
                _shown = overlaps;
                if (_shown)
                {
                    ShowGraphics();
                }
                else
                {
                    HideGraphics();
                }
            }
        }

        // 比较两者在世界空间中的矩形
        private bool Overlaps(RectTransform item, RectTransform boundary)
        {
            item.GetWorldCorners(_itemCorners);
            boundary.GetWorldCorners(_boundaryCorners);
            // GetWorldCorners puts bottom-left at 0 and top-right at 2. The comparisons are
            // strict, so rectangles that only touch count as apart: item x 0..10 against boundary
            // x 10..20 gives 0<20 but 10>10 is false, so the item is hidden.
            return _itemCorners[0].x < _boundaryCorners[2].x && _itemCorners[2].x > _boundaryCorners[0].x
                && _itemCorners[0].y < _boundaryCorners[2].y && _itemCorners[2].y > _boundaryCorners[0].y;
        }

        // 只隐藏当前显示着的 Graphic, 恢复时也只恢复它们
        private void HideGraphics()
        {
            // includeInactive is true, so enabled graphics on inactive children are recorded and
            // disabled too.
            foreach (Graphic graphic in Item.GetComponentsInChildren<Graphic>(true))
            {
                if (graphic.enabled)
                {
                    graphic.enabled = false;
                    _hiddenGraphics.Add(graphic);
                }
            }
        }

        private void ShowGraphics()
        {
            foreach (Graphic graphic in _hiddenGraphics)
            {
                // Skips graphics destroyed while hidden, which Unity's object comparison reports
                // as null.
                if (graphic != null)
                {
                    graphic.enabled = true;
                }
            }
            // Cleared so the next hide records only what it disables itself.
            _hiddenGraphics.Clear();
        }
    }
}
