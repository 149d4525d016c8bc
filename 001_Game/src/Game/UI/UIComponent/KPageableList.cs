/*
 * Shows a long data list through a window of at most three pages of item views, and reuses those
 * views as the current page moves instead of creating one per entry. SetDirection fixes the page
 * size. SetDataList then computes the page total and the window, and either builds items through a
 * coroutine on the first call or refreshes them at once. Changing CurrentPage recomputes the
 * window start; a one-page shift rotates one page of views from one end of the item list to the
 * other and rebinds them. Every refresh method shares the data list, page size and window bounds,
 * so SetDataList must run before CurrentPage changes.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI.UIComponent
{
    public class KPageableList : KList
    {
        /// <summary>
        /// The square root of int.MaxValue, about 46340, caps each direction so the items per page,
        /// the product of the two counts, stays within int range: 46340 * 46340 = 2147395600.
        /// </summary>
        public static int MAX_DIRECTION_COUNT = (int)Mathf.Sqrt(int.MaxValue);
        private const int REAL_ITEM_PAGE_COUNT = 3;

        private int _currentPage;
        private int _totalPage = 1;
        private int _startPage;
        private int _endPage;

        /// <summary>
        /// Both counts start at the cap, so until SetDirection runs a page holds about 2.1 billion
        /// items and any non-empty list fits on page 0.
        /// </summary>
        private int _leftToRightPageableCount = MAX_DIRECTION_COUNT;
        private int _topToDownPageableCount = MAX_DIRECTION_COUNT;
        private int _itemCountPerPage;

        private IList _dataList;
        private Type _itemType;

        private bool _isFirstSetData = true;

        /// <summary>
        /// Reads the counts back from the base after it applies them and caps each one, which keeps
        /// the page size computed in SetDataList from overflowing.
        /// </summary>
        public override void SetDirection(KListDirection direction, int leftToRightCount, int topToDownCount, KListAspect aspect = KListAspect.ApplyAll)
        {
            base.SetDirection(direction, leftToRightCount, topToDownCount, aspect);
            _leftToRightPageableCount = LeftToRightCount >= MAX_DIRECTION_COUNT ? MAX_DIRECTION_COUNT : LeftToRightCount;
            _topToDownPageableCount = TopToDownCount >= MAX_DIRECTION_COUNT ? MAX_DIRECTION_COUNT : TopToDownCount;
        }

        public void SetDataList(int currentPage, Type itemType, IList dataList, int coroutineCreateCount = 0)
        {
            dataCount = dataList.Count;
            // Stops a creation coroutine from an earlier call so it does not keep adding items
            // built from the old list.
            if (IsExecutingCoroutine) {
                StopAllCoroutines();
                _isExecutingCoroutine = false;
            }

            _dataList = dataList;
            _itemCountPerPage = _leftToRightPageableCount * _topToDownPageableCount;
            // Example: 25 entries at 12 per page give ceil(2.08) = 3 pages; an empty list gives 0
            // pages and a window from 0 to 0.
            _totalPage = Mathf.CeilToInt(_dataList.Count / (float)_itemCountPerPage);
            _itemType = itemType;

            _currentPage = currentPage;
            // The window starts one page before the current page and is pulled back so it never
            // runs past the last page. With 10 pages, current 5 gives 4 to 7, current 0 gives 0 to
            // 3, and current 9 gives 7 to 10; with 2 pages the window is 0 to 2.
            _startPage = Mathf.Min(Mathf.Max(0, _currentPage - 1), Math.Max(0, _totalPage - REAL_ITEM_PAGE_COUNT));
            _endPage = Mathf.Min(_totalPage, _startPage + REAL_ITEM_PAGE_COUNT);

            // Only the first call with a positive count builds items over several frames; later
            // calls reuse the existing views and refresh synchronously.
            if (_isFirstSetData && coroutineCreateCount > 0) {
                CreateItemPageByCoroutine(coroutineCreateCount);
            } else {
                RefreshAllItemPage();
                InvokeAllItemCreated();
            }

            _isFirstSetData = false;
        }

        public override void SetDataList(Type itemType, IList dataList, int coroutineCreateCount = 0)
        {
            // Keeps the current page when the data is replaced through the base signature.
            SetDataList(CurrentPage, itemType, dataList, coroutineCreateCount);
        }

        public int CurrentPage {
            get { return _currentPage; }
            set {
                if (value == this._currentPage) {
                    return;
                }

                // Finishes a running creation coroutine synchronously so the full window of views
                // exists before it is rotated below.
                if (IsExecutingCoroutine) {
                    StopAllCoroutines();
                    _isExecutingCoroutine = false;
                    RefreshAllItemPage();
                    InvokeAllItemCreated();
                }

                int oldStartPage = this._startPage;
                this._currentPage = value;
                this._startPage = Mathf.Min(Mathf.Max(0, _currentPage - 1), Math.Max(0, _totalPage - REAL_ITEM_PAGE_COUNT));
                this._endPage = Mathf.Min(_totalPage, _startPage + REAL_ITEM_PAGE_COUNT);

                // The change in start page picks the update. Going from page 4 to 5 of 10 moves
                // the start from 3 to 4, a delta of 1; going from 0 to 1 keeps start 0 and a delta
                // of 0, since page 1 is already in the window.
                RefreshItemPage(this._startPage - oldStartPage);
            }
        }

        private void CreateItemPageByCoroutine(int coroutineCreateCount)
        {
            // Creates only the window's share of the list. With 12 per page, 100 entries and start
            // page 2 this is min(36, 76) = 36 entries, copied from indices 24 to 59; when that
            // covers the whole list, the list is passed as is.
            int firstCreateCount = Mathf.Min(REAL_ITEM_PAGE_COUNT * _itemCountPerPage, _dataList.Count - _startPage * _itemCountPerPage);
            if (firstCreateCount >= _dataList.Count) {
                StartCoroutine(CreateItem(_itemType, _dataList, coroutineCreateCount));
            } else {
                object[] tempList = new object[firstCreateCount];
                int offset = _startPage * _itemCountPerPage;
                for (int i = offset; i < offset + firstCreateCount; i++) {
                    tempList[i - offset] = _dataList[i];
                }
                StartCoroutine(CreateItem(_itemType, tempList, coroutineCreateCount));
            }
        }

        /// <summary>
        /// A delta of 0 leaves the views as they are, +1 and -1 rotate one page, and any larger
        /// jump rebinds all views.
        /// </summary>
        protected virtual void RefreshItemPage(int direction)
        {
            if (direction == 0) {
            } else if (direction == 1) {
                this.MoveOnePageLeft();
            } else if (direction == -1) {
                this.MoveOnePageRight();
            } else {
                RefreshAllItemPage();
            }
        }

        private void RefreshAllItemPage()
        {
            // Loops over the larger of the existing view count and the window's data count, so
            // missing views are added and surplus views are kept and hidden by RefreshItem.
            int length = Mathf.Max(_itemList.Count, Mathf.Min(((_endPage - _startPage) * _itemCountPerPage), _dataList.Count - _startPage * _itemCountPerPage));
            for (int i = 0; i < length; i++) {
                int dataIndex = i + this._startPage * _itemCountPerPage;
                if (_itemList.Count <= i) {
                    AddItem(_itemType, _dataList[dataIndex], false);
                } else {
                    RefreshItem(_itemList[i], dataIndex);
                }
            }
            UpdateItemListLayout();
        }

        /// <summary>
        /// The window moved forward, so the first page of views goes to the end and is bound to the
        /// new last page, start + 2; for start 4 at 12 per page that is indices 72 to 83.
        /// </summary>
        private void MoveOnePageLeft()
        {
            for (int i = 0; i < _itemCountPerPage; i++) {
                KListItemBase item = this._itemList[0];
                this._itemList.RemoveAt(0);
                this._itemList.Add(item);
                int dataIndex = i + (_startPage + REAL_ITEM_PAGE_COUNT - 1) * _itemCountPerPage;
                RefreshItem(item, dataIndex);
            }
            UpdateItemListLayout();
        }

        /// <summary>
        /// The window moved back, so views are taken from the end, inserted at the front in order
        /// and bound to the new start page.
        /// </summary>
        private void MoveOnePageRight()
        {
            for (int i = 0; i < _itemCountPerPage; i++) {
                KListItemBase item = this._itemList[this._itemList.Count - 1];
                this._itemList.RemoveAt(this._itemList.Count - 1);
                this._itemList.Insert(i, item);
                int dataIndex = i + _startPage * _itemCountPerPage;
                RefreshItem(item, dataIndex);
            }
            UpdateItemListLayout();
        }

        private void RefreshItem(KListItemBase item, int dataIndex)
        {
            // Views indexed past the data end, such as unused slots of a partly filled last page,
            // are hidden rather than removed.
            if (_dataList.Count > dataIndex) {
                item.Visible = true;
                item.Index = dataIndex;
                item.Data = _dataList[dataIndex];
            } else {
                item.Visible = false;
            }
        }

        /// <summary>
        /// The data index bound to the first view in the item list.
        /// </summary>
        public override int OffsetItemCount { get { return _startPage * _itemCountPerPage; } }

        /// <summary>
        /// True once as many views exist as the window can hold, or as the whole list has if it is
        /// shorter.
        /// </summary>
        private bool IsCoroutineFinished {
            get { return _itemList.Count >= Mathf.Min(_dataList.Count, _itemCountPerPage * REAL_ITEM_PAGE_COUNT); }
        }
    }
}
