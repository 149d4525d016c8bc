/*
 * Tests the list widgets on UI hierarchies built in code. KList lays out items from a data list,
 * KPageableList keeps three pages of recycled items, KScrollPage pages its content by drags, and
 * KScrollRect passes drags on and slides an item's delete button open. Builders create the
 * RectTransform children each widget uses by name. The assertions read positions, sizes, events
 * and active states after frames run by EngineHost.
 */
using System;
using System.Collections.Generic;
using Game.UI.UIComponent;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Dir = Game.UI.UIComponent.KList.KListDirection;
using KListItemBase = Game.UI.UIComponent.KList.KListItemBase;

namespace Tests
{
    public class ListTests
    {
        /// <summary>
        /// An item with an empty Awake and Dispose, so the tests see only what the lists do with
        /// it.
        /// </summary>
        public class TestItem : KListItemBase
        {
            protected override void Awake() { }

            public override void Dispose() { }
        }

        public ListTests()
        {
            EngineHost.Reset();
            // The canvas starts at 720 by 1440, an aspect below 8:5, so the aspect-specific gap
            // set in the column test is not applied until AspectChange switches the aspect.
            KList.SetCanvas(720, 1440);
            // An EventSystem must exist so that EventSystem.current is set for the
            // PointerEventData the tests build.
            new GameObject("EventSystem", typeof(EventSystem));
        }

        static GameObject UI(string name, GameObject parent, float width, float height, Type component = null)
        {
            // Passing false to SetParent keeps the local layout instead of the world position.
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent != null ? parent.transform : null, false);
            RT(go).sizeDelta = new Vector2(width, height);
            if (component != null)
            {
                go.AddComponent(component);
            }
            return go;
        }

        static RectTransform RT(GameObject go)
        {
            return (RectTransform)go.transform;
        }

        // A list 400x300 with a 100x50 template "item" and a "content", in a 400x100 view
        // whose top left corner is the list's.
        static T MakeList<T>(GameObject parent = null) where T : KList
        {
            // The view is the list's parent. Once the list component is added, the list anchors
            // itself to the view's top left corner.
            GameObject go = UI("list", UI("view", parent, 400, 100), 400, 300);
            RT(go).anchoredPosition = new Vector2(0, -100);
            // These two children are still there after RemoveAll, which the removal test counts.
            UI("item", go, 100, 50, typeof(Image));
            UI("content", go, 400, 300);
            return go.AddComponent<T>();
        }

        static List<string> Data(int count)
        {
            List<string> data = new List<string>();
            for (int i = 0; i < count; i++)
            {
                data.Add("d" + i);
            }
            return data;
        }

        static PointerEventData Pointer(float x = 0, float dx = 0)
        {
            // dragging is set only when there is a delta, so a click at the end of a drag can be
            // told apart from a plain click.
            return new PointerEventData(EventSystem.current) { position = new Vector2(x, 0), delta = new Vector2(dx, 0), dragging = dx != 0 };
        }

        static Vector2 Pos(KList list, int index)
        {
            return RT(list[index].gameObject).anchoredPosition;
        }

