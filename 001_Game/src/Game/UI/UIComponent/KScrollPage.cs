/*
 * Turns horizontal drags on a masked content rect into whole-page swipes. During a drag the
 * content follows the pointer. On release StartMove picks a target one view width away in the drag
 * direction, and Update eases the content toward it each frame until StopMove snaps it and works
 * out the page from the content position. Page changes go to an optional arrow and pager, to a
 * KPageableList on the content if there is one, and to listeners. A swipe past the first or last
 * page raises a request once the motion settles.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Game.UI.UIComponent
{
    public class KScrollPage : KContainer,IBeginDragHandler, IEndDragHandler, IDragHandler
    {
        public enum KScrollPageDirection { TopToDown, LeftToRight }

        /// <summary>
        /// Fraction of the remaining distance covered per frame while settling; 0.5 halves the gap
        /// each frame.
        /// </summary>
        [SerializeField]
        private float _bounce = 0.5f;

        private bool _isDragging;
        private bool _isMoving;
        private RectTransform _viewTransform;
        private RectTransform _contentTransform;

        private float _pointerStartX;
        private float _pointerEndX;
        private float _contentStartX;
        private float _contentEndX;

        private int _currentPage;
        private int _totalPage = 1;
        private ScrollPageArrow _pageArrow;
        private ScrollPageDisplay _pageDisplay;

        private KScrollPage.KScrollPageDirection _direction = KScrollPageDirection.LeftToRight;
        private bool _drageable = true;
        /// <summary>
        /// Set when a swipe starts past the first or last page, and raised only after the content
        /// settles.
        /// </summary>
        private bool _isRequestPrePage;
        private bool _isRequestNextPage;

        public KComponentEvent<KScrollPage, int> onCurrentPageChanged = new KComponentEvent<KScrollPage, int>();
        public KComponentEvent<KScrollPage> onRequestPrePage = new KComponentEvent<KScrollPage>();
        public KComponentEvent<KScrollPage> onRequestNextPage = new KComponentEvent<KScrollPage>();

        private ScrollRect.MovementType _moveType = ScrollRect.MovementType.Elastic;

        public float bounce { get { return _bounce; } set { _bounce = value; } }

        public bool Dragable { get { return _drageable; } set { _drageable = value; } }

        public bool IsMoving { get { return _isMoving; } }

        public bool IsDragging { get { return _isDragging; } }

        public ScrollRect.MovementType MoveType { get { return _moveType; } set { _moveType = value; } }

        public bool CreatePagerByCoroutine { get; set; }

        protected override void Awake()
        {
            base.Awake();
            CreateChildren();
        }

        public void SetDirection(KScrollPageDirection direction)
        {
            _direction = direction;
        }

        private void CreateChildren()
        {
            GameObject arrow = this.GetChild("arrow");
            if (arrow != null) {
                this._pageArrow = arrow.GetComponent<ScrollPageArrow>();
            }
            GameObject pager = this.GetChild("pager");
            if (pager != null) {
                this._pageDisplay = pager.GetComponent<ScrollPageDisplay>();
            }
            // The width of "mask" is the page width, and page n sits at content x = -n * width.
            this._viewTransform = this.GetChildComponent<RectTransform>("mask");
            this._contentTransform = this.GetChildComponent<RectTransform>("mask/content");
        }

        public int TotalPage {
            get { return this._totalPage; }
            set {
                // The pager is rebuilt only when the total changes, but the arrows are refreshed
                // on every assignment.
                if (value != this._totalPage) {
                    this._totalPage = value;
                    if (_pageDisplay != null) {
                        _pageDisplay.SetTotalPage(_totalPage, this._viewTransform, CreatePagerByCoroutine);
                    }
                }
                if (_pageArrow != null) {
                    _pageArrow.UpdateArrow(_currentPage, _totalPage);
                }
            }
        }

        public int CurrentPage {
            get { return this._currentPage; }
            set {
                // Jumps straight to the page without easing and does not raise
                // onCurrentPageChanged; page 2 at width 500 puts the content at x = -1000.
                int tempCurrent = Mathf.Clamp(value, 0, this._totalPage - 1);
                float x = (float)Math.Round(tempCurrent * GetViewWidth());
                SetContentX(-x);
                this.UpdateCurrentPage(tempCurrent);
            }
        }

        public void OnBeginDrag(PointerEventData evtData)
        {
            if (!Dragable) {
                return;
            }
            if (evtData.button != PointerEventData.InputButton.Left) {
                return;
            }
            if (!this.IsActive()) {
                return;
            }
            Vector2 v;
            // Positions are taken in the mask's local space so they share units with the content's
            // anchored x.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_viewTransform, evtData.position, evtData.pressEventCamera, out v);
            this._pointerStartX = v.x;
            this._contentStartX = _contentTransform.anchoredPosition.x;
            // OnEndDrag ignores releases unless this was set here, so drags begun while not
            // draggable, inactive or with another button do not swipe.
            this._isDragging = true;
        }

        public void OnDrag(PointerEventData evtData)
        {
            if (!Dragable) {
                return;
            }
            if (evtData.button != PointerEventData.InputButton.Left) {
                return;
            }
            if (!this.IsActive()) {
                return;
            }

            Vector2 pointer;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_viewTransform, evtData.position, evtData.pressEventCamera, out pointer);
            float diff = pointer.x - _pointerStartX;
            // In Clamped mode the content cannot be pulled right of the first page or left of the
            // last; other modes let it follow the pointer past the ends until the release pulls it
            // back.
            if (_moveType == ScrollRect.MovementType.Clamped) {
                if ((_currentPage == 0 && diff > 0) || (_currentPage == _totalPage - 1 && diff < 0)) {
                    return;
                }
            }
            float x = _contentStartX + diff;
            SetContentX(x);
        }

        public void OnEndDrag(PointerEventData evtData)
        {
            if (!Dragable) {
                return;
            }
            if (!this._isDragging) {
                return;
            }
            if (evtData.button != PointerEventData.InputButton.Left) {
                return;
            }
            this._isDragging = false;

            Vector2 v;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_viewTransform, evtData.position, evtData.pressEventCamera, out v);
            this._pointerEndX = v.x;

            this.StartMove();
        }

        private void StartMove()
        {
            this._isMoving = true;

            // A leftward swipe on the last page or a rightward one on the first cannot change
            // page, so it is marked as a request instead.
            if (_currentPage == _totalPage - 1 && this._pointerEndX < this._pointerStartX) {
                _isRequestNextPage = true;
            } else if (_currentPage == 0 && this._pointerEndX > this._pointerStartX) {
                _isRequestPrePage = true;
            }

            float x = (float)Math.Round(_currentPage * GetViewWidth());
            // Example: width 500, page 2 of 5, swipe left gives a target of -1000 - 500 = -1500,
            // which is page 3; clamping to [-2000, 0] keeps the target on an existing page.
            this._contentEndX = -x + (this._pointerEndX < this._pointerStartX ? -GetViewWidth() : GetViewWidth());
            this._contentEndX = Mathf.Clamp(_contentEndX, -(_totalPage - 1) * GetViewWidth(), 0F);
        }

        private void Move()
        {
            if (this._isMoving) {
                // Eases by a fixed fraction: with bounce 0.5, a 400-unit gap closes as 200, 100,
                // 50 and so on, until a step under 1 unit snaps to the target.
                float diff = (this._contentEndX - this.GetContentX()) * _bounce;
                if (Math.Abs(diff) < 1f) {
                    this.SetContentX(this._contentEndX);
                    this.StopMove();
                } else {
                    this.SetContentX(this.GetContentX() + diff);
                }
            }
        }

        private void StopMove()
        {
            this._isMoving = false;
            // The page change is reported before any request, so listeners already see the final
            // page.
            this.OnPageChanged();

            if (_isRequestNextPage) {
                _isRequestNextPage = false;
                onRequestNextPage.Invoke(this);
            } else if (_isRequestPrePage) {
                _isRequestPrePage = false;
                onRequestPrePage.Invoke(this);
            }
        }

        protected void Update()
        {
            Move();
        }

        private void SetContentX(float value)
        {
            if (value != _contentTransform.anchoredPosition.x) {
                _contentTransform.anchoredPosition = new Vector2(value, _contentTransform.anchoredPosition.y);
            }
        }

        private float GetContentX()
        {
            return this._contentTransform.anchoredPosition.x;
        }

        private float GetViewWidth()
        {
            return this._viewTransform.rect.width;
        }

        private void OnPageChanged()
        {
            // Content at x = -1500 with width 500 rounds to page 3; rounding tolerates positions
            // slightly off a page edge.
            int current = -(int)Math.Round(GetContentX() / GetViewWidth());
            if (current != _currentPage) {
                this.UpdateCurrentPage(current);
                this.onCurrentPageChanged.Invoke(this, current);
            }
        }

        private void UpdateCurrentPage(int page)
        {
            _currentPage = page;
            if (_pageArrow != null) {
                this._pageArrow.UpdateArrow(page, _totalPage);
            }
            if (_pageDisplay != null) {
                this._pageDisplay.SetCurrentPage(page);
            }
            // Keeps a KPageableList on the content on the same page, which makes it rotate or
            // rebind its recycled items.
            UpdatePageableList();
        }

        private void UpdatePageableList()
        {
            KPageableList pageableList = _contentTransform.gameObject.GetComponent<KPageableList>();
            if (pageableList != null) {
                pageableList.CurrentPage = _currentPage;
            }
        }

        /// <summary>
        /// Refreshes the arrows with values from the caller without changing the stored pages.
        /// </summary>
        public void UpdateArrow(int current, int total)
        {
            if (_pageArrow != null) {
                this._pageArrow.UpdateArrow(current, total);
            }
        }

    }
}
