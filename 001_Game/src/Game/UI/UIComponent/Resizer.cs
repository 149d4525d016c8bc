/*
 * Keeps the RectTransform's width at ScaleX times the width it had at Awake, by adjusting
 * sizeDelta.x.
 */
using UnityEngine;

namespace Game.UI.UIComponent
{
    public class Resizer : MonoBehaviour
    {
        private RectTransform _rectTransform;
        private float _initWidth;
        private float _scaleX = 1;

        protected void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
            _initWidth = _rectTransform.rect.width;
        }

        // 宽度为添加时宽度的 ScaleX 倍
        public float ScaleX
        {
            get { return _scaleX; }
            set
            {
                _scaleX = value;
                Vector2 sizeDelta = _rectTransform.sizeDelta;
                // Adds the gap between target and current width to sizeDelta, which also works
                // with stretched anchors. E.g. initial width 100, ScaleX 1.5, current width 100:
                // sizeDelta.x grows by 50.
                sizeDelta.x += _initWidth * _scaleX - _rectTransform.rect.width;
                _rectTransform.sizeDelta = sizeDelta;
            }
        }
    }
}