        [Fact]
        public void KListLaysOutItemsFromItsData()
        {
            KList list = MakeList<KList>();
            RectTransform rt = RT(list.gameObject);
            Assert.Equal(new Vector2(0, 1), rt.pivot);
            Assert.Equal(new Vector2(0, 1), rt.anchorMin);
            // (-200, 50) is the top left corner of the 400 x 100 view, which is centred on its
            // pivot.
            Assert.Equal(new Vector3(-200, 50, 0), rt.localPosition);
            Assert.False(list.TemplateGo().activeSelf);

            // Rows of 3, filled left to right. The positions below show gaps of 10 between rows
            // and 20 between columns, and padding of 5 at the top and 8 at the left.
            list.SetDirection(Dir.LeftToRight, 3, 1000);
            list.SetGap(10, 20);
            list.SetPadding(5, 0, 0, 8);
            List<string> events = new List<string>();
            list.onCoroutineEnd.AddListener(() => events.Add("end" + list.ItemList.Count));
            list.onAllItemCreated.AddListener(() => events.Add("all" + list.ItemList.Count));
            // Creating 3 items a frame takes three frames for 7 items (3, 6, then 7). The end and
            // all-created events fire once each, in that order, after the last item.
            list.SetDataList<TestItem>(Data(7), 3);
            List<int> counts = new List<int> { list.ItemList.Count };
            for (int frame = 0; frame < 3; frame++)
            {
                EngineHost.Frame();
                counts.Add(list.ItemList.Count);
            }
            Assert.Equal(new[] { 3, 6, 7, 7 }, counts);
            Assert.Equal(new[] { "end7", "all7" }, events);
            for (int i = 0; i < 7; i++)
            {
                Assert.Equal("d" + i, list.transform.Find("item_" + i).GetComponent<TestItem>().Data);
                // Item 4 is in column 1, row 1: (8 + 120, -(5 + 60)) = (128, -65).
                Assert.Equal(new Vector2(8 + (i % 3) * 120, -(5 + (i / 3) * 60)), Pos(list, i));
            }
            // 348 wide (at least its own 400), 5 + 2 x 60 + 50 high.
            Assert.Equal(new Vector2(400, 175), rt.sizeDelta);
        }

        [Fact]
        public void KListLayoutFillsColumnsTopToDownAndFollowsTheCanvasAspect()
        {
            KList list = MakeList<KList>();
            // Columns of 3, filled top to bottom. The gap set for the 8:5 aspect is 0 and 0 and is
            // unused until the aspect changes.
            list.SetDirection(Dir.TopToDown, 3);
            list.SetGap(10, 20);
            list.SetGap(0, 0, KList.KListAspect.GreaterOrEqual8To5);
            list.SetPadding(5, 0, 0, 8);
            List<int> created = new List<int>();
            list.onAllItemCreated.AddListener(() => created.Add(list.ItemList.Count));
            // Without a per-frame count, all 7 items exist by the time SetDataList returns.
            list.SetDataList<TestItem>(Data(7));
            Assert.Equal(new[] { 7 }, created);
            for (int i = 0; i < 7; i++)
            {
                Assert.Equal(new Vector2(8 + (i / 3) * 120, -(5 + (i % 3) * 60)), Pos(list, i));
            }
            // Three columns make 8 + 2 x 120 + 100 = 348 wide, and the height stays at the list's
            // 300.
            Assert.Equal(new Vector2(348, 300), RT(list.gameObject).sizeDelta);

            // At 1440 x 720, an aspect of 2, the 8:5 gaps of 0 apply: item 5, in column 1 and row
            // 2, moves to (8 + 100, -(5 + 100)). Back at 720 x 1440 it returns to (8 + 120, -(5 +
            // 120)).
            list.AspectChange(1440, 720);
            Assert.Equal(new Vector2(108, -105), Pos(list, 5));
            list.AspectChange(720, 1440);
            Assert.Equal(new Vector2(128, -125), Pos(list, 5));
        }

        [Fact]
        public void KListSelectionFollowsSingleMultiAndSameItemRules()
        {
            KList list = MakeList<KList>();
            list.SetDataList<TestItem>(Data(5));
            List<int> clicked = new List<int>();
            List<int> changed = new List<int>();
            list.onItemClicked.AddListener((l, item) => clicked.Add(item.Index));
            list.onSelectedIndexChanged.AddListener((l, index) => changed.Add(index));
            Action<int> click = i => list[i].OnPointerClick(Pointer());

            // The second click on the already selected item 2 is reported as a click but changes
            // nothing. The click on 3 carries a drag delta and is not taken as a click at all.
            // Item 4 then replaces 2 as the single selection.
            click(2);
            click(2);
            list[3].OnPointerClick(Pointer(0, -5));
            click(4);
            Assert.Equal(new[] { 2, 2, 4 }, clicked);
            Assert.Equal(new[] { 2, 4 }, changed);
            Assert.False(list[2].IsSelected);
            // canClickSameItem lets a click on the selected item 4 raise a change again.
            list.canClickSameItem = true;
            click(4);
            list.canClickSameItem = false;
            // Multi-select toggles and keeps the others.
            list.EnableMultiSelect = true;
            // In multi-select, clicking 1 selects it and clicking it again deselects it, each
            // raising a change, while 4 stays selected.
            click(1);
            click(1);
            click(0);
            Assert.Equal(new[] { 2, 4, 4, 1, 1, 0 }, changed);
            Assert.Equal(new[] { true, false, true }, new[] { list[0].IsSelected, list[1].IsSelected, list[4].IsSelected });
            list.EnableMultiSelect = false;
            // A click whose handler changes the selection raises no change of its own.
            list.onItemClicked.AddListener((l, item) => l.SelectedIndex = 3);
            click(1);
            Assert.Equal(3, list.SelectedIndex);
            Assert.Equal(6, changed.Count);
            // An index past the five items clears the selection to -1.
            list.SelectedIndex = 9;
            Assert.Equal(-1, list.SelectedIndex);
            // Removing the selected item drops the selection.
            list.SelectedIndex = 2;
            list.RemoveItemAt(2);
            Assert.Equal(-1, list.SelectedIndex);
            list.SelectedIndex = 1;
            list.RemoveAll();
            Assert.Equal(-1, list.SelectedIndex);
        }

