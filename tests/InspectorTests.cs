/*
 * Exercises the developer inspector tools through EngineHost's recorded GUI, a list of lines such
 * as "Window: ..." or "Button: ...", which each test reads after running a frame. The helpers pair
 * every simulated click or text entry with a frame, so the next lookup sees the redrawn GUI. The
 * message panel tests cover grouping, filtering by kind and by saved search words, pausing and
 * trimming. The explorer test covers objects it holds by weak reference and its periodic
 * retrieval. The console tests cover field editing, properties, method invocation and enumerables,
 * and the last test calls the string-to-field conversion directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevTools;
using UnityEngine;
using Xunit;

namespace Tests
{
    // Issue 13: the message panel, the object explorer and the object inspector, driven through
    // EngineHost as `Player devtools` drives them; the game calls AppendMsg and ObjectExplorerProxy.
    public class InspectorTests
    {
        /// <summary>
        /// Angry is given the value 5 so the conversion tests can tell a parse by name or by a
        /// defined number from an undefined number such as 7.
        /// </summary>
        public enum Mood { Calm, Angry = 5 }

        public class Pet
        {
            public string name = "rex";
        }

        /// <summary>
        /// Holds one public member of each kind the inspector handles: a field per convertible
        /// type, an enum, a set and a null reference field, a const, a readonly, an excluded field,
        /// a property and three methods. The console tests rely on text field 0 belonging to count
        /// and text field 6 to mood.
        /// </summary>
        public class Sample
        {
            public int count = 3;
            public uint ucount;
            public float speed;
            public double weight;
            public bool happy;
            public string label = "hi";
            public Mood mood;
            public Pet pet = new Pet();
            public Pet nobody;
            public const int Max = 9;
            public readonly int fixedOne = 1;
            [ExcludeFromObjectInspector] public int hidden;
            public int Level { get { return count; } set { count = value; } }
            public string Hello() { return "hello " + label; }
            public int Add(int a, int b = 5) { return a + b + count; }
            public void Grow() { count++; }
        }

        /// <summary>
        /// xUnit builds a new instance for each test, so this reset gives every test engine state
        /// fresh from EngineHost.Reset.
        /// </summary>
        public InspectorTests()
        {
            EngineHost.Reset();
        }

        /// <summary>
        /// Runs a frame after each click, so the button for the next label is looked up in the
        /// redrawn GUI.
        /// </summary>
        static void Click(params string[] texts)
        {
            foreach (string text in texts)
            {
                EngineHost.Click(text);
                EngineHost.Frame();
            }
        }

        /// <summary>
        /// Enters text into the index-th text field of the last frame, then redraws so the edit's
        /// effect can be read.
        /// </summary>
        static void Type(int index, string text)
        {
            EngineHost.EnterText(index, text);
            EngineHost.Frame();
        }

        /// <summary>
        /// Strips the 8-character "Button: " prefix and keeps the labels in drawing order.
        /// </summary>
        static string[] Buttons()
        {
            return EngineHost.Gui.Where(l => l.StartsWith("Button: ")).Select(l => l.Substring(8)).ToArray();
        }

        /// <summary>
        /// Clears the saved search words first, because the panel starts filtering by them and an
        /// earlier test may have left some.
        /// </summary>
        static MsgPanel OpenMsgPanel()
        {
            PlayerPrefs.SetString("MsgPanel_LastSearchInput", "");
            MsgPanel.Toggle();
            return MsgPanel.instance;
        }

        /// <summary>
        /// These are the panel's own controls; Groups subtracts them to leave one label per message
        /// group. Except also drops duplicate labels, so the assertions depend on the group labels
        /// being distinct.
        /// </summary>
        static readonly string[] MsgPanelButtons = { "关闭", "清除", "接收非主要消息", "暂停", "滚到底部" };

        static string[] Groups()
        {
            return Buttons().Except(MsgPanelButtons).ToArray();
        }

        [Fact]
        public void MsgPanelGroupsMessagesByNameAndOpensThem()
        {
            MsgPanel panel = OpenMsgPanel();
            // Two consecutive "ping" messages merge into one group labelled with a count, but the
            // "ping" that comes after other messages starts a new group.
            panel.AppendMsg("ping");
            panel.AppendMsg("ping");
            panel.AppendMsg(new Pet(), "pet", MsgPanel.MsgType.Send);
            // The names "1_0 login", "3_world" and "4_im" give no group button in the list
            // asserted below.
            panel.AppendMsg(new Pet(), "1_0 login");
            panel.AppendMsg(new Pet(), "3_world");
            panel.AppendMsg(new Pet(), "4_im");
            panel.AppendMsg("ping");
            // An error log's label is cut to its first 25 characters plus "...": "a log line
            // longer than tw" is exactly 25 characters.
            panel.AppendMsg("a log line longer than twenty-five", "stack", LogType.Error);
            EngineHost.Frame();
            Assert.Equal(new[] { "ping X2", "pet", "ping", "a log line longer than tw..." }, Groups());

            // Clicking a merged group opens an inspector window on the MsgGroup, while a single
            // message opens its payload object.
            Click("ping X2");
            Assert.Contains("Window: DevTools.MsgPanel+MsgGroup", EngineHost.Gui);
            Click("pet");
            Assert.Contains("Window: Tests.InspectorTests+Pet", EngineHost.Gui);
        }

        [Fact]
        public void MsgPanelFiltersByKindAndSearchWordsPausesClearsAndDropsTheOlderHalf()
        {
            MsgPanel panel = OpenMsgPanel();
            panel.AppendMsg("other");
            panel.AppendMsg(1, "send me", MsgPanel.MsgType.Send);
            panel.AppendMsg(2, "recv me", MsgPanel.MsgType.Recv);
            panel.AppendMsg("log", "", LogType.Log);
            EngineHost.Frame();
            // Each kind button toggles its kind. Turning off Send and Log leaves the other and
            // received messages, and clicking all four then flips every kind, so only Send and Log
            // remain.
            Click("Send", "Log");
            Assert.Equal(new[] { "other", "recv me" }, Groups());
            Click("Send", "Log", "Recv", "Other");
            Assert.Equal(new[] { "send me", "log" }, Groups());
            Click("Recv", "Other");

            // Every search word must occur in a message's name: "me e" keeps "send me" and "recv
            // me" and drops "other", which has "e" but not "me". The words are saved to
            // PlayerPrefs as typed.
            Type(0, "me e");
            Assert.Equal(new[] { "send me", "recv me" }, Groups());
            Assert.Equal("me e", PlayerPrefs.GetString("MsgPanel_LastSearchInput", ""));
            // a new start filters by the saved words at once
            UnityEngine.Object.Destroy(panel.gameObject);
            EngineHost.Frame();
            MsgPanel.Toggle();
            panel = MsgPanel.instance;
            panel.AppendMsg(1, "send me", MsgPanel.MsgType.Send);
            panel.AppendMsg("other");
            EngineHost.Frame();
            Assert.Equal(new[] { "send me" }, Groups());
            // Clearing the search text lets every message through again for the steps below.
            Type(0, "");

            // After the first click the same button carries the other label, and the next Click
            // presses it before clearing; the clear leaves no group.
            Click("暂停");
            panel.AppendMsg("late");
            Click("启动", "清除");
            Assert.Empty(Groups());

            // Appends 10002 messages, m0 to m10001. The panel drops its older half, so 5002 groups
            // remain and the oldest one kept is m5000.
            for (int i = 0; i <= 10001; i++)
            {
                panel.AppendMsg("m" + i);
            }
            EngineHost.Frame();
            string[] groups = Groups();
            Assert.Equal(5002, groups.Length);
            Assert.Equal("m5000", groups[0]);
        }

        [Fact]
        public void ObjectExplorerListsAddedAndRetrievedObjectsAndOpensThem()
        {
            ObjectExplorerProxy.Init();
            ObjectExplorer.instance.enabled = true;
            // The explorer holds weak references: the game keeps its objects.
            Pet pet = new Pet();
            Sample sample = new Sample();
            ObjectExplorerProxy.AddObject(pet);
            ObjectExplorerProxy.AddObject(sample);
            // Adding pet a second time still lists it only once.
            ObjectExplorerProxy.AddObject(pet);
            // A disabled MsgPanel in the scene gives the component retrieval a MonoBehaviour to
            // find.
            new GameObject("panel").AddComponent<MsgPanel>().enabled = false;
            // After these calls and one frame, only the added objects and the close button are
            // listed. The retrieved objects appear in later frames, which the loop below waits
            // for.
            ObjectExplorer.instance.AutoRetrieveComps();
            ObjectExplorer.instance.AutoRetrieveNonUnityDatas();
            EngineHost.Frame();
            Assert.Equal(new[] { "Pet", "Sample", "关闭" }, Buttons());

            // Each second the scene's MonoBehaviours (not the explorer), then Assembly-CSharp's statics.
            for (int i = 0; i < 2000 && !Buttons().Contains("APMManager"); i++)
            {
                EngineHost.Frame();
            }
            Assert.Equal(new[] { "Pet", "Sample", "MsgPanel" }, Buttons().Take(3));
            Assert.Contains("APMManager", Buttons());

            // After pet is removed, typing "SAM" still matches Sample, so the search ignores case.
            ObjectExplorerProxy.RemoveObject(pet);
            Type(0, "SAM");
            Assert.Equal(new[] { "Sample", "关闭" }, Buttons());
            Click("Sample");
            Assert.Contains("Window: Tests.InspectorTests+Sample", EngineHost.Gui);
            // The close button takes the explorer window out of the GUI.
            Click("关闭");
            Assert.DoesNotContain("Window: ObjectExplorer", EngineHost.Gui);
            // Keeps sample reachable up to this point, so the explorer's weak reference to it
            // stays alive through the steps above.
            GC.KeepAlive(sample);
        }

        [Fact]
        public void ObjectConsoleEditsFieldsAndWalksTheObjectGraph()
        {
            Sample sample = new Sample();
            ObjectConsole.CreateObjectConsole(sample);
            EngineHost.Frame();
            // The window title is the runtime type's full name, with '+' separating the nested
            // class.
            Assert.Equal("Window: Tests.InspectorTests+Sample", EngineHost.Gui[0]);
            string[] labels = EngineHost.Gui.Where(l => l.StartsWith("Label: ")).ToArray();
            Assert.Contains("Label: Int32 count", labels);
            // A const field is labelled static, and the field marked ExcludeFromObjectInspector
            // gets no row.
            Assert.Contains("Label: static Int32 Max", labels);
            Assert.DoesNotContain("Label: Int32 hidden", labels);

            // Only the edited field is parsed back: one set since keeps its value.
            sample.speed = 2f;
            // An enum field accepts its member name typed as text.
            Type(0, "12");
            Assert.Equal(12, sample.count);
            Assert.Equal(2f, sample.speed);
            Type(6, "Angry");
            Assert.Equal(Mood.Angry, sample.mood);
            // A failed parse leaves count at 12, and the EX button then shows the exception's
            // message.
            Type(0, "abc");
            Assert.Equal(12, sample.count);
            Click("EX");
            Assert.Contains("TextArea: Input string was not in a correct format.", EngineHost.Gui);
            // Return leaves the exception view, and Create fills the null Pet field nobody with a
            // new instance.
            Click("Return", "Create");
            Assert.NotNull(sample.nobody);

            // Details opens pet's own fields, where text field 0 is its name. Return goes back to
            // Sample, whose label field shows "hi".
            Click("Details");
            Type(0, "tom");
            Assert.Equal("tom", sample.pet.name);
            Click("Return");
            Assert.Contains("TextArea: hi", EngineHost.Gui);

            // Unity members only with their toggle.
            EngineHost.Reset();
            // The assertion only checks that the Unity toggle adds lines to the drawn GUI.
            MsgPanel component = new GameObject("go").AddComponent<MsgPanel>();
            component.enabled = false;
            ObjectConsole.CreateObjectConsole(component);
            EngineHost.Frame();
            int shown = EngineHost.Gui.Count;
            Click("Unity");
            Assert.True(EngineHost.Gui.Count > shown);
        }

        [Fact]
        public void ObjectConsoleSetsPropertiesInvokesMethodsAndListsEnumerables()
        {
            Sample sample = new Sample();
            ObjectConsole.CreateObjectConsole(sample);
            EngineHost.Frame();
            Click("Field", "Prop");
            Assert.Equal(new[] { "Label: Int32 Level", "Label: : 3", "Button: Set" }, EngineHost.Gui.Skip(9).Take(3));
            // A PropertySetterData: its Set applies its value (the type's default).
            Click("Set", "Method", "Invoke");
            // Level writes count, so count is 0 from here on, as the later assertion shows.
            Assert.Equal(0, sample.Level);

            // Return and a parameterless Invoke refresh the object's field texts, so a toggle's change keeps the new values.
            Click("Return", "Field", "Prop", "Invoke");
            Assert.Contains("Label: hello hi", EngineHost.Gui);
            Assert.Equal(0, sample.count);
            // Invoke buttons follow declaration order (Hello, Add, Grow), so index 2 calls Grow
            // and count goes from 0 to 1. Toggling Prop twice only redraws.
            EngineHost.Click("Invoke", 2);
            EngineHost.Frame();
            Click("Prop", "Prop");
            Assert.Equal(1, sample.count);
            // Index 1 is Add, which has parameters, so clicking it opens an invoker with a text
            // field for a and one for b.
            EngineHost.Click("Invoke", 1);
            EngineHost.Frame();
            // A MethodInvokerData with the parameters' defaults, invoked with the edited ones.
            Assert.Equal(new[] { "TextArea: 0", "TextArea: 5" }, EngineHost.Gui.Where(l => l.StartsWith("TextArea")));
            // With a set to 10 and b kept at 5, Invoke returns 10 + 5 + count 1 = 16.
            Type(0, "10");
            Click("Invoke");
            Assert.Contains("Label: Return: 16", EngineHost.Gui);

            EngineHost.Reset();
            ObjectConsole.CreateObjectConsole(new List<Pet> { new Pet(), new Pet { name = "tom" } });
            ObjectConsole.CreateObjectConsole("just text");
            EngineHost.Frame();
            Assert.Equal(new[] { "Label: ------------ 0 -------------", "Label: String name", "Label: rex",
                "Label: ------------ 1 -------------", "Label: String name", "Label: tom" }, EngineHost.Gui.Skip(1).Take(6));
            Assert.Contains("Label: just text", EngineHost.Gui);
        }

        [Fact]
        public void FieldsConvertFromStringByTheirType()
        {
            Sample sample = new Sample();
            // Sets a Sample field by name through the string conversion being tested.
            Action<string, string> set = (name, text) =>
            {
                var field = typeof(Sample).GetField(name);
                TypeUtil.SetFieldFromString(sample, field, field.FieldType, text);
            };
            set("count", "-7");
            set("ucount", "4000000000");
            set("speed", "1.5");
            set("weight", "2.25");
            set("happy", "True");
            set("label", "text");
            // The uint value 4000000000 parses only because parsing follows the field's type; the
            // value is beyond Int32's range.
            Assert.Equal(new object[] { -7, 4000000000u, 1.5f, 2.25, true, "text" },
                new object[] { sample.count, sample.ucount, sample.speed, sample.weight, sample.happy, sample.label });

            set("mood", "Angry");
            // Enums parse by member name or by a defined number: 0 gives Calm and 5 gives Angry.
            Assert.Equal(Mood.Angry, sample.mood);
            set("mood", "0");
            Assert.Equal(Mood.Calm, sample.mood);
            set("mood", "5");
            Assert.Equal(Mood.Angry, sample.mood);
            // 7 is not a Mood value, so the conversion throws a plain Exception with its own
            // message. A bad number for an int field throws FormatException instead.
            Assert.Equal("非法枚举值", Assert.Throws<Exception>(() => set("mood", "7")).Message);
            Assert.Throws<FormatException>(() => set("count", "x"));

            Assert.True(typeof(Sample).GetField("Max").ExIsConst());
            Assert.True(typeof(Sample).GetField("fixedOne").ExIsReadOnly());
            // Neither the const nor the readonly field can be set, but the ordinary field can.
            Assert.Equal(new[] { false, false, true },
                new[] { "Max", "fixedOne", "count" }.Select(n => typeof(Sample).GetField(n).ExCanSet()));

            // A key that was never set returns the default passed in, here true.
            Assert.True(DataCache.GetBool("InspectorTests.unset", true));
            DataCache.SetBool("InspectorTests.flag", true);
            Assert.True(DataCache.GetBool("InspectorTests.flag"));
        }
    }
}
