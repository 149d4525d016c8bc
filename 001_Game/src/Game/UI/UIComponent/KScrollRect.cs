/*
 * Extends the standard scroll rect with three things. Its drag events pass both the pointer data
 * and the rect. A release that has no velocity gets a starting one. List items get a swipe that
 * reveals a delete button. When hasDragDelete is on, a drag that begins on a KListItemBase turns
 * vertical scrolling off. Horizontal pointer movement then slides the item's content, delete
 * button and background rects within bounds set by their original positions and Gap. On release,
 * LateUpdate animates them either fully open or back closed. The selected item and three flags
 * carry this state from drag start to the end of the animation.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Game.UI.UIComponent
{
    public class KScrollRect : ScrollRect
    {
        private bool _hasDragDelete;

        public bool hasDragDelete {
            get { return _hasDragDelete; }
            set { _hasDragDelete = value; }
        }

        private KComponentEvent<PointerEventData, KScrollRect> _onDrag;

        /// <summary>
        /// Hides the base event with one that also passes this rect; it is created on first access,
        /// and the handlers below skip invoking it until then.
        /// </summary>
        public new KComponentEvent<PointerEventData, KScrollRect> onDrag {
            get {
                if (_onDrag == null) {
		            _onDrag = new KComponentEvent<PointerEventData, KScrollRect>();
		        }
		        return _onDrag;
            }
        }

        private KComponentEvent<PointerEventData, KScrollRect> _onEndDrag;

        public new KComponentEvent<PointerEventData, KScrollRect> onEndDrag {
            get {
                if (_onEndDrag == null) {
		            _onEndDrag = new KComponentEvent<PointerEventData, KScrollRect>();
		        }
		        return _onEndDrag;
            }
        }

        private KComponentEvent<PointerEventData, KScrollRect> _onBeginDrag;

        public new KComponentEvent<PointerEventData, KScrollRect> onBeginDrag {
            get {
                if (_onBeginDrag == null) {
		            _onBeginDrag = new KComponentEvent<PointerEventData, KScrollRect>();
		        }
		        return _onBeginDrag;
            }
        }

        public override void OnBeginDrag(PointerEventData eventData)
        {
            base.OnBeginDrag(eventData);
            if (_onBeginDrag != null) {
                _onBeginDrag.Invoke(eventData, this);
            }
            // Unlike the handlers below, this does not test vertical, because it is the step that
            // turns vertical scrolling off for a drag on an item.
            if (hasDragDelete) {
                OnBeginDragDeleteHandle(eventData, this);
            }
        }

        public override void OnDrag(PointerEventData eventData)
        {
            base.OnDrag(eventData);
            if (_onDrag != null) {
                _onDrag.Invoke(eventData, this);
            }
            // Runs only while vertical scrolling is off, which OnBeginDragDeleteHandle arranges
            // for drags that start on an item.
            if (hasDragDelete && !this.vertical) {
                OnDragDeleteHandle(eventData, this);
            }
        }

        public override void OnEndDrag(PointerEventData eventData)
        {
            // When inertia is on but the base recorded no velocity, the last frame's pointer
            // movement becomes one before the base release; a delta of 12 units over 0.016 s gives
            // 750 units per second.
            if (eventData.dragging && inertia) {
                if (velocity == Vector2.zero) {
                    float deltaTime = Time.unscaledDeltaTime;
                    Vector3 delta = eventData.delta / deltaTime;
                    velocity = delta;
                }
            }
            base.OnEndDrag(eventData);
            if (_onEndDrag != null) {
                _onEndDrag.Invoke(eventData, this);
            }
            if (hasDragDelete && !this.vertical) {
                OnEndDragDeleteHandle(eventData, this);
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Clears the swipe flags so a half-finished animation does not resume on enable; the
            // item keeps its current positions.
            if (hasDragDelete && !this.vertical) {
                OnDisableDeleteHandle();
            }
        }

        protected override void LateUpdate()
        {
            base.LateUpdate();
            if (hasDragDelete && !this.vertical) {
                LateUpdateDeleteHandle();
            }
        }

        #region 左滑删除-based on scrollrect

        private void OnBeginDragDeleteHandle(PointerEventData eventData, KScrollRect rect)
        {
            // Only drags whose selected object carries a KListItemBase are treated as swipes.
            if (eventData.selectedObject != null) {
                _selectedItem = eventData.selectedObject.GetComponent<KList.KListItemBase>();
                if (_selectedItem != null) {
                    rect.vertical = false;
                    _isDrag = true;
                }
            }
        }

        private void OnDragDeleteHandle(PointerEventData eventData, KScrollRect rect)
        {
            if (_selectedItem == null) {
                return;
            }

            if (eventData.selectedObject != null) {
                Vector2 delta = eventData.delta;
                // Horizontal-dominant movement slides the item and sets _mark. If the first moves
                // are vertical, scrolling is handed back; once _mark is set, later vertical moves
                // no longer do that.
                if (Mathf.Abs(delta.x) >= Mathf.Abs(delta.y)) {
                    DragDeleteImpl(eventData, rect);
                    _mark = true;
                } else if (!_mark) {
                    rect.vertical = true;
                }
            }
        }

        private void OnEndDragDeleteHandle(PointerEventData eventData, KScrollRect rect)
        {
            if (_selectedItem == null) {
                return;
            }

            if (eventData.selectedObject != null) {
                // Release starts the snap animation in LateUpdateDeleteHandle.
                _isDrag = false;
                _mark = false;
                _tweenReset = true;
            }
        }

        private void OnDisableDeleteHandle()
        {
            _isDrag = false;
            _tweenReset = false;
            _mark = false;
        }

        /// <summary>
        /// _isDrag lets DragDeleteImpl move the item, _tweenReset runs the release animation, and
        /// _mark records that this drag has moved the item horizontally.
        /// </summary>
        private bool _isDrag;
        private bool _tweenReset;
        private bool _mark;

        /// <summary>
        /// Item being swiped; it stays set after release so the animation can finish, and is
        /// reassigned when the next drag with a selected object begins.
        /// </summary>
        private KList.KListItemBase _selectedItem;

        private void LateUpdateDeleteHandle()
        {
            if (_selectedItem == null || _selectedItem.DeleteBtnRect == null || _selectedItem.ContentRect == null || _selectedItem.BgRect == null) {
                return;
            }
            if (_tweenReset) {
                // Each frame moves a rect by at most 30 units, so the animation spans several
                // frames.
                int deltaX = 30;
                if (_selectedItem.DeleteBtnRect.localPosition.x < _selectedItem.OriginalDelBtnPosX) {
                    // Past half the gap, for example more than 40 units left of the original with
                    // Gap 80, the item snaps open; otherwise it falls through to the closing steps
                    // below.
                    if (Mathf.Abs(_selectedItem.DeleteBtnRect.localPosition.x - _selectedItem.OriginalDelBtnPosX) > _selectedItem.Gap / 2) {
                        // Opening first steps all three rects toward their open positions, Gap
                        // left of the originals. Once the button is there the content keeps
                        // stepping alone, and then all three are set exactly, BtnMask is shown and
                        // the animation stops.
                        if (_selectedItem.DeleteBtnRect.localPosition.x + _selectedItem.Gap - _selectedItem.OriginalDelBtnPosX > 0.01f) {
                            _selectedItem.ContentRect.localPosition -= new Vector3(Mathf.Min(deltaX, _selectedItem.ContentRect.localPosition.x + _selectedItem.Gap - _selectedItem.OriginalContentPosX), 0, 0);
                            _selectedItem.DeleteBtnRect.localPosition -= new Vector3(Mathf.Min(deltaX, _selectedItem.DeleteBtnRect.localPosition.x + _selectedItem.Gap - _selectedItem.OriginalDelBtnPosX), 0, 0);
                            _selectedItem.BgRect.localPosition -= new Vector3(Mathf.Min(deltaX, _selectedItem.BgRect.localPosition.x + _selectedItem.Gap - _selectedItem.OriginalBgPosX), 0, 0);
                        } else if (_selectedItem.ContentRect.localPosition.x + _selectedItem.Gap - _selectedItem.OriginalContentPosX > 0.01f) {
                            _selectedItem.ContentRect.localPosition -= new Vector3(Mathf.Min(deltaX, _selectedItem.ContentRect.localPosition.x + _selectedItem.Gap - _selectedItem.OriginalContentPosX), 0, 0);
                        } else {
                            _selectedItem.ContentRect.localPosition = new Vector3(_selectedItem.OriginalContentPosX - _selectedItem.Gap, _selectedItem.ContentRect.localPosition.y, _selectedItem.ContentRect.localPosition.z);
                            _selectedItem.DeleteBtnRect.localPosition = new Vector3(_selectedItem.OriginalDelBtnPosX - _selectedItem.Gap, _selectedItem.DeleteBtnRect.localPosition.y, _selectedItem.DeleteBtnRect.localPosition.z);
                            _selectedItem.BgRect.localPosition = new Vector3(_selectedItem.OriginalBgPosX - _selectedItem.Gap, _selectedItem.BgRect.localPosition.y, _selectedItem.BgRect.localPosition.z);
                            _tweenReset = false;
                            _selectedItem.BtnMask.gameObject.SetActive(true);
                        }
                        return;
                    }
                }
                // Closing steps each rect right toward its original x, then sets exact positions
                // and hides BtnMask once the button is within 0.01.
                _selectedItem.ContentRect.localPosition += new Vector3(Mathf.Min(deltaX, _selectedItem.OriginalContentPosX - _selectedItem.ContentRect.localPosition.x), 0, 0);
                _selectedItem.DeleteBtnRect.localPosition += new Vector3(Mathf.Min(deltaX, _selectedItem.OriginalDelBtnPosX - _selectedItem.DeleteBtnRect.localPosition.x), 0, 0);
                _selectedItem.BgRect.localPosition += new Vector3(Mathf.Min(deltaX, _selectedItem.OriginalBgPosX - _selectedItem.BgRect.localPosition.x), 0, 0);
                if (Mathf.Abs(_selectedItem.DeleteBtnRect.localPosition.x - _selectedItem.OriginalDelBtnPosX) <= 0.01f) {
                    _selectedItem.ContentRect.localPosition = new Vector3(_selectedItem.OriginalContentPosX, _selectedItem.ContentRect.localPosition.y, _selectedItem.ContentRect.localPosition.z);
                    _selectedItem.DeleteBtnRect.localPosition = new Vector3(_selectedItem.OriginalDelBtnPosX, _selectedItem.DeleteBtnRect.localPosition.y, _selectedItem.DeleteBtnRect.localPosition.z);
                    _selectedItem.BgRect.localPosition = new Vector3(_selectedItem.OriginalBgPosX, _selectedItem.BgRect.localPosition.y, _selectedItem.BgRect.localPosition.z);
                    _tweenReset = false;
                    _selectedItem.BtnMask.gameObject.SetActive(false);
                }
            }
        }

        private void DragDeleteImpl(PointerEventData eventData, KScrollRect rect)
        {
            if (_selectedItem == null || _selectedItem.DeleteBtnRect == null || _selectedItem.ContentRect == null || _selectedItem.BgRect == null) {
                return;
            }
            if (!_isDrag) {
                return;
            }
            // Leftward, the button and background stop Gap left of the button's original x, while
            // the content may go twice as far. With original 100, Gap 80, the button at 40 and a
            // delta of -30, the button moves only -20 and ends at 20.
            if (eventData.delta.x < 0) {
                float deltaX = 0f; float deltaX2 = 0f;
                if (_selectedItem.OriginalDelBtnPosX - _selectedItem.Gap > _selectedItem.DeleteBtnRect.localPosition.x + eventData.delta.x) {
                    deltaX = _selectedItem.OriginalDelBtnPosX - _selectedItem.Gap - _selectedItem.DeleteBtnRect.localPosition.x;
                } else {
                    deltaX = eventData.delta.x;
                }
                if (_selectedItem.OriginalContentPosX - _selectedItem.Gap * 2 > _selectedItem.ContentRect.localPosition.x + eventData.delta.x) {
                    deltaX2 = _selectedItem.OriginalContentPosX - _selectedItem.Gap * 2 - _selectedItem.ContentRect.localPosition.x;
                } else {
                    deltaX2 = eventData.delta.x;
                }
                _selectedItem.ContentRect.localPosition += new Vector3(deltaX2, 0, 0);
                _selectedItem.DeleteBtnRect.localPosition += new Vector3(deltaX, 0, 0);
                _selectedItem.BgRect.localPosition += new Vector3(deltaX, 0, 0);
            } else if (eventData.delta.x > 0) {
                float deltaX = 0f;
                if (_selectedItem.OriginalDelBtnPosX < _selectedItem.DeleteBtnRect.localPosition.x + eventData.delta.x) {
                    deltaX = _selectedItem.OriginalDelBtnPosX - _selectedItem.DeleteBtnRect.localPosition.x;
                } else {
                    deltaX = eventData.delta.x;
                }
                _selectedItem.ContentRect.localPosition += new Vector3(deltaX, 0, 0);
                _selectedItem.DeleteBtnRect.localPosition += new Vector3(deltaX, 0, 0);
                _selectedItem.BgRect.localPosition += new Vector3(deltaX, 0, 0);
            }
        }

        #endregion
    }
}