        [Fact]
        public void KListRemovesItemsAndHidesItemsOutsideItsParent()
        {
            KList list = MakeList<KList>();
            // With isItemAddRenderingAgent set, the list turns off an item's Image while the item
            // lies outside its parent, the 100 high view.
            list.isItemAddRenderingAgent = true;
            list.SetDirection(Dir.LeftToRight, 3, 1000);
            // Padding is 10 at the top, so rows start at y -10, -70 and -130, and columns start
            // every 100.
            list.SetPadding(10, 0, 0, 0);
            list.SetDataList<TestItem>(Data(7));
            Func<int, bool> shown = i => list[i].GetComponent<Image>().enabled;
            // The 100 high view shows rows 0 and 1 (y -10..-120), not row 2 (y -130..-180).
            EngineHost.Frame();
            Assert.Equal(new[] { true, true, false }, new[] { shown(1), shown(3), shown(6) });
            // Moving the list up 150 puts rows 0 and 1 above the view (their bottoms at 90 and
            // 30). Row 2 then spans 20 to -30, crossing the view's top edge, so only row 2 shows.
            RT(list.gameObject).anchoredPosition += new Vector2(0, 150);
            EngineHost.Frame();
            Assert.Equal(new[] { false, false, true }, new[] { shown(1), shown(3), shown(6) });

            KListItemBase third = list[2];
            // Removing item 1 moves each later item down one index and renames it. The former
            // item_2 becomes item_1 in slot 1 at (100, -10) and keeps its data d2, and no item_6
            // remains.
            list.RemoveItemAt(1);
            EngineHost.Frame();
            Assert.Equal(6, list.ItemList.Count);
            Assert.Equal(new object[] { "item_1", 1, "d2" }, new object[] { third.name, third.Index, third.Data });
            Assert.Equal(new Vector2(100, -10), Pos(list, 1));
            Assert.Null(list.transform.Find("item_6"));
            // RemoveAll leaves only the template and content children.
            list.RemoveAll();
            EngineHost.Frame();
            Assert.Empty(list.ItemList);
            Assert.Equal(2, list.transform.childCount);
        }

