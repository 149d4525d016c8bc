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
        Console.OutputEncoding = System.Text.Encoding.UTF8;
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

    static int RunDriver(bool sdkFails)
    {
        GameObject go = new GameObject("Driver");
        Driver driver = go.AddComponent<Driver>();
        // The platform SDK (a sign-in service) reports its init from its native side: played here.
        if (sdkFails) driver.FnSdkInitFailed("init failed"); else driver.FnSdkInitSuccess("init ok");
        Dictionary<string, string> shown = new Dictionary<string, string>();
        while (!EngineHost.QuitRequested)
        {
            EngineHost.Frame();
            PrintChangedTexts(shown);
            if (HasLoaderDriver(go))
            {
                Console.WriteLine("[Player] LoaderDriver is set up");
                break;
            }
            Button confirm = FindActiveButton("ConfirmBox(Clone)/Canvas/btnConfirm");
            if (confirm != null)
            {
                Console.WriteLine("[Player] confirm box: type ok or cancel");
                string line = Console.ReadLine();
                if (line == null)
                {
                    EngineHost.Quit();
                    break;
                }
                Button cancel = FindActiveButton("ConfirmBox(Clone)/Canvas/btnCancel");
                Button pressed = line.Trim() == "cancel" && cancel != null ? cancel : line.Trim() == "ok" ? confirm : null;
                if (pressed != null)
                {
                    pressed.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
                }
            }
            Thread.Sleep(33);
        }
        return 0;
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

    // Prints each on-screen text (progress bar, confirm box) when it changes.
    static void PrintChangedTexts(Dictionary<string, string> shown)
    {
        foreach (Text text in UnityEngine.Object.FindObjectsOfType<Text>())
        {
            string path = PathOf(text.transform);
            string previous;
            if (!shown.TryGetValue(path, out previous) || previous != text.text)
            {
                shown[path] = text.text;
                Console.WriteLine("[Player] " + path + ": " + text.text);
            }
        }
    }

    static int RunDevTools()
    {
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

    static void PrintGui()
    {
        Console.WriteLine("---");
        foreach (string line in EngineHost.Gui)
        {
            Console.WriteLine(line);
        }
    }
}
