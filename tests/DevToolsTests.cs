/*
 * Drives the developer tools through EngineHost: each click or key tap is followed by one frame.
 * Assertions read EngineHost.Gui, the recorded GUI controls as "Kind: text" strings. State that
 * must outlive a run lives in PlayerPrefs: whether the tool bar button shows, and each GM item's
 * last input. Tests therefore call EngineHost.Reset partway through and recreate DevTools to see
 * it kept. StartDevTools builds a camera and an EventSystem first, because opening the tool bar or
 * GM panel disables that EventSystem and closing them enables it again.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests
{
    // Issue 12: the tool bar, the GM panel and the performance graph, driven as `Player devtools` does.
    public class DevToolsTests
    {
        public DevToolsTests()
        {
            // Reset clears the host's objects and recorded GUI. The restart checks below show that
            // it keeps PlayerPrefs.
            EngineHost.Reset();
        }

        // One frame after each click, as the Player runs one after each command.
        static void Click(params string[] texts)
        {
            foreach (string text in texts)
            {
                EngineHost.Click(text);
                EngineHost.Frame();
            }
        }

        static void Key(KeyCode key)
        {
            // The frame after the tap lets the tools react; Insert, Home, PageUp and Delete each
            // toggle something.
            EngineHost.TapKey(key);
            EngineHost.Frame();
        }

        // The GM panel's result line without its "[time] " stamp.
        static string Result()
        {
            // The first Label line carries the GM panel's latest result.
            string line = EngineHost.Gui.First(l => l.StartsWith("Label: "));
            int stamp = line.IndexOf("] ");
            // A stamped line is cut after the first "] ", an unstamped one after the 7 characters
            // of "Label: ". For example, "Label: [10:00] ok" gives "ok".
            return line.StartsWith("Label: [") ? line.Substring(stamp + 2) : line.Substring(7);
        }

        // The start scene of `Player devtools`: a main camera and an event system, then DevTools.
        static EventSystem StartDevTools(bool shown)
        {
            // With 0 the tool bar starts hidden and no GUI is drawn until Insert is pressed.
            PlayerPrefs.SetInt("DevTools", shown ? 1 : 0);
            GameObject camera = new GameObject("Main Camera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            EventSystem eventSystem = new GameObject("EventSystem").AddComponent<EventSystem>();
            // The frame after Create records its first GUI.
            DevTools.DevTools.Create();
            EngineHost.Frame();
            return eventSystem;
        }

        static void OpenGMPanel()
        {
            StartDevTools(false);
            // PageUp opens the GM panel directly, without the tool bar.
            Key(KeyCode.PageUp);
        }

        [Fact]
        public void ToolBarShowsItsPanelsAndKeepsItsStateInPlayerPrefs()
        {
            EventSystem eventSystem = StartDevTools(false);
            Assert.Empty(EngineHost.Gui);

            Key(KeyCode.Insert);
            Assert.Equal(new[] { "Button: DevTools" }, EngineHost.Gui);
            // Insert shows the button and stores 1, which the restart at the end of this test
            // relies on.
            Assert.Equal(1, PlayerPrefs.GetInt("DevTools", 0));

            Click("DevTools");
            Assert.Equal(new[] { "Button: DevTools", "Button: GM 面板", "Button: 性能视图" }, EngineHost.Gui);
            // While the tool bar is open the EventSystem stays disabled. A second click closes the
            // tool bar and enables it again.
            Assert.False(eventSystem.enabled);
            Click("DevTools");
            Assert.True(eventSystem.enabled);

            // Home, PageUp and Delete each open one window. A second press of each closes it,
            // leaving just the button.
            Key(KeyCode.Home);
            Assert.Contains("Window: 消息流", EngineHost.Gui);
            Key(KeyCode.PageUp);
            Assert.Contains("Window: GM 面板", EngineHost.Gui);
            Key(KeyCode.Delete);
            Assert.Contains("Window: 性能视图", EngineHost.Gui);
            Key(KeyCode.Home);
            Key(KeyCode.PageUp);
            Key(KeyCode.Delete);
            Assert.Equal(new[] { "Button: DevTools" }, EngineHost.Gui);

            // The next run starts with the button shown.
            EngineHost.Reset();
            // StartDevTools is not called, so the stored 1 from Insert stands and the button
            // appears at once.
            DevTools.DevTools.Create();
            EngineHost.Frame();
            Assert.Equal(new[] { "Button: DevTools" }, EngineHost.Gui);
        }

        [Fact]
        public void GMPanelRunsAnItemFromItsMenuAndRemembersItsInput()
        {
            // The stored input is keyed by "GMItem_" plus the item's menu path. The panel should
            // show it when that item is chosen.
            PlayerPrefs.SetString("GMItem_其它/帧率/设置帧率", "SetTargetFrameRate 30");
            OpenGMPanel();
            // Menu buttons end in "/..."; these are the five top-level menus in order.
            Assert.Equal(new[] { "Button: 性能/...", "Button: 统计/...", "Button: 销毁/...", "Button: 图形/...", "Button: 其它/..." },
                EngineHost.Gui.Where(l => l.EndsWith("/...")));

            Click("统计/...", "组件统计/...", "基础组件/...", "GameObject", "执行");
            // The expected count comes from a live FindObjectsOfType, so the panel must count the
            // scene as it is now.
            Assert.Equal("GameObject 个数：" + Object.FindObjectsOfType<GameObject>().Length, Result());
            // Results carry a bracketed time stamp, which Result strips.
            Assert.Matches(@"^Label: \[.+\] ", EngineHost.Gui.First(l => l.StartsWith("Label: ")));

            // Three presses of the back button climb from the item's menu to the top level.
            Click("返回", "返回", "返回");
            Assert.Contains("Button: 统计/...", EngineHost.Gui);
            Click("其它/...", "帧率/...", "设置帧率");
            Assert.Contains("TextArea: SetTargetFrameRate 30", EngineHost.Gui);
            // EnterText with index 0 replaces the content of the first text area.
            EngineHost.EnterText(0, "SetTargetFrameRate 45");
            Click("执行");
            Assert.Equal(45, Application.targetFrameRate);
            Assert.Equal("设置成功，当前帧率：45", Result());

            // After a restart the item shows the last executed text, 45, instead of the stored
            // preset 30.
            EngineHost.Reset();
            OpenGMPanel();
            Click("其它/...", "帧率/...", "设置帧率");
            Assert.Contains("TextArea: SetTargetFrameRate 45", EngineHost.Gui);
        }

        [Fact]
        public void GMPanelChecksItsArguments()
        {
            OpenGMPanel();
            // Empty input gives one message. Text with no item chosen gives another and goes to
            // SendNetMsg.
            Click("执行");
            Assert.Equal("请输入 GM 指令", Result());
            EngineHost.EnterText(0, "anything");
            Click("执行");
            Assert.Equal("未实现网络消息发送命令，详见 GMPanel.SendNetMsg", Result());

            Click("其它/...", "帧率/...", "设置帧率");
            // The frame-rate command without its number fails the argument check.
            EngineHost.EnterText(0, "SetTargetFrameRate");
            Click("执行");
            Assert.Equal("指令错误，没找到 framerate 参数", Result());
            // Back in a menu no item is chosen any more: the text goes to SendNetMsg.
            Click("返回");
            EngineHost.EnterText(0, "anything");
            Click("执行");
            Assert.Equal("未实现网络消息发送命令，详见 GMPanel.SendNetMsg", Result());
            // Likewise after choosing an item and opening another menu.
            Click("打印系统信息", "帧率/...", "执行");
            Assert.Equal("未实现网络消息发送命令，详见 GMPanel.SendNetMsg", Result());

            // The BlendWeights item accepts only 1, 2 or 4, so 3 is rejected.
            Click("返回", "返回", "性能/...", "动作/...", "设置 BlendWeights Bones");
            EngineHost.EnterText(0, "SetBlendWeightsBones 3");
            Click("执行");
            Assert.Equal("错误输入值，只允许 1，2，4", Result());
        }

        [Fact]
        public void GMPanelPresetsAndSceneItemsChangeTheEngine()
        {
            OpenGMPanel();
            // Set to 30 first so the change to −1 can be seen.
            Application.targetFrameRate = 30;
            Click("其它/...", "帧率/...", "不限帧率", "执行");
            Assert.Equal(-1, Application.targetFrameRate);
            Click("返回", "分辨率/...", "0.7", "执行");
            // Resolution presets scale ScreenUtil's default size and truncate to int. Width is
            // checked after 0.7 and height after 0.8.
            Assert.Equal((int)(DevTools.ScreenUtil.DefaultWidth * 0.7f), Screen.width);
            Click("0.8", "执行");
            Assert.Equal((int)(DevTools.ScreenUtil.DefaultHeight * 0.8f), Screen.height);

            Click("返回", "返回", "图形/...", "场景/...", "光效/...", "设置雾效", "执行");
            // The fog item turns fog on with an end distance of 100 and reports the values it set.
            Assert.True(RenderSettings.fog);
            Assert.Equal(100f, RenderSettings.fogEndDistance);
            Assert.Equal("设置完毕，当前：True, 0, 100", Result());

            Click("返回", "返回", "返回", "性能/...", "镜头开关/...", "MainCamera", "执行");
            // The camera item disables the scene's only Camera.
            Assert.False(Object.FindObjectOfType<Camera>().enabled);
            Click("返回", "3D 渲染开关/...", "MeshRenderer", "执行");
            // The scene has no MeshRenderer, so the item reports that it found none.
            Assert.Equal("错误，没找到 UnityEngine.MeshRenderer", Result());

            // Destroys the scene's components but DevTools' own and the cameras (transforms refuse).
            Click("返回", "返回", "销毁/...", "基础组件/...", "Component", "执行");
            Assert.Null(Object.FindObjectOfType<EventSystem>());
            Assert.NotNull(Object.FindObjectOfType<Camera>());
            Assert.NotNull(Object.FindObjectOfType<DevTools.GMPanel>());
        }

        [Fact]
        public void GMPanelShrinksResizesClosesAndGivesTheEventSystemBack()
        {
            EventSystem eventSystem = StartDevTools(false);
            Key(KeyCode.PageUp);
            // Opening the panel alone also disables the EventSystem. Shrinking it hands the
            // EventSystem back and leaves only the expand button.
            Assert.False(eventSystem.enabled);

            Click("收起");
            Assert.Equal(new[] { "Button: 展开" }, EngineHost.Gui);
            Assert.True(eventSystem.enabled);
            // The full-screen and small-screen buttons swap with each other.
            Click("展开", "全屏");
            Assert.Contains("Button: 小屏", EngineHost.Gui);
            Click("小屏");
            Assert.Contains("Button: 全屏", EngineHost.Gui);

            // Closing removes every control and leaves the EventSystem enabled.
            Click("关闭");
            Assert.Empty(EngineHost.Gui);
            Assert.True(eventSystem.enabled);
        }

        [Fact]
        public void PerformanceGraphShowsCurrentLowestAndHighestFpsAndABarPerFrame()
        {
            StartDevTools(false);
            Key(KeyCode.Delete);
            // Frame deltas of 0.05, 0.02 and 0.04 s give 20, 50 and 25 FPS. Current is the last
            // (25), lowest is 20 and highest is 50.
            EngineHost.Frame(0.05f);
            EngineHost.Frame(0.02f);
            EngineHost.Frame(0.04f);

            // Takes lines from the window title on. The three labels follow it directly.
            string[] graph = EngineHost.Gui.SkipWhile(l => l != "Window: 性能视图").ToArray();
            Assert.Equal(new[] { "Label: 当前 FPS: 25.0", "Label: 最低 FPS: 20.0", "Label: 最高 FPS: 50.0" }, graph.Skip(1).Take(3));
            // Each bar is an empty Box; three are expected after the three timed frames.
            Assert.Equal(3, graph.Count(l => l == "Box: "));

            // A second Delete closes the graph.
            Key(KeyCode.Delete);
            Assert.DoesNotContain("Window: 性能视图", EngineHost.Gui);
        }
    }
}