        [Fact]
        public void KPageableListKeepsThreePagesOfRecycledItems()
        {
            KPageableList list = MakeList<KPageableList>();
            // 3 columns and 2 rows make 6 items a page. With three pages kept, 18 of the 20 data
            // items get an item.
            list.SetDirection(Dir.LeftToRight, 3, 2);
            list.SetDataList(0, typeof(TestItem), Data(20));
            Assert.Equal(18, list.ItemList.Count);
            // Page 1 sits right of page 0: its fifth item in column 3 + 1, row 1.
            Assert.Equal(new Vector2(400, -50), Pos(list, 10));
            // Page 1 still falls within the kept pages 0 to 2, so no item is recycled.
            list.CurrentPage = 1;
            Assert.Equal("d0", list[0].Data);

            KListItemBase first = list[0];
            // Moving to page 2 shifts the kept pages to 1 to 3, an offset of 6. The old first item
            // is reused at index 12 for d18, index 13 holds d19, and indexes 14 to 17 have no data
            // and are hidden.
            list.CurrentPage = 2;
            Assert.Equal(6, list.OffsetItemCount);
            Assert.Same(first, list[12]);
            Assert.Equal(new[] { "d6", "d18", "d19" }, new[] { list[0].Data, list[12].Data, list[13].Data });
            Assert.DoesNotContain(list.ItemList.GetRange(14, 4), item => item.Visible);
            // Pages are 3 columns of 100 placed side by side, so page 1's first column is at x 300
            // and page 3's second column is at (9 + 1) x 100 = 1000.
            Assert.Equal(new Vector2(300, 0), Pos(list, 0));
            Assert.Equal(new Vector2(1000, 0), Pos(list, 13));

            // Back on page 0, the kept pages return to 0 to 2 and every item is visible again.
            list.CurrentPage = 0;
            Assert.Equal(0, list.OffsetItemCount);
            for (int i = 0; i < 18; i++)
            {
                Assert.Equal("d" + i, list[i].Data);
                Assert.True(list[i].Visible);
            }
            Assert.Equal(new Vector2(100, -50), Pos(list, 4));

            // A page change while the items are created a few a frame creates the rest at once.
            list = MakeList<KPageableList>();
            list.SetDirection(Dir.LeftToRight, 3, 2);
            int created = 0;
            list.onAllItemCreated.AddListener(() => created++);
            // Creating 4 items a frame would take several frames. After the page change and a
            // single frame, all 18 items exist, the all-created event has fired once, and the kept
            // pages are 1 to 3.
            list.SetDataList(0, typeof(TestItem), Data(20), 4);
            list.CurrentPage = 2;
            EngineHost.Frame();
            Assert.Equal(new object[] { 18, 1, false, "d6", "d19" }, new object[] { list.ItemList.Count, created, list.IsExecutingCoroutine, list[0].Data, list[13].Data });
        }

        // "mask" 300 wide with "mask/content", arrows, and a pager 80 below whose marker template has a
        // child "current".
        static KScrollPage MakeScrollPage()
        {
            GameObject go = UI("scrollpage", null, 300, 200);
            UI("content", UI("mask", go, 300, 200), 300, 200);
            GameObject arrow = UI("arrow", go, 300, 20);
            UI("left", arrow, 10, 10);
            UI("right", arrow, 10, 10);
            arrow.AddComponent<ScrollPageArrow>();
            GameObject pager = UI("pager", go, 300, 20);
            RT(pager).anchoredPosition = new Vector2(0, -80);
            // The pager's first child is this marker template, which State skips.
            UI("current", UI("marker", pager, 10, 10), 10, 10);
            pager.AddComponent<ScrollPageDisplay>();
            return go.AddComponent<KScrollPage>();
        }

        static void Drag(KScrollPage page, float from, float to, bool end = true, int button = 0)
        {
            // Button 0 is the left button; the other test passes 1 to check that other buttons are
            // ignored.
            PointerEventData.InputButton b = (PointerEventData.InputButton)button;
            page.OnBeginDrag(new PointerEventData(EventSystem.current) { position = new Vector2(from, 0), button = b });
            page.OnDrag(new PointerEventData(EventSystem.current) { position = new Vector2(to, 0), button = b });
            // With end false the drag stays open, so a later OnDrag continues from this begin
            // position.
            if (end)
            {
                page.OnEndDrag(new PointerEventData(EventSystem.current) { position = new Vector2(to, 0), button = b });
            }
        }

        static float ContentX(KScrollPage page)
        {
            return RT(page.GetChild("mask/content")).anchoredPosition.x;
        }

        static string State(KScrollPage page)
        {
            // Writes the widget out as text: "<" for a visible left arrow, then "*" or "-" for
            // each page marker depending on whether it is current, then ">" for a visible right
            // arrow. Pager child 0 is the marker template, so the markers start at 1.
            string shown = page.GetChild("arrow/left").activeSelf ? "<" : " ";
            Transform pager = page.GetChild("pager").transform;
            for (int i = 1; i < pager.childCount; i++)
            {
                shown += pager.GetChild(i).Find("current").gameObject.activeSelf ? "*" : "-";
            }
            return shown + (page.GetChild("arrow/right").activeSelf ? ">" : " ");
        }

