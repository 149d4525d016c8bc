/*
 * Builds a UI list by cloning a hidden template child named item once per data entry, parenting
 * each clone under the list's own transform and placing it in a grid slot. The slot for a running
 * index comes from the current direction, the per-row and per-column counts, the gaps and the
 * padding. Awake converts the list and the template to top-left pivots and anchors, caches the
 * item size and wires click audio, so items can be cloned only after it has run. Direction, gap
 * and padding are stored per screen aspect, and the Refresh methods copy them into the active
 * fields using a canvas size that every list shares through static fields. Each layout pass
 * renumbers the visible items and resizes the list's RectTransform to fit them. Clicks flow from
 * an item's onClick into OnItemClicked, which keeps the selection and raises the list's events.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Game.UI.Builder;

namespace Game.UI.UIComponent
{
    public class KList : KContainer
    {
        // 每个 item 的前缀.
        public const string ITEM_PREFIX = "item_";
        // 默认列表项之间的间隔
        public const int DEFAULT_GAP = 0;
        // 默认垂直方向的列表项数量.
        public const int DEFAULT_TOP_TO_DOWN_COUNT = 1;
        // 默认水平方向的列表项数量.
        public const int DEFAULT_LEFT_TO_RIGHT_COUNT = int.MaxValue;

        // 强制刷新列表显示, 当KList需要手动刷新的时候
        // 需要手动赋予逻辑方法做刷新事件.
        public Action updateItemListLayout;

        // 是否需要为itemGo添加RenderingAgent脚本，一般只用于
        // KList的ItemGo需要主动渲染的时候。
        public bool isItemAddRenderingAgent = false;

        /// <summary>
        /// Hidden prototype found under the name item; every list entry is an Instantiate copy of
        /// it.
        /// </summary>
        protected GameObject _template;

        /// <summary>
        /// Child named content; layout only checks whether it exists, and that decides whether the
        /// list keeps its current size along the direction axis as a lower bound.
        /// </summary>
        protected GameObject _content;
        /// <summary>
        /// Count of the list last passed to SetDataList; AddItem and the remove methods leave it
        /// unchanged.
        /// </summary>
        public int dataCount;

        // 垂直方向距离
        private int _topToDownGap;

        // 水平方向距离
        private int _leftToRightGap;

        // 排列方向
        private KListDirection _direction;

        // 模板是否延伸
        private bool _stretch;

        /// <summary>
        /// Canvas size when the template was read; stretched items are scaled by the ratio of the
        /// current static canvas size to this one.
        /// </summary>
        private Vector2 _initCanvasSize;

        // 列表中的项
        protected List<KListItemBase> _itemList = new List<KListItemBase>();

        // 记录当前选中的Item, 用于多选的
        private KListItemBase _selectedItem;

        private KComponentEvent<KList, int> _onSelectedIndexChanged;
        private KComponentEvent<KList, KListItemBase> _onItemClicked;
        private KComponentEvent _onCoroutineEnd;
        private KComponentEvent _onAllItemCreated;

        // 是否正在执行创建协程
        protected bool _isExecutingCoroutine;

        /// <summary>
        /// When true, every item click plays the click sound through OnItemClick.
        /// </summary>
        private bool _enableAudio = false;

        /// <summary>
        /// Item的适配对象.
        /// </summary>
        public ComponentBuilder itemBuilder = ComponentBuilder.typeBuilderDict["item"];

        /// <summary>
        /// Static, so SetCanvas or AspectChange on any one list changes the aspect and stretch
        /// scale seen by all lists.
        /// </summary>
        static int _canvasHeight = 1440;
        static int _canvasWidth = 720;

        /// <summary>
        /// In multi-select mode clicks toggle items independently, and _selectedItem tracks only
        /// the last one clicked.
        /// </summary>
        private bool _enableMultiSelect;

        // 垂直方向一行允许摆放的数量
        private int _topToDownCount = DEFAULT_TOP_TO_DOWN_COUNT;

        // 水平方向一行允许摆放的数量
        private int _leftToRightCount = DEFAULT_LEFT_TO_RIGHT_COUNT;

        private KListPadding _padding = new KListPadding();

        /// <summary>
        /// Current template size, used as the step between grid slots; it equals _initItemSize
        /// unless the template stretches.
        /// </summary>
        private Vector2 _itemSize = Vector2.zero;

        private Vector2 _initItemSize = Vector2.zero;

        /// <summary>
        /// Lower bound applied after the computed extent; zero on an axis leaves the computed size
        /// unchanged.
        /// </summary>
        private Vector2 _contentMinSize = Vector2.zero;

        /// <summary>
        /// Per-aspect settings written by SetDirection, SetGap and SetPadding; the Refresh methods
        /// copy the entry for the current aspect into the active fields and leave those fields
        /// unchanged when no entry exists.
        /// </summary>
        private Dictionary<KListAspect, KListLayout> _directionAspectDic = new Dictionary<KListAspect, KListLayout>();

        private Dictionary<KListAspect, KListGap> _gapAspectDic = new Dictionary<KListAspect, KListGap>();

        private Dictionary<KListAspect, KListPadding> _paddingAspectDic = new Dictionary<KListAspect, KListPadding>();

        /// <summary>
        /// Lets a click on the already selected item reach selection again, and also lets selection
        /// go ahead after an onItemClicked listener changed SelectedIndex.
        /// </summary>
        public bool canClickSameItem = false;

        /// <summary>
        /// Null until EnableGridLayoutGroup runs; while it is present and enabled it positions the
        /// items, and the list only resizes itself.
        /// </summary>
        private GridLayoutGroup _gridLayoutGroup;

        // 内容区域的GameObject
        public GameObject Content
        {
            get
            {
                return _content;
            }
        }

        // 获取列表项排列的方向
        public KListDirection Direction
        {
            get
            {
                return _direction;
            }
        }

        // 是否允许多选
        public bool EnableMultiSelect
        {
            set
            {
                _enableMultiSelect = value;
            }
            get
            {
                return _enableMultiSelect;
            }
        }

        public bool EnableAudio
        {
            set { _enableAudio = value; }
            get { return _enableAudio; }
        }

        // 选中列表项
        public KComponentEvent<KList, int> onSelectedIndexChanged
        {
            get
            {
                // Created on first access; the private Invoke helpers check the backing field
                // instead, so nothing is invoked while nobody has subscribed.
                if (_onSelectedIndexChanged == null)
                {
                    _onSelectedIndexChanged = new KComponentEvent<KList, int>();
                }

                return _onSelectedIndexChanged;
            }
        }

        // 列表原件单击事件
        public KComponentEvent<KList, KListItemBase> onItemClicked
        {
            get
            {
                if (_onItemClicked == null)
                {
                    _onItemClicked = new KComponentEvent<KList, KListItemBase>();
                }

                return _onItemClicked;
            }
        }

        // 协程终止
        public KComponentEvent onCoroutineEnd
        {
            get
            {
                if (_onCoroutineEnd == null)
                {
                    _onCoroutineEnd = new KComponentEvent();
                }

                return _onCoroutineEnd;
            }
        }

        // All Item Created
        public KComponentEvent onAllItemCreated
        {
            get
            {
                if (_onAllItemCreated == null)
                {
                    _onAllItemCreated = new KComponentEvent();
                }

                return _onAllItemCreated;
            }
        }

        /// <summary>
        /// Order matters: the anchors must be converted to top-left before CalculateItemSize reads
        /// the template rect, and all of it must run before any item is cloned from _template.
        /// </summary>
        protected override void Awake()
        {
            InitListAnchor();
            InitItemTemplate();
            CalculateItemSize();
            AddClickEventListener();
        }

        public KListPadding Padding
        {
            get
            {
                return _padding;
            }
        }

        public int TopToDownGap
        {
            get
            {
                return _topToDownGap;
            }
        }

        public int LeftToRightGap
        {
            get
            {
                return _leftToRightGap;
            }
        }

        public int TopToDownCount
        {
            get
            {
                return _topToDownCount;
            }
        }

        public int LeftToRightCount
        {
            get
            {
                return _leftToRightCount;
            }
        }

        public Vector2 ItemSize
        {
            get
            {
                return _itemSize;
            }
        }

        protected void InitListAnchor()
        {
            RectTransform listRectTran = transform as RectTransform;
            Vector2 listSize = listRectTran.rect.size;
            // Moves localPosition to where the old top-left corner was, so the list stays visually
            // in place after the pivot change; a 200x100 rect with pivot (0.5, 0.5) at (0, 0) ends
            // up at (-100, 50).
            Vector2 listPos = listRectTran.localPosition
                + new Vector3(-listRectTran.pivot.x * listSize.x, (1 - listRectTran.pivot.y) * listSize.y, 0);

            listRectTran.pivot = new Vector2(0, 1);
            listRectTran.anchorMax = new Vector2(0, 1);
            listRectTran.anchorMin = new Vector2(0, 1);
            // With both anchors at one point, sizeDelta equals the rect size, so writing the
            // measured size keeps the width and height unchanged.
            listRectTran.sizeDelta = listSize;
            listRectTran.localPosition = listPos;
        }

        protected void InitItemTemplate()
        {
            // Requires children named item and content.
            _template = GetChild("item");
            _content = GetChild("content");
            RectTransform templateTransform = _template.transform as RectTransform;
            // A template whose anchors differ is treated as stretching; its measured size is
            // frozen into sizeDelta once the anchors collapse to the top-left corner.
            _stretch = templateTransform.anchorMin != templateTransform.anchorMax;
            _initItemSize = templateTransform.rect.size;
            _initCanvasSize = new Vector2(_canvasWidth, _canvasHeight);
            templateTransform.pivot = new Vector2(0, 1);
            templateTransform.anchorMax = new Vector2(0, 1);
            templateTransform.anchorMin = new Vector2(0, 1);
            templateTransform.anchoredPosition = Vector2.zero;
            templateTransform.sizeDelta = _initItemSize;
            // Hidden so the prototype never shows; AddToHierarchy activates each clone.
            _template.SetActive(false);
        }

        // 创建 GridLayoutGroup.
        private void InitGridLayoutGroup()
        {
            // Cell size and spacing are copied from ItemSize and the gaps at this moment; later
            // AspectChange or SetGap calls do not update them.
            _gridLayoutGroup = this.gameObject.AddComponent<UnityEngine.UI.GridLayoutGroup>();

            _gridLayoutGroup.startCorner = GridLayoutGroup.Corner.UpperLeft;
            _gridLayoutGroup.startAxis = GridLayoutGroup.Axis.Horizontal;
            _gridLayoutGroup.childAlignment = TextAnchor.UpperLeft;
            _gridLayoutGroup.cellSize = this.ItemSize;

            _gridLayoutGroup.spacing = new Vector2(this._leftToRightGap, this._topToDownGap);
        }

        // 计算Item的Size
        protected void CalculateItemSize()
        {
            RectTransform templateTransform = _template.GetComponent<RectTransform>();
            if (_stretch)
            {
                // Scaling starts from _initItemSize each time, so repeated calls do not compound:
                // a 100x50 template read on a 720x1440 canvas becomes 200x50 after the canvas
                // changes to 1440x1440.
                templateTransform.sizeDelta
                    = new Vector2(
                        _initItemSize.x / _initCanvasSize.x * _canvasWidth,
                        _initItemSize.y / _initCanvasSize.y * _canvasHeight
                    );
            }

            _itemSize.x = templateTransform.rect.size.x;
            _itemSize.y = templateTransform.rect.size.y;
        }

        /// <summary>
        /// Copies the template's recalculated sizeDelta onto items already created, since clones
        /// keep the size they had when they were instantiated.
        /// </summary>
        private void RecalculateAllItemSize()
        {
            if (_stretch)
            {
                RectTransform templateTransform = _template.GetComponent<RectTransform>();
                for (int i = 0; i < _itemList.Count; i++)
                {
                    (_itemList[i].transform as RectTransform).sizeDelta = templateTransform.sizeDelta;
                }
            }
        }

        public void EnableGridLayoutGroup()
        {
            InitGridLayoutGroup();
        }

        public GridLayoutGroup GridLayoutGroup
        {
            get
            {
                return _gridLayoutGroup;
            }
        }

        // Content的最小尺寸, 一般来说Content的尺寸会通过自动计算来确定, Content要比控件显示区域小的时候,
        // Content还会自动和控件显示区域大小一样. 如果需要更小的效果, 可以通过这个API来控制.
        public void SetContentMinSize(Vector2 minSize)
        {
            // Takes effect on the next layout pass.
            _contentMinSize = minSize;
        }

        // Unity里配置的Canvas进行了调整后, 需要调用这个方法更新KList
        public static void SetCanvas(int width, int height)
        {
            // Does not lay anything out; AspectChange also refreshes the item size and the
            // per-aspect settings.
            _canvasWidth = width;
            _canvasHeight = height;
        }

        // 比例变化事件
        public void AspectChange(int canvasWidth, int canvasHeight)
        {
            // Returns early when Awake has not yet found the template.
            if (_template == null)
            {
                return;
            }

            RectTransform templateTransform = _template.GetComponent<RectTransform>();

            // Order matters: the canvas must be set first because both the item size scaling and
            // GetKListAspect read it, and the Refresh calls must finish before DoLayout uses the
            // new counts, gaps and padding.
            SetCanvas(canvasWidth, canvasHeight);
            CalculateItemSize();
            RecalculateAllItemSize();
            RefreshDirection();
            RefreshGap();
            RefreshPadding();

            // Layout is skipped while the list is inactive, so DoLayout must be run later for
            // positions to reflect the new aspect.
            if (this.gameObject.activeInHierarchy)
            {
                this.DoLayout();
            }
        }

        // 添加监听点击事件
        private void AddClickEventListener()
        {
            this.onItemClicked.AddListener(OnItemClick);
        }

        private void OnItemClick(KList kList, KListItemBase item)
        {
            if (_enableAudio)
            {
                KComponentAudioCollective.PlayClickAudio(this.gameObject);
            }
        }

        // 设置Padding, 指定最对应的方向设置
        public virtual void SetPadding(int top, int right, int bottom, int left, KListAspect aspect = KListAspect.ApplyAll)
        {
            // Enum.GetValues yields each member, including the combined ApplyAll, and every value
            // sharing a bit with aspect gets its own copy; passing LessOrEqual8To5 stores only
            // that key, while ApplyAll stores all three.
            Array aspectArray = Enum.GetValues(typeof(KListAspect));
            foreach (KListAspect aspectValue in aspectArray)
            {
                if ((aspectValue & aspect) != 0)
                {
                    KListPadding padding = new KListPadding();
                    padding.top = top;
                    padding.right = right;
                    padding.bottom = bottom;
                    padding.left = left;
                    _paddingAspectDic[aspectValue] = padding;
                }
            }

            // Updates the active padding only when an entry for the current aspect exists; no
            // layout pass runs.
            RefreshPadding();
        }

        // 设置间距, 列表项水平间的间距, 和垂直方向间距. 指定最对应的方向设置
        public virtual void SetGap(int topToDownGap, int leftToRightGap, KListAspect aspect = KListAspect.ApplyAll)
        {
            Array aspectArray = Enum.GetValues(typeof(KListAspect));
            foreach (KListAspect aspectValue in aspectArray)
            {
                if ((aspectValue & aspect) != 0)
                {
                    KListGap gap = new KListGap();
                    gap.leftToRightGap = leftToRightGap;
                    gap.topToDownGap = topToDownGap;
                    _gapAspectDic[aspectValue] = gap;
                }
            }

            // Like SetPadding, this stores the values and refreshes the active gap without laying
            // out.
            RefreshGap();
        }

        // 设置列表项排列的方式, 排列方向, 每一行(LeftToRight) 或者每一列 (TopToDown) 的数量, 最后一行或者最后一列数量可能不一致
        public virtual void SetDirection(KListDirection direction, int leftToRightCount, int topToDownCount, KListAspect aspect = KListAspect.ApplyAll)
        {
            Array aspectArray = Enum.GetValues(typeof(KListAspect));
            foreach (KListAspect aspectValue in aspectArray)
            {
                if ((aspectValue & aspect) != 0)
                {
                    KListLayout direcData = new KListLayout();
                    direcData.direction = direction;
                    direcData.leftToRightCount = leftToRightCount;
                    direcData.topToDownCount = topToDownCount;
                    _directionAspectDic[aspectValue] = direcData;
                }
            }
            RefreshDirection();
        }

        // 只设置列表纵向或者横向显示的方式, 不需要指定另外一个方向的数量, 因此排列方式不能是 LeftToRight, 也不能是 TopToDown.
        public virtual void SetDirection(KListDirection direction, int count, KListAspect aspect = KListAspect.ApplyAll)
        {
            // Puts count on the chosen axis and passes int.MaxValue for the other, which
            // RefreshDirection then caps; any direction other than LeftToRight is treated as
            // TopToDown.
            if (direction == KListDirection.LeftToRight)
            {
                this.SetDirection(KListDirection.LeftToRight, count, KList.DEFAULT_LEFT_TO_RIGHT_COUNT, aspect);
            }
            else
            {
                this.SetDirection(KListDirection.TopToDown, KList.DEFAULT_LEFT_TO_RIGHT_COUNT, count, aspect);
            }
        }

        private void RefreshDirection()
        {
            KListAspect curAspect = GetKListAspect();
            if (_directionAspectDic.ContainsKey(curAspect))
            {
                KListLayout direcData = _directionAspectDic[curAspect];
                _direction = direcData.direction;

                if (_direction == KListDirection.LeftToRight)
                {
                    _leftToRightCount = direcData.leftToRightCount;
                    // The cross-axis count is capped at int.MaxValue divided by the main count, so
                    // their product, used as the page size, cannot overflow; the main count must
                    // be nonzero because it is the divisor. For LeftToRight with 3 per row,
                    // int.MaxValue rows becomes 715827882, and a page holds 2147483646 items.
                    _topToDownCount = Math.Min(direcData.topToDownCount, KList.DEFAULT_LEFT_TO_RIGHT_COUNT / direcData.leftToRightCount);
                }
                else
                {
                    _leftToRightCount = Math.Min(direcData.leftToRightCount, KList.DEFAULT_LEFT_TO_RIGHT_COUNT / direcData.topToDownCount);
                    _topToDownCount = direcData.topToDownCount;
                }

            }
        }

        private void RefreshGap()
        {
            KListAspect curAspect = GetKListAspect();
            if (_gapAspectDic.ContainsKey(curAspect))
            {
                KListGap gap = _gapAspectDic[curAspect];
                _topToDownGap = gap.topToDownGap;
                _leftToRightGap = gap.leftToRightGap;
            }
        }

        private void RefreshPadding()
        {
            KListAspect curAspect = GetKListAspect();
            if (_paddingAspectDic.ContainsKey(curAspect))
            {
                _padding = _paddingAspectDic[curAspect];
            }
        }

        private KListAspect GetKListAspect()
        {
            // Compares width to height against 8:5 by integer cross-multiplication: 1920x1080
            // gives 9600 >= 8640 and so GreaterOrEqual8To5, while the initial 720x1440 gives 3600
            // < 11520 and so LessOrEqual8To5. Exactly 8:5 counts as the greater case.
            if (_canvasWidth * 5 >= _canvasHeight * 8)
            {
                return KListAspect.GreaterOrEqual8To5;
            }
            else
            {
                return KListAspect.LessOrEqual8To5;
            }
        }

        // 返回列表中的列表项
        public List<KListItemBase> ItemList
        {
            get
            {
                return _itemList;
            }
        }

        public virtual void SetDataList<T>(IList dataList, int coroutineCreateCount = 0) where T : KListItemBase
        {
            SetDataList(typeof(T), dataList, coroutineCreateCount);
        }

        public virtual void SetDataList(Type itemType, IList dataList, int coroutineCreateCount = 0)
        {
            // Appends one item per entry without clearing existing items.
            dataCount = dataList.Count;

            // A batch count of zero creates everything now, lays out once and raises
            // onAllItemCreated but not onCoroutineEnd; any other value hands the work to the
            // CreateItem coroutine.
            if (coroutineCreateCount == 0)
            {
                for (int i = 0; i < dataList.Count; i++)
                {
                    AddItem(itemType, dataList[i], false);
                }

                UpdateItemListLayout();
                InvokeAllItemCreated();
            }
            else
            {
                StartCoroutine(CreateItem(itemType, dataList, coroutineCreateCount));
            }
        }

        // 使用协程创建item的原因是：如果列表的总数很大（几百或者几千），然后一次性创建出来，可能其中还有复杂的逻辑
        // 会造成unity卡死。使用协程可以将列表的创建过程分散到多帧去分批创建，不会产生卡死现象。
        protected virtual IEnumerator CreateItem(Type itemType, IList dataList, int coroutineCreateCount)
        {
            // Stays true for the whole run so callers can poll IsExecutingCoroutine, and is
            // cleared before the end events fire.
            _isExecutingCoroutine = true;

            // A zero count means a single batch of everything.
            coroutineCreateCount = (coroutineCreateCount == 0) ? dataList.Count : coroutineCreateCount;

            int startIndex = 0;
            int endIndex = 0;

            // With 250 entries and a batch of 100, successive frames create indices 0-99, 100-199
            // and 200-249, each batch followed by a layout pass and a yield until the next frame;
            // with an empty list the loop does not run and both events fire on the first step.
            while (endIndex < dataList.Count)
            {
                endIndex = Mathf.Min(dataList.Count, startIndex + coroutineCreateCount);

                for (int i = startIndex; i < endIndex; ++i)
                {
                    if (i < dataList.Count)
                    {
                        AddItem(itemType, dataList[i], false);
                    }
                }

                startIndex = endIndex;

                UpdateItemListLayout();
                yield return null;
            }

            _isExecutingCoroutine = false;

            // onCoroutineEnd fires before onAllItemCreated.
            InvokeCoroutineEnd();
            InvokeAllItemCreated();
        }

        private void InvokeCoroutineEnd()
        {
            if (_onCoroutineEnd == null)
                return;

            _onCoroutineEnd.Invoke();
        }

        protected void InvokeAllItemCreated()
        {
            if (_onAllItemCreated == null)
                return;

            _onAllItemCreated.Invoke();
        }

        // 用于判断是否正在执行协程
        public bool IsExecutingCoroutine
        {
            get
            {
                return _isExecutingCoroutine;
            }
        }

        public void AddItem<T>(object data, bool layoutImmediately = true) where T : KListItemBase
        {
            this.AddItemAt<T>(data, this._itemList.Count, layoutImmediately);
        }

        public void AddItemAt<T>(object data, int index, bool layoutImmediately = true) where T : KListItemBase
        {
            AddItemAt(typeof(T), data, index, layoutImmediately);
        }

        public void AddItem(Type itemType, object data, bool layoutImmediately = true)
        {
            this.AddItemAt(itemType, data, this._itemList.Count, layoutImmediately);
        }

        public virtual void AddItemAt(Type itemType, object data, int index, bool layoutImmediately = true)
        {
            GameObject itemGo = CreateItemGo();
            AddToHierarchy(itemGo);

            // The clone is already active, so Unity runs the item script's Awake and OnEnable, and
            // so Show, inside AddComponent, before Index, name and Data are assigned.
            KListItemBase itemScript = itemGo.AddComponent(itemType) as KListItemBase;
            itemScript.Index = index;
            itemScript.name = GenerateItemName(index);
            itemScript.Data = data;
            // Insert shifts later items in the list, but their Index and name are renumbered only
            // by the next layout pass, so with layoutImmediately false they stay stale until then.
            _itemList.Insert(index, itemScript);

            AddItemEventListener(itemScript);

            if (isItemAddRenderingAgent)
            {
                RenderingAgent ra = itemGo.AddComponent<RenderingAgent>();

                // Needs a parent with a RectTransform; that rect becomes the agent's boundary.
                ra.SetBoundary(this.transform.parent.GetComponent<RectTransform>());
                ra.Item = itemScript;
            }

            if (layoutImmediately)
            {
                UpdateItemListLayout();
            }
        }

        // 生成列表项的名字, 这里会生成一个列表项的名字的前缀, 一般不需要修改, 如果有自定义的小时, 可以修改返回的字符串
        private string GenerateItemName(int index)
        {
            return ITEM_PREFIX + index;
        }

        protected virtual void BuildItem(GameObject itemGo)
        {
            if (itemBuilder != null)
            {
                itemBuilder.Build(itemGo, true);
            }
        }

        protected GameObject CreateItemGo()
        {
            return Instantiate(_template);
        }

        public GameObject TemplateGo()
        {
            return _template;
        }

        private void AddToHierarchy(GameObject itemGo)
        {
            // Items are parented to the list itself, not to the content child; the placeholder
            // localPosition is overwritten by the next layout pass unless a GridLayoutGroup
            // positions the items.
            itemGo.transform.SetParent(transform);
            itemGo.transform.localScale = Vector3.one;
            itemGo.transform.localPosition = Vector3.one;
            itemGo.SetActive(true);
        }

        public void DoLayout()
        {
            UpdateItemListLayout();
        }

        protected virtual void UpdateItemListLayout()
        {
            // A delegate set here replaces the whole built-in pass, including renumbering and
            // resizing.
            if (updateItemListLayout != null)
                updateItemListLayout();
            else
            {
                RectTransform selfRectTran = GetComponent<RectTransform>();
                float stage2Width = 0;
                float stage2Height = 0;

                // Slots are counted only for visible items, so hidden items leave no gap and the
                // visible ones are renumbered contiguously starting from OffsetItemCount.
                int index = OffsetItemCount; // itemGo的偏移索引
                Vector2 pos = Vector2.zero;
                for (int i = 0; i < _itemList.Count; ++i)
                {
                    KListItemBase item = _itemList[i];
                    if (item.Visible == false)
                        continue;

                    RectTransform itemRect = item.GetComponent<RectTransform>();
                    pos = CalculateItemPosition(index, itemRect);

                    // The extent tracks the farthest right and bottom edges plus the right and
                    // bottom padding; three 100x50 items in the default single row with a
                    // left-to-right gap of 10 and no padding sit at x 0, 110 and 220, giving 320
                    // by 50.
                    float offsetRight = pos.x + itemRect.rect.size.x + _padding.right;
                    stage2Width = offsetRight > stage2Width ? offsetRight : stage2Width;

                    float offsetBottom = pos.y + itemRect.rect.size.y + _padding.bottom;
                    stage2Height = offsetBottom > stage2Height ? offsetBottom : stage2Height;

                    if (_gridLayoutGroup == null || !_gridLayoutGroup.enabled)
                    {
                        // Positions grow downward from the top-left pivot, so y is negated for
                        // anchoredPosition; z is then zeroed.
                        itemRect.anchoredPosition = new Vector2(pos.x, -pos.y);
                        itemRect.localPosition = new Vector3(itemRect.localPosition.x, itemRect.localPosition.y, 0);
                    }

                    if (item.Index != index)
                    {
                        item.Index = index;
                        item.name = GenerateItemName(index);
                    }

                    index++;
                }

                // With a content child present, the list never shrinks below its current size
                // along the direction axis: width in LeftToRight, height otherwise.
                if (_content != null)
                {
                    if (_direction == KListDirection.LeftToRight)
                    {
                        stage2Width = (selfRectTran.sizeDelta.x > stage2Width) ? selfRectTran.sizeDelta.x : stage2Width;
                    }
                    else
                    {
                        stage2Height = selfRectTran.sizeDelta.y > stage2Height ? selfRectTran.sizeDelta.y : stage2Height;
                    }
                }

                // _contentMinSize applies last on both axes; sizeDelta equals the rect size here
                // because InitListAnchor collapsed the anchors.
                stage2Width = Mathf.Max(_contentMinSize.x, stage2Width);
                stage2Height = Mathf.Max(_contentMinSize.y, stage2Height);
                selfRectTran.sizeDelta = new Vector2(stage2Width, stage2Height);
            }
        }

        // 计算index对应的列表项的位置
        protected virtual Vector2 CalculateItemPosition(int index, RectTransform itemRect)
        {
            Vector2 pos = Vector2.zero;
            // Slots step by the template size, not each item's own rect. With the initial
            // TopToDown direction, one item per column and int.MaxValue per row, index n lands in
            // column n of row 0, so items run in a single horizontal row.
            int itemCountOnePage = LeftToRightCount * TopToDownCount;

            if (_direction == KListDirection.LeftToRight)
            {
                // In LeftToRight with 2 per row and 2 rows, a page holds 4 and pages sit side by
                // side: index 5 goes to column 5/4*2 + 5%2 = 3 and row 5%4/2 = 0.
                pos.x = _padding.left + (index / itemCountOnePage * _leftToRightCount + index % _leftToRightCount) * (_itemSize.x + _leftToRightGap);

                pos.y = _padding.top + (index % itemCountOnePage / _leftToRightCount) * (_itemSize.y + _topToDownGap);
            }
            else
            {
                // TopToDown mirrors this: columns fill top to bottom, and pages stack downward.
                pos.x = _padding.left + (index % itemCountOnePage / _topToDownCount) * (_itemSize.x + _leftToRightGap);

                pos.y = _padding.top + (index / itemCountOnePage * _topToDownCount + index % _topToDownCount) * (_itemSize.y + _topToDownGap);
            }

            return pos;
        }

        public Vector2 GetItemPosition(int index)
        {
            // Looks up by Index rather than list position and returns the anchoredPosition, whose
            // y is zero or negative; an index that is not found also yields Vector2.zero.
            for (int i = 0; i < _itemList.Count; i++)
            {
                if (_itemList[i].Index == index)
                {
                    return _itemList[i].GetComponent<RectTransform>().anchoredPosition;
                }
            }
            return Vector2.zero;
        }

        /// <summary>
        /// A subclass returning n starts the first visible item in slot n, leaving n empty slots
        /// before it and giving that item Index n.
        /// </summary>
        public virtual int OffsetItemCount
        {
            get
            {
                return 0;
            }
        }

        private void AddItemEventListener(KListItemBase item)
        {
            item.onClick.AddListener(OnItemClicked);
        }

        private void RemoveItemEventListener(KListItemBase item)
        {
            // Clears every listener on the item's onClick, not only the list's handler.
            item.onClick.RemoveAllListeners();
        }

        protected virtual void OnItemClicked(KListItemBase item, int index)
        {
            // onItemClicked fires before any selection logic, so its listeners see the old
            // selection and may change it.
            int lastSelectedIndex = SelectedIndex;

            if (_onItemClicked != null)
            {
                _onItemClicked.Invoke(this, item);
            }

            // A repeated click on the current item in single-select mode stops here unless
            // canClickSameItem is set.
            if ((item == _selectedItem) && (_selectedItem != null) && (_selectedItem.Index == index) && !_enableMultiSelect && !canClickSameItem)
            {
                return;
            }

            // If an onItemClicked listener changed SelectedIndex, the list's own selection step is
            // skipped unless canClickSameItem is set.
            bool isNewState = !(SelectedIndex == lastSelectedIndex);
            if (isNewState && !canClickSameItem)
            {
                return;
            }

            if (_selectedItem != null && !_enableMultiSelect)
            {
                _selectedItem.IsSelected = false;
            }

            _selectedItem = item;
            // Multi-select toggles the clicked item; single-select has already cleared the
            // previous item and always selects the new one.
            _selectedItem.IsSelected = _enableMultiSelect ? !_selectedItem.IsSelected : true;

            if (_onSelectedIndexChanged != null)
            {
                // Reports the index passed by the item, which is its Index rather than its list
                // position.
                _onSelectedIndexChanged.Invoke(this, index);
            }
        }

        public int SelectedIndex
        {
            get
            {
                // Returns the Index of the last clicked or assigned item, or -1 when there is
                // none.
                if (_selectedItem == null)
                {
                    return -1;
                }

                return _selectedItem.Index;
            }
            set
            {
                // The setter selects by list position, not Index, raises no events, and leaves
                // nothing selected for any out-of-range value such as -1.
                if (_selectedItem != null)
                {
                    _selectedItem.IsSelected = false;
                    _selectedItem = null;
                }

                if (value >= 0 && value <= _itemList.Count - 1)
                {
                    _selectedItem = _itemList[value];
                    _selectedItem.IsSelected = true;
                }
            }
        }

        public KListItemBase this[int index]
        {
            get
            {
                return _itemList[index];
            }
        }

        public void RemoveItemAt(int index)
        {
            KListItemBase item = _itemList[index];

            RemoveItemEventListener(item);
            // Deactivating first runs the item's Hide through OnDisable.
            item.gameObject.SetActive(false);
            _itemList.RemoveAt(index);
            if (item == _selectedItem)
            {
                _selectedItem = null;
            }
            // Dispose runs here and again from OnDestroy when Destroy completes, so Dispose
            // implementations must tolerate a second call.
            item.Dispose();
            Destroy(item.gameObject);
            UpdateItemListLayout();
        }

        public void RemoveAll()
        {
            RemoveItemRange(0, _itemList.Count);
        }

        public void RemoveItemRange(int start, int count)
        {
            // Walks backwards so RemoveAt does not shift indices still to be visited: start 2 and
            // count 3 removes positions 4, 3 and 2, then lays out once. Unlike RemoveItemAt, items
            // are not deactivated first.
            for (int i = start + count - 1; i >= start; i--)
            {
                KListItemBase item = _itemList[i];

                RemoveItemEventListener(item);

                _itemList.RemoveAt(i);
                if (item == _selectedItem)
                {
                    _selectedItem = null;
                }
                item.Dispose();
                Destroy(item.gameObject);
            }

            UpdateItemListLayout();
        }

        /// <summary>
        /// Base for every list item script; the sealed lifecycle callbacks below forward to Show,
        /// Hide and Dispose, which subclasses override instead.
        /// </summary>
        [DisallowMultipleComponent]
        public abstract class KListItemBase : KContainer, IPointerClickHandler, IPointerDownHandler
        {
            protected KComponentEvent<KListItemBase, int> _onClick;

            public KComponentEvent<KListItemBase, int> onClick
            {
                get
                {
                    if (_onClick == null)
                    {
                        _onClick = new KComponentEvent<KListItemBase, int>();
                    }

                    return _onClick;
                }
            }

            public virtual bool IsSelected { get; set; }

            public virtual void OnPointerDown(PointerEventData eventData)
            {
                // Makes the item the EventSystem's selected object on press.
                EventSystem.current.SetSelectedGameObject(this.gameObject, eventData);
            }

            public override void OnPointerClick(PointerEventData evtData)
            {
                // A release that ends a drag, such as scrolling the list, does not count as a
                // click.
                if (evtData.dragging)
                    return;

                if (_onClick != null)
                {
                    _onClick.Invoke(this, Index);
                }
            }

            public virtual int Index { get; set; }

            public virtual object Data { get; set; }
            /// <summary>
            /// Set by SetDataDirty; nothing in this class clears it.
            /// </summary>
            internal bool IsDataDirty { get; set; }

            public virtual float Gap { get; set; }

            public virtual float OriginalContentPosX { get; set; }

            public virtual float OriginalBgPosX { get; set; }

            public virtual float OriginalDelBtnPosX { get; set; }

            /// <summary>
            /// 单条目中，删除按钮的Rect.
            /// </summary>
            public virtual RectTransform DeleteBtnRect { get; set; }

            /// <summary>
            /// 单条目中, 内容区域的Rect.
            /// </summary>
            public virtual RectTransform ContentRect { get; set; }

            /// <summary>
            /// 单条目中, 背景区域的Rect.
            /// </summary>
            public virtual RectTransform BgRect { get; set; }

            /// <summary>
            /// BtnMask是控制Item是否被选中的透明按钮.
            /// </summary>
            public virtual KButton BtnMask { get; set; }

            public virtual int ID { get; set; }

            // 设置原始数据无效.
            public void SetDataDirty()
            {
                IsDataDirty = true;
            }

            public virtual void DoRefreshData()
            {
            }

            protected abstract override void Awake();

            public virtual void Show()
            {
            }

            public virtual void Hide()
            {
            }

            public abstract void Dispose();

            protected sealed override void OnEnable()
            {
                Show();
            }

            protected sealed override void OnDisable()
            {
                Hide();
            }

            protected sealed override void OnDestroy()
            {
                Dispose();
            }
        }
        /// <summary>
        /// Per-aspect record stored by SetDirection and copied into the active fields by
        /// RefreshDirection.
        /// </summary>
        public struct KListLayout
        {
            public KListDirection direction;
            public int leftToRightCount;
            public int topToDownCount;
        }

        public struct KListGap
        {
            public int leftToRightGap;
            public int topToDownGap;
        }

        public struct KListPadding
        {
            public int top;
            public int right;
            public int bottom;
            public int left;
        }

        public enum KListDirection
        {
            TopToDown,
            LeftToRight,
        }

        /// <summary>
        /// Bit flags, so a single aspect argument can name one layout class or both.
        /// </summary>
        public enum KListAspect
        {
            LessOrEqual8To5         = 1 << 1, // <= 8:5, 包含 <= 16:9
            GreaterOrEqual8To5      = 1 << 0, // >= 8:5

            ApplyAll                = LessOrEqual8To5 | GreaterOrEqual8To5    //修改所有比例
        }
    }
}
