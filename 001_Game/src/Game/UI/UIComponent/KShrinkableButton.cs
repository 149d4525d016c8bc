/*
 * A KButton that shrinks to pressedScale while pressed and returns to its Awake scale on release,
 * running the base pointer handling first in both cases.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.UI.UIComponent
{
    // 按下时缩小, 松开时恢复
    public class KShrinkableButton : KButton
    {
        public float pressedScale = 0.9f;

        private Vector3 _normalScale;

        protected override void Awake()
        {
            base.Awake();
            // Taken once, at Awake, so a scale that other code sets later is overwritten on the
            // next release.
            _normalScale = transform.localScale;
        }

        public override void OnPointerDown(PointerEventData evtData)
        {
            base.OnPointerDown(evtData);
            // With the default 0.9, a scale of (1,1,1) becomes (0.9,0.9,0.9).
            transform.localScale = _normalScale * pressedScale;
        }

        public override void OnPointerUp(PointerEventData evtData)
        {
            base.OnPointerUp(evtData);
            transform.localScale = _normalScale;
        }
    }
}