        [Fact]
        public void KScrollPageDragsToTheNextPage()
        {
            KScrollPage page = MakeScrollPage();
            GameObject content = page.GetChild("mask/content");
            UI("item", content, 100, 50, typeof(Image));
            UI("content", content, 300, 200);
            // The list lives in the content with 3 items a row and one row a page, so 12 items
            // fill 4 pages of 300.
            KPageableList list = content.AddComponent<KPageableList>();
            list.SetDirection(Dir.LeftToRight, 3, 1);
            list.SetDataList(0, typeof(TestItem), Data(12));
            List<int> changes = new List<int>();
            page.onCurrentPageChanged.AddListener((p, i) => changes.Add(i));

            // Setting TotalPage creates four markers and shows page 0, with no left arrow and the
            // first marker current.
            page.TotalPage = 4;
            Assert.Equal(" *--->", State(page));
            // Four 10 wide markers 20 apart, centred on the view, on the template's row.
            Assert.Equal(new Vector3(-30f, -80f, 0f), page.GetChild("pager").transform.GetChild(1).position);
            Assert.Equal(30f, page.GetChild("pager").transform.GetChild(4).position.x);

            // A 100 drag to the left moves the content by 100 at once. After release, the content
            // closes half the remaining gap to -300 each frame: -200, -250, -275 and so on.
            Drag(page, 200, 100);
            List<float> steps = new List<float> { ContentX(page) };
            for (int frame = 0; frame < 10 && page.IsMoving; frame++)
            {
                EngineHost.Frame();
                steps.Add(ContentX(page));
            }
            Assert.Equal(new[] { -100f, -200f, -250f, -275f }, steps.GetRange(0, 4));
            Assert.Equal(-300f, steps[steps.Count - 1]);
            // Only the page that is reached raises a change, and the pageable list follows it.
            Assert.Equal(new[] { 1 }, changes);
            Assert.Equal("<-*-->", State(page));
            Assert.Equal(1, list.CurrentPage);

            // Setting CurrentPage jumps at once to 3 x -300. The last page hides the right arrow,
            // and the list's kept pages move to 1 to 3, an offset of one page of 3 items.
            page.CurrentPage = 3;
            Assert.Equal(-900f, ContentX(page));
            Assert.Equal("<---* ", State(page));
            Assert.Equal(3, list.OffsetItemCount);

            // A swipe past the last page asks for the next, past the first for the previous, once each.
            List<string> requests = new List<string>();
            page.onRequestNextPage.AddListener(p => requests.Add("next" + p.CurrentPage));
            page.onRequestPrePage.AddListener(p => requests.Add("pre" + p.CurrentPage));
            Action<float> swipe = dx =>
            {
                Drag(page, 200, 200 + dx);
                for (int frame = 0; frame < 10 && page.IsMoving; frame++)
                {
                    EngineHost.Frame();
                }
            };
            swipe(-100);
            swipe(100);
            page.CurrentPage = 0;
            swipe(100);
            swipe(-100);
            swipe(-100);
            // Only the leftward swipe on the last page and the rightward swipe on the first raise
            // a request, and each request carries the page it came from.
            Assert.Equal(new[] { "next3", "pre0" }, requests);
        }

        [Fact]
        public void KScrollPageIgnoresOtherDragsAndClampsAtTheEnds()
        {
            KScrollPage page = MakeScrollPage();
            page.TotalPage = 3;
            // A right-button drag, and any drag while Dragable is false, leave the content and its
            // motion untouched.
            Drag(page, 200, 100, true, 1);
            page.Dragable = false;
            Drag(page, 200, 100);
            Assert.Equal(0f, ContentX(page));
            Assert.False(page.IsMoving);
            page.Dragable = true;
            // With Clamped movement, a rightward drag on page 0 cannot pass 0, and a leftward drag
            // on the last page, 2, stays at 2 x -300.
            page.MoveType = ScrollRect.MovementType.Clamped;
            Drag(page, 100, 150, false);
            Assert.Equal(0f, ContentX(page));
            page.CurrentPage = 2;
            Drag(page, 150, 100, false);
            Assert.Equal(-600f, ContentX(page));
            // This OnDrag continues the drag begun at 150, so it moves the content 200 - 150 = 50
            // to the right of -600.
            page.OnDrag(new PointerEventData(EventSystem.current) { position = new Vector2(200, 0) });
            Assert.Equal(-550f, ContentX(page));
        }

