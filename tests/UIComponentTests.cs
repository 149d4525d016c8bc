/*
 * Exercises the game's UI components, built on Unity UI, by building small RectTransform
 * hierarchies with the UI helper and calling pointer handlers, setters and ContainerBuilder
 * directly, then checking raised events, graphics, sizes, generated meshes and logged errors. The
 * constructor resets EngineHost, clears the static click-audio and awake hooks that tests set, and
 * creates an EventSystem so that EventSystem.current exists for the PointerEventData that Pointer
 * builds. Some components are added to inactive objects so their fields are in place before Awake.
 * The last test follows a panel from a plain hierarchy through ContainerBuilder to a click.
 */
using System;
using System.Collections.Generic;
using Game.UI;
using Game.UI.Builder;
using Game.UI.UIComponent;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class UIComponentTests
    {
        public UIComponentTests()
        {
            EngineHost.Reset();
            KComponentAudioCollective.clickAudioFunc = null;
            KExtendComponentHelper.awakeFunc = null;
            new GameObject("EventSystem", typeof(EventSystem));
        }

        static GameObject UI(string name, GameObject parent, float width, float height, params Type[] components)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            if (parent != null)
            {
                // worldPositionStays false keeps the local layout values as set instead of
                // preserving the world position.
                go.transform.SetParent(parent.transform, false);
            }
            ((RectTransform)go.transform).sizeDelta = new Vector2(width, height);
            // Components are added in the order given, after the size is set.
            Array.ForEach(components, t => go.AddComponent(t));
            return go;
        }

        static PointerEventData Pointer()
        {
            return new PointerEventData(EventSystem.current);
        }

        static float Width(GameObject go)
        {
            return ((RectTransform)go.transform).rect.width;
        }

        [Fact]
        public void KButtonClicksPlaysAudioSwitchesDisabledStateAndShrinks()
        {
            List<GameObject> sounds = new List<GameObject>();
            // The click-audio hook receives the clicked button's GameObject.
            KComponentAudioCollective.clickAudioFunc = sounds.Add;
            // As in a prefab, the target graphic is set before Awake.
            GameObject go = UI("button_ok", null, 200, 80, typeof(Image));
            // The object stays inactive while the children and KButton are added, so Awake runs on
            // activation with targetGraphic set and the children in place.
            go.SetActive(false);
            Image disabled = UI("disabledstate", go, 0, 0, typeof(Image)).GetComponent<Image>();
            Text label = UI("label", go, 0, 0, typeof(Text)).GetComponent<Text>();
            UI("hint", go, 0, 0, typeof(Text));
            KButton button = go.AddComponent<KButton>();
            button.targetGraphic = go.GetComponent<Image>();
            go.SetActive(true);
            int clicks = 0;
            button.onClick.AddListener(() => clicks++);
            PointerEventData p = Pointer();
            List<int> seen = new List<int>();
            // Click is not among these four; it is counted through onClick.
            var events = new[] { button.onPointerEnter, button.onPointerDown, button.onPointerUp, button.onPointerExit };
            for (int i = 0; i < 4; i++)
            {
                int n = i;
                // Each listener checks that it gets this button and this event data, recording its
                // index or -1.
                events[i].AddListener((b, e) => seen.Add(b == button && e == p ? n : -1));
            }
            button.OnPointerEnter(p);
            button.OnPointerDown(p);
            button.OnPointerUp(p);
            button.OnPointerClick(p);
            button.OnPointerExit(p);
            Assert.Equal(new[] { 0, 1, 2, 3 }, seen);
            // The one click with audio enabled played one sound, for the button's own GameObject.
            Assert.Equal(new[] { go }, sounds);
            button.EnableAudio = false;
            button.OnPointerClick(Pointer());
            // With EnableAudio false the click still counts but plays no sound.
            Assert.Equal(2, clicks);
            Assert.Single(sounds);

            // Label is the child named label, not the other Text named hint.
            Assert.Same(label, button.Label);
            // Every Text under the button, hint included, is centred.
            Assert.All(go.GetComponentsInChildren<Text>(), t => Assert.Equal(TextAnchor.MiddleCenter, t.alignment));
            // The child named disabledstate starts fully transparent.
            Assert.Equal(0f, disabled.color.a);
            button.SetButtonDisable();
            // Disabling swaps which one shows: the target graphic goes to alpha 0 and
            // disabledstate to 1, and clicks are then ignored.
            Assert.Equal(new[] { 0f, 1f }, new[] { button.targetGraphic.color.a, disabled.color.a });
            button.OnPointerClick(Pointer());
            Assert.Equal(2, clicks);
            button.SetButtonActive();
            Assert.Equal(new[] { 1f, 0f }, new[] { button.targetGraphic.color.a, disabled.color.a });
            Assert.True(button.interactable);

            KShrinkableButton shrink = UI("button_big", null, 100, 40, typeof(Image)).AddComponent<KShrinkableButton>();
            // Pointer down shrinks the button below scale 1, and pointer up restores it exactly to
            // one.
            shrink.OnPointerDown(Pointer());
            Assert.True(shrink.transform.localScale.x < 1f);
            shrink.OnPointerUp(Pointer());
            Assert.Equal(Vector3.one, shrink.transform.localScale);
        }

        [Fact]
        public void KContainerFindsChildrenByPathAndFitsItsChildren()
        {
            // container_top starts at 50 by 50 under a larger panel; RecalculateSize below
            // replaces that size.
            GameObject panel = UI("container_top", UI("panel", null, 400, 300), 50, 50);
            KContainer container = panel.AddComponent<KContainer>();
            GameObject a = UI("a", panel, 100, 40);
            Text b = UI("b", a, 10, 10, typeof(Text)).GetComponent<Text>();
            // far is larger than the rest but inactive.
            GameObject far = UI("far", panel, 500, 500);
            far.SetActive(false);
            foreach (GameObject go in new[] { panel, a, far })
            {
                RectTransform rt = (RectTransform)go.transform;
                // A top-left anchor and pivot make each rect extend right and down from its
                // anchored position.
                rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0, 1);
                rt.anchoredPosition = go == panel ? Vector2.zero : new Vector2(30, -20);
            }

            Assert.Same(b, container.GetChildComponent<Text>("a/b"));
            // A missing path gives null from GetChild, and AddChildComponent adds nothing when the
            // child does not exist.
            Assert.Null(container.GetChild("a/c"));
            Assert.Null(container.AddChildComponent<Image>("c"));

            // Fits the active child: 30 + 100 wide and 20 + 40 high, from its top left corner.
            container.RecalculateSize();
            // far, being inactive, is left out; with the pivot at the top left, the rect runs from
            // y -60 up to 0.
            Assert.Equal(new Rect(0, -60, 130, 60), ((RectTransform)panel.transform).rect);
            Assert.Equal(Vector2.zero, ((RectTransform)panel.transform).anchoredPosition);
        }

        [Fact]
        public void KProgressBarClampsAndRejectsNaN()
        {
            GameObject go = UI("progress", null, 300, 20);
            // The child named bar, 200 wide, is the fill whose width follows the value.
            GameObject bar = UI("bar", go, 200, 20, typeof(Image));
            KProgressBar progress = go.AddComponent<KProgressBar>();
            // 2 is clamped to 1, and the bar keeps its full 200.
            progress.Value = 2f;
            Assert.Equal(1f, progress.Value);
            Assert.Equal(200f, Width(bar));
            // Percent 60 sets the value to 0.6 and the bar to 0.6 × 200 = 120 wide.
            progress.Percent = 60;
            Assert.Equal(0.6f, progress.Value);
            Assert.Equal(60, progress.Percent);
            Assert.Equal(120f, Width(bar), 3);
            // NaN becomes 0, the bar width 0, and an error mentioning NaN is logged.
            progress.Value = float.NaN;
            Assert.Equal(0f, progress.Value);
            Assert.Equal(0f, Width(bar), 3);
            Assert.Contains(EngineHost.Logs, l => l.StartsWith("[Error]") && l.Contains("NaN"));
        }

        [Fact]
        public void KInputFieldRaisesItsEventsAndOpensTheHalfScreenEditBoxOnAndroid()
        {
            EngineHost.ScreenWidth = 720;
            EngineHost.ScreenHeight = 1440;
            // The current activity object is the receiver of the Java call on Android.
            EngineHost.JavaStatics["com.unity3d.player.UnityPlayer.currentActivity"] = new AndroidJavaObject("activity");
            // At 300 by 60 and placed at (400, 700), the bottom-left corner is (400 - 150, 700 -
            // 30).
            GameObject go = UI("input_name", null, 300, 60);
            ((RectTransform)go.transform).anchoredPosition = new Vector2(400, 700);
            KInputField field = go.AddComponent<KInputField>();
            field.textComponent = UI("label", go, 300, 60, typeof(Text)).GetComponent<Text>();
            field.characterLimit = 12;
            // The text hello and the limit 12 become the first two arguments of the Java call.
            field.text = "hello";
            field.isEnableHalfScreenInput = true;
            List<string> events = new List<string>();
            field.onPointerDown.AddListener((f, e) => events.Add("down" + (f == field)));
            field.onSelect.AddListener(f => events.Add("select" + (f == field)));
            field.onDeSelect.AddListener(f => events.Add("deselect" + (f == field)));
            field.onSubmit.AddListener(f => events.Add("submit" + (f == field)));

            // Not Android: the base keyboard, no Java call.
            field.OnPointerDown(Pointer());
            Assert.True(field.isFocused);
            field.OnSubmit(Pointer());
            EventSystem.current.SetSelectedGameObject(null, Pointer());
            Assert.False(field.isFocused);
            // Select is raised before pointer down, then submit, and deselect when the selection
            // is cleared.
            Assert.Equal(new[] { "selectTrue", "downTrue", "submitTrue", "deselectTrue" }, events);
            Assert.Empty(EngineHost.JavaCalls);

            // Android, half-screen: the text's bottom left (250, 670), y flipped to 1440 - 670;
            // font 14: a line 14 high, "hello" 5 x 7 wide, at least 5 lines high.
            EngineHost.Platform = RuntimePlatform.Android;
            EventSystem.current.SetSelectedGameObject(go, Pointer());
            // Selecting through the EventSystem, with no pointer down, is enough to open the edit
            // box here.
            Assert.Equal(new[] { "activity.showEditBox(hello, 12, 250, 770, 14, 35, 70)" }, EngineHost.JavaCalls);
            EventSystem.current.SetSelectedGameObject(null, Pointer());
            field.isEnableHalfScreenInput = false;
            // With half-screen input off, a pointer down focuses the field as usual and no second
            // Java call is made.
            field.OnPointerDown(Pointer());
            Assert.True(field.isFocused);
            Assert.Single(EngineHost.JavaCalls);
        }

        [Fact]
        public void ImageMeshesFollowTheirSettings()
        {
            Sprite sprite = Sprite.Create(new Texture2D(64, 64), new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f));
            UVScaleImage scaled = UI("scaleimage_hp", null, 100, 40, typeof(UVScaleImage)).GetComponent<UVScaleImage>();
            scaled.sprite = sprite;
            scaled.rectTransform.sizeDelta = new Vector2(50, 40);
            // At 50 wide the default direction samples u from 0.5 to 1 over the four vertices;
            // Forward samples 0 to 0.5.
            Assert.Equal(new[] { 0.5f, 0.5f, 1f, 1f }, EngineHost.Vertices(scaled).ConvertAll(x => x.uv0.x));
            scaled.Direction = UVScaleImage.UVScaleDirection.Forward;
            Assert.Equal(new[] { 0f, 0f, 0.5f, 0.5f }, EngineHost.Vertices(scaled).ConvertAll(x => x.uv0.x));

            UVImage image = UI("image_bg", null, 100, 40, typeof(UVImage)).GetComponent<UVImage>();
            image.sprite = sprite;
            // The quad is offset and scaled: width 100 × 2 = 200 around x 10 gives -90 to 110, and
            // height 40 × 1 around y 5 gives -15 to 25.
            image.position = new Vector2(10, 5);
            image.scale = new Vector2(2, 1);
            image.alphaUV = 0.5f;
            image.UpdateImage();
            List<UIVertex> v = EngineHost.Vertices(image);
            Assert.Equal(new[] { -90f, -90f, 110f, 110f }, v.ConvertAll(x => x.position.x));
            Assert.Equal(new[] { -15f, 25f, 25f, -15f }, v.ConvertAll(x => x.position.y));
            // alphaUV 0.5 shows as 128 in the byte alpha of every vertex colour.
            Assert.All(v, x => Assert.Equal(128, x.color.a));
            // Vertices run bottom-left, top-left, top-right, bottom-right, and the two triangles
            // share the diagonal from 0 to 2.
            Assert.Equal(new[] { 0, 1, 2, 2, 3, 0 }, EngineHost.Triangles(image));

            // The half sizes of 200 by 100, that is 100 and 50, are the radii on x and y.
            PentagonImage pentagon = UI("image_stats", null, 200, 100, typeof(PentagonImage)).GetComponent<PentagonImage>();
            float[] values = { 1f, 0.5f, 1f, 1f, 0.2f };
            pentagon.SetValues(values);
            v = EngineHost.Vertices(pentagon);
            // Each of the five values gives a sector of 4 vertices and 6 indices: 20 vertices and
            // 30 indices.
            Assert.Equal(new[] { 20, 30 }, new[] { v.Count, EngineHost.Triangles(pentagon).Count });
            for (int i = 0; i < 5; i++)
            {
                // Sector i starts at the centre, reaches value i at 72i degrees clockwise from
                // straight up, then the next sector's point, the fifth closing back to the first.
                float angle = 72 * i * Mathf.Deg2Rad;
                Assert.Equal(Vector3.zero, v[4 * i].position);
                Assert.Equal(100 * values[i] * Mathf.Sin(angle), v[4 * i + 1].position.x, 3);
                Assert.Equal(50 * values[i] * Mathf.Cos(angle), v[4 * i + 1].position.y, 3);
                Assert.Equal(v[4 * ((i + 1) % 5) + 1].position, v[4 * i + 2].position);
            }
            // A resize alone rebuilds the pentagon at the new size.
            pentagon.rectTransform.sizeDelta = new Vector2(200, 60);
            // Height 60 halves to 30, times values[0] = 1 at angle 0.
            Assert.Equal(30f, EngineHost.Vertices(pentagon)[1].position.y, 3);
            // SetValues takes exactly five values; four throw.
            Assert.Throws<Exception>(() => pentagon.SetValues(new[] { 1f, 1f, 1f, 1f }));
        }

        [Fact]
        public void ContainerBuilderGivesEachChildItsComponent()
        {
            GameObject root = UI("container_root", null, 400, 400);
            // Named button_ok, with a Text child named label, it is built as a KButton.
            GameObject ok = UI("button_ok", root, 100, 40, typeof(Image));
            UI("label", ok, 100, 40, typeof(Text));
            GameObject faded = UI("confirm", root, 100, 40, typeof(Image));
            faded.GetComponent<Image>().color = new Color(0.2f, 0.4f, 0.6f, 0.5f);
            // BuildHelper gives the type and param by hand for an object whose name does not.
            BuildHelper helper = faded.AddComponent<BuildHelper>();
            helper.type = "button";
            helper.param = "shrink";
            GameObject input = UI("input_name", root, 200, 40);
            Text text = UI("text", input, 200, 40, typeof(Text)).GetComponent<Text>();
            // The input's text carries rich-text tags.
            text.text = "<b>Name</b>";
            GameObject box = UI("box", root, 100, 100);
            box.AddComponent<BuildHelper>().type = "container";
            GameObject later = UI("later", root, 100, 100);
            helper = later.AddComponent<BuildHelper>();
            helper.type = "container";
            helper.param = "deferred";

            new ContainerBuilder().Build(root, true);

            Assert.NotNull(root.GetComponent<KContainer>());
            KButton button = ok.GetComponent<KButton>();
            Assert.IsType<KButton>(button);
            // The button's own Image becomes its target graphic, and its colours start from
            // ButtonBuilder.defaultColorBlock.
            Assert.Same(ok.GetComponent<Image>(), button.targetGraphic);
            Assert.Equal(ButtonBuilder.defaultColorBlock.highlightedColor, button.colors.highlightedColor);
            KButton shrink = faded.GetComponent<KButton>();
            Assert.IsType<KShrinkableButton>(shrink);
            // The shrink button's image turns white but keeps its alpha of 0.5, and that alpha is
            // carried into the highlighted colour, 127 as a byte.
            Assert.Equal(new Color(1, 1, 1, 0.5f), faded.GetComponent<Image>().color);
            Assert.Equal(127, ((Color32)shrink.colors.highlightedColor).a);

            KInputField field = input.GetComponent<KInputField>();
            Assert.Same(text, field.textComponent);
            // The tags are stripped from both the field's text and the Text component.
            Assert.Equal(new[] { "Name", "Name" }, new[] { field.text, text.text });
            Assert.NotNull(box.GetComponent<KContainer>());
            // A container BuildHelper without a param gives a plain KContainer; param deferred
            // gives a KDeferredContainer with interactable children.
            Assert.Null(box.GetComponent<KDeferredContainer>());
            Assert.True(later.GetComponent<KDeferredContainer>().childInteractable);
            // Build removes every BuildHelper, inactive ones included.
            Assert.Empty(root.GetComponentsInChildren<BuildHelper>(true));

            string awakened = null;
            KExtendComponentHelper.awakeFunc = (type, param, go) => awakened = type + " " + param + " " + go.name;
            // Added to an inactive box, type and param are set before Awake, and activation hands
            // them and the GameObject to awakeFunc.
            box.SetActive(false);
            KExtendComponentHelper extend = box.AddComponent<KExtendComponentHelper>();
            extend.type = "list";
            extend.param = "deferred";
            box.SetActive(true);
            Assert.Equal("list deferred box", awakened);
        }

        [Fact]
        public void ReadmeExample()
        {
            // A panel with a progress bar and an OK button, from a plain hierarchy.
            GameObject panel = new GameObject("panel", typeof(RectTransform));
            GameObject progressGo = new GameObject("progress", typeof(RectTransform));
            // SetParent with false keeps each child's local values.
            progressGo.transform.SetParent(panel.transform, false);
            GameObject fill = new GameObject("bar", typeof(Image));
            fill.transform.SetParent(progressGo.transform, false);
            ((RectTransform)fill.transform).sizeDelta = new Vector2(200, 20);
            GameObject ok = new GameObject("button_ok", typeof(Image));
            ok.transform.SetParent(panel.transform, false);
            new GameObject("label", typeof(Text)).transform.SetParent(ok.transform, false);

            new ContainerBuilder().Build(panel, true);      // panel: KContainer, button_ok: KButton
            KContainer container = panel.GetComponent<KContainer>();
            // AddChildComponent adds the KProgressBar to the existing child named progress and
            // returns it; the 200-wide child named bar is its fill.
            KProgressBar progress = container.AddChildComponent<KProgressBar>("progress");
            KButton button = container.GetChildComponent<KButton>("button_ok");
            // Label is the Text child named label.
            button.Label.text = "OK";
            progress.Value = 0f;
            // Each click adds 0.25, so one click makes the bar 0.25 × 200 = 50 wide.
            button.onClick.AddListener(() => progress.Value += 0.25f);

            // A tap on the button (the EventSystem calls the handler):
            button.OnPointerClick(new PointerEventData(EventSystem.current));
            // progress.Value is now 0.25 and the bar 50 wide
            container.Visible = false;

            // Visible false has deactivated the panel's GameObject, checked last.
            Assert.Equal(0.25f, progress.Value);
            Assert.Equal(50f, Width(fill));
            Assert.False(panel.activeSelf);
        }
    }
}
