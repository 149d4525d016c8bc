// Stand-in for Unity's player, the host program: it creates the start scene's objects in code
// (scenes are not written here) and runs frames through EngineHost.
//   Player driver [--persistent <folder>] [--sdk-fail]   the game's start (Driver)
//   Player devtools [--persistent <folder>]               DevTools, driven by commands on standard input
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

static class Program
{
    static int Main(string[] args)
    {
        Console.OutputEncoding = new System.Text.UTF8Encoding(false);
        List<string> options = new List<string>(args);
        int persistent = options.IndexOf("--persistent");
        if (persistent >= 0 && persistent + 1 < options.Count)
        {
            EngineHost.PersistentDataPath = Path.GetFullPath(options[persistent + 1]);
        }
        Directory.CreateDirectory(EngineHost.PersistentDataPath);
        string mode = args.Length > 0 ? args[0] : "";
        if (mode == "driver")
        {
            return RunDriver(options.Contains("--sdk-fail"));
        }
        if (mode == "devtools")
        {
            return RunDevTools();
        }
        Console.Error.WriteLine("usage: Player driver [--persistent <folder>] [--sdk-fail] | Player devtools [--persistent <folder>]");
        return 2;
    }

    // Standard input, read on its own thread so that frames go on while the user types: lines wait
    // in s_Input until they can be used; s_InputEnded once input has ended.
    static readonly Queue<string> s_Input = new Queue<string>();
    static volatile bool s_InputEnded;

    static int RunDriver(bool sdkFails)
    {
        new Thread(ReadInput) { IsBackground = true }.Start();
        DriverLog log = new DriverLog();
        Dictionary<string, string> shown = new Dictionary<string, string>();
        GameObject go = new GameObject("Driver");
        Driver driver = go.AddComponent<Driver>();
        log.Echo();
        PrintChangedTexts(shown);
        // The platform SDK (a sign-in service) reports its init from its native side: played here.
        if (sdkFails) driver.FnSdkInitFailed("init failed"); else driver.FnSdkInitSuccess("init ok");
        log.Echo();
        if (sdkFails)
        {
            Console.WriteLine("[Player] the SDK reported failure, so nothing starts the update: type quit (or end input) to quit");
        }
        bool boxShown = false;
        while (!EngineHost.QuitRequested)
        {
            log.Echo();
            PrintChangedTexts(shown);
            if (HasLoaderDriver(go))
            {
                Console.WriteLine("[Player] LoaderDriver is set up");
                break;
            }
            Button confirm = FindActiveButton("ConfirmBox(Clone)/Canvas/btnConfirm");
            if (confirm != null && !boxShown)
            {
                Console.WriteLine("[Player] confirm box: type ok or cancel");
            }
            boxShown = confirm != null;
            // A line is used when it can act: quit at any time, ok/cancel once a confirm box waits.
            string line = null;
            bool waiting = boxShown || sdkFails;
            lock (s_Input)
            {
                if (s_Input.Count > 0 && (waiting || s_Input.Peek() == "quit"))
                {
                    line = s_Input.Dequeue();
                }
                else if (s_Input.Count == 0 && s_InputEnded && waiting)
                {
                    line = "quit";
                }
            }
            if (line == "quit")
            {
                EngineHost.Quit();
                break;
            }
            if (line != null)
            {
                Button pressed = line == "ok" ? confirm : line == "cancel" ? FindActiveButton("ConfirmBox(Clone)/Canvas/btnCancel") : null;
                if (pressed != null)
                {
                    pressed.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
                    // A box that the press showed again (a retry that failed again) is printed again.
                    foreach (string path in new List<string>(shown.Keys))
                    {
                        if (path.StartsWith("ConfirmBox(Clone)/"))
                        {
                            shown.Remove(path);
                        }
                    }
                    boxShown = false;
                }
                else
                {
                    Console.WriteLine(boxShown ? "[Player] type ok or cancel" : "[Player] type quit");
                }
            }
            Thread.Sleep(33);
            EngineHost.Frame();
        }
        // The log's last lines are written on the thread pool: a moment for them.
        Thread.Sleep(200);
        log.Echo();
        return 0;
    }

    // What the game logs through DriverLogger goes to its driver log (<persistent>/RuntimeResource/
    // log/driver_<yyyyMMdd>.txt), and to the console only when the line asks for it: this echoes
    // the log's new lines that did not reach the console already (those are in EngineHost.Logs).
    class DriverLog
    {
        readonly string m_Path = Application.persistentDataPath + "/RuntimeResource/log/driver_" + DateTime.Today.ToString("yyyyMMdd") + ".txt";
        readonly Dictionary<string, int> m_Echoed = new Dictionary<string, int>();
        long m_Offset;
        int m_SeenLogs;

        public DriverLog()
        {
            m_Offset = File.Exists(m_Path) ? new FileInfo(m_Path).Length : 0;
        }