        [Fact]
        public void KScrollRectRaisesDragEventsAndSlidesOpenTheDeleteButton()
        {
            GameObject view = UI("scroll", null, 400, 300);
            KList list = MakeList<KList>(view);
            foreach (string part in new[] { "delete", "front", "bg" })
            {
                // At x 0 in the item (whose pivot is its top left corner).
                RT(UI(part, list.TemplateGo(), 100, 50, typeof(Image))).anchoredPosition = new Vector2(-50, 0);
            }
            // A KButton on a "mask" child gives the item a BtnMask, whose active state shows
            // whether the delete button is open.
            UI("mask", list.TemplateGo(), 100, 50, typeof(Image)).AddComponent<KButton>();
            list.SetDataList<TestItem>(Data(2));
            KListItemBase item = list[0];
            item.DeleteBtnRect = RT(item.GetChild("delete"));
            item.ContentRect = RT(item.GetChild("front"));
            item.BgRect = RT(item.GetChild("bg"));
            item.BtnMask = item.GetChildComponent<KButton>("mask");
            // Gap 60 is the open position the three parts settle at after a long enough swipe.
            item.Gap = 60;

            KScrollRect scroll = view.AddComponent<KScrollRect>();
            scroll.content = RT(list.gameObject);
            scroll.vertical = false;
            // Drags are horizontal only, with drag-to-delete on. The listeners record whether the
            // sender is this scroll rect and the x delta.
            scroll.hasDragDelete = true;
            List<string> events = new List<string>();
            scroll.onBeginDrag.AddListener((e, r) => events.Add("begin" + (r == scroll) + e.delta.x));
            scroll.onDrag.AddListener((e, r) => events.Add("drag" + (r == scroll) + e.delta.x));
            scroll.onEndDrag.AddListener((e, r) => events.Add("end" + (r == scroll)));
            EngineHost.Frame();

            // Delete button, content and background x after the drag, then once settled.
            Func<string> x = () => item.DeleteBtnRect.localPosition.x + " " + item.ContentRect.localPosition.x + " " + item.BgRect.localPosition.x;
            // Each swipe presses the item, drags by dx, records the positions mid-drag, releases
            // and then runs ten frames so the parts settle.
            Func<float, string> swipe = dx =>
            {
                item.OnPointerDown(Pointer());
                scroll.OnBeginDrag(Pointer(0, dx));
                scroll.OnDrag(Pointer(0, dx));
                string dragged = x();
                scroll.OnEndDrag(Pointer(0, dx));
                for (int frame = 0; frame < 10; frame++)
                {
                    EngineHost.Frame();
                }
                return dragged + ", " + x() + (item.BtnMask.gameObject.activeSelf ? " open" : " closed");
            };
            // A 20 drag moves all three parts by 20 and springs back closed. A 40 drag settles at
            // -60 with the mask shown, and a rightward 100 closes it again, clamped at 0.
            Assert.Equal("-20 -20 -20, 0 0 0 closed", swipe(-20));
            Assert.Equal(new[] { "beginTrue-20", "dragTrue-20", "endTrue" }, events);
            Assert.Equal("-40 -40 -40, -60 -60 -60 open", swipe(-40));
            Assert.Equal("0 0 0, 0 0 0 closed", swipe(100));
            // Up to the gap (content up to twice).
            Assert.Equal("-60 -120 -60, -60 -60 -60 open", swipe(-200));
            // A drag that starts on a button, not on an item, leaves vertical scrolling on.
            scroll.vertical = true;
            item.BtnMask.OnPointerDown(Pointer());
            scroll.OnBeginDrag(Pointer(0, -5));
            Assert.True(scroll.vertical);
        }
    }
}