        public void Echo()
        {
            // Lines the console has shown (Debug.Log* adds them from any thread: read by index).
            for (int count = EngineHost.Logs.Count; m_SeenLogs < count; m_SeenLogs++)
            {
                string entry = EngineHost.Logs[m_SeenLogs];
                foreach (string line in entry.Substring(entry.IndexOf("] ") + 2).Split('\n'))
                {
                    int times;
                    m_Echoed.TryGetValue(line, out times);
                    m_Echoed[line] = times + 1;
                }
            }
            if (!File.Exists(m_Path))
            {
                return;
            }
            string text;
            using (FileStream stream = new FileStream(m_Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                stream.Seek(m_Offset, SeekOrigin.Begin);
                byte[] bytes = new byte[stream.Length - m_Offset];
                int read = stream.Read(bytes, 0, bytes.Length);
                if (read == 0)
                {
                    return;
                }
                // Only whole lines (a UTF-8 character never holds a newline byte).
                int end = Array.LastIndexOf(bytes, (byte)'\n', read - 1) + 1;
                m_Offset += end;
                text = System.Text.Encoding.UTF8.GetString(bytes, 0, end);
            }
            foreach (string line in text.Split('\n'))
            {
                int times;
                if (m_Echoed.TryGetValue(line, out times) && times > 0)
                {
                    m_Echoed[line] = times - 1;
                }
                else if (line.Length > 0)
                {
                    Console.WriteLine(line);
                }
            }
        }
    }

    static void ReadInput()
    {
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            lock (s_Input)
            {
                s_Input.Enqueue(line.Trim());
            }
        }
        s_InputEnded = true;
    }

    static bool HasLoaderDriver(GameObject go)
    {
        foreach (MonoBehaviour behaviour in go.GetComponentsInChildren<MonoBehaviour>())
        {
            if (behaviour.GetType().Name == "LoaderDriver")
            {
                return true;
            }
        }
        return false;
    }

    static Button FindActiveButton(string path)
    {
        GameObject go = GameObject.Find(path);
        return go != null ? go.GetComponent<Button>() : null;
    }

    static string PathOf(Transform transform)
    {
        return transform.parent == null ? transform.name : PathOf(transform.parent) + "/" + transform.name;
    }

    // Prints each on-screen text (progress bar, confirm box) when it changes or shows again.
    static void PrintChangedTexts(Dictionary<string, string> shown)
    {
        Dictionary<string, string> now = new Dictionary<string, string>();
        foreach (Text text in UnityEngine.Object.FindObjectsOfType<Text>())
        {
            string path = PathOf(text.transform);
            string previous;
            now[path] = text.text;
            if (!shown.TryGetValue(path, out previous) || previous != text.text)
            {
                Console.WriteLine("[Player] " + path + ": " + text.text);
            }
        }
        shown.Clear();
        foreach (KeyValuePair<string, string> pair in now)
        {
            shown.Add(pair.Key, pair.Value);
        }
    }

    static int RunDevTools()
    {
        // The start scene: a main camera and an event system beside the DevTools the game creates.
        GameObject camera = new GameObject("Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        new GameObject("EventSystem").AddComponent<EventSystem>();
        DevTools.DevTools.Create();
        EngineHost.Frame();
        PrintGui();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            int space = line.IndexOf(' ');
            string command = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            int frames = 1;
            switch (command)
            {
                case "quit":
                    EngineHost.Quit();
                    return 0;
                case "frame":
                    frames = rest.Length > 0 ? int.Parse(rest) : 1;
                    break;
                case "key":
                    EngineHost.TapKey((KeyCode)Enum.Parse(typeof(KeyCode), rest));
                    break;
                case "click":
                    QueueClick(rest);
                    break;
                case "text":
                    int split = rest.IndexOf(' ');
                    EngineHost.EnterText(int.Parse(split < 0 ? rest : rest.Substring(0, split)), split < 0 ? "" : rest.Substring(split + 1));
                    break;
                default:
                    Console.WriteLine("commands: frame [n], key <KeyCode>, click <text> [occurrence], text <index> <text>, quit");
                    continue;
            }
            for (int i = 0; i < frames; i++)
            {
                EngineHost.Frame();
            }
            PrintGui();
        }
        EngineHost.Quit();
        return 0;
    }

    // "click <text> [occurrence]": a trailing number is the occurrence unless the whole text is drawn.
    static void QueueClick(string rest)
    {
        int split = rest.LastIndexOf(' ');
        int occurrence;
        bool drawn = EngineHost.Gui.Contains("Button: " + rest) || EngineHost.Gui.Contains("Toggle: [x] " + rest) || EngineHost.Gui.Contains("Toggle: [ ] " + rest);
        if (!drawn && split > 0 && int.TryParse(rest.Substring(split + 1), out occurrence))
        {
            EngineHost.Click(rest.Substring(0, split), occurrence);
        }
        else
        {
            EngineHost.Click(rest);
        }
    }

    static string s_SceneState;

    static void PrintGui()
    {
        Console.WriteLine("---");
        foreach (string line in EngineHost.Gui)
        {
            Console.WriteLine(line);
        }
        // What the panels change and OnGUI does not draw, printed when it changes.
        EventSystem eventSystem = UnityEngine.Object.FindObjectOfType<EventSystem>();
        GameObject mainCamera = GameObject.FindGameObjectWithTag("MainCamera");
        Camera cam = mainCamera != null ? mainCamera.GetComponent<Camera>() : null;
        string state = "[Player] EventSystem: " + (eventSystem == null ? "none" : eventSystem.enabled ? "on" : "off")
            + ", MainCamera: " + (cam == null ? "none" : cam.enabled ? "on" : "off")
            + ", screen: " + Screen.width + "x" + Screen.height
            + ", targetFrameRate: " + Application.targetFrameRate
            + ", fog: " + (RenderSettings.fog ? RenderSettings.fogMode + " " + RenderSettings.fogStartDistance + ".." + RenderSettings.fogEndDistance : "off")
            + ", GameObjects: " + UnityEngine.Object.FindObjectsOfType<GameObject>().Length
            + ", Components: " + UnityEngine.Object.FindObjectsOfType<Component>().Length;
        if (state != s_SceneState)
        {
            s_SceneState = state;
            Console.WriteLine(state);
        }
    }
}
