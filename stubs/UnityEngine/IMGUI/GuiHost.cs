// Stand-in for the engine side of Unity's IMGUI (the OnGUI pass): records the controls each pass
// draws, one line each, and hands the controls the clicks and texts the host queued for the pass.
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class GuiHost
    {
        private class QueuedClick
        {
            public string Text;
            public int Occurrence;
            public int Seen;
        }

        // The controls drawn by the last finished pass.
        internal static List<string> Lines = new List<string>();

        private static List<string> s_Drawing = new List<string>();
        private static readonly List<QueuedClick> s_Clicks = new List<QueuedClick>();
        private static readonly Dictionary<int, string> s_Texts = new Dictionary<int, string>();
        private static int s_TextIndex;

        internal static void BeginPass()
        {
            s_Drawing = new List<string>();
            s_TextIndex = 0;
            GUI.changed = false;
        }

        internal static void EndPass()
        {
            Lines = s_Drawing;
            s_Drawing = new List<string>();
            s_Clicks.Clear();
            s_Texts.Clear();
        }

        internal static bool HasQueuedInput
        {
            get { return s_Clicks.Count > 0 || s_Texts.Count > 0; }
        }

        // In the next pass the occurrence-th Button or Toggle drawn with this text is clicked.
        internal static void QueueClick(string text, int occurrence)
        {
            s_Clicks.Add(new QueuedClick { Text = text, Occurrence = occurrence });
        }

        // In the next pass the index-th text control drawn returns this text.
        internal static void QueueText(int index, string text)
        {
            s_Texts[index] = text;
        }

        internal static void ResetState()
        {
            Lines = new List<string>();
            s_Drawing = new List<string>();
            s_Clicks.Clear();
            s_Texts.Clear();
            s_TextIndex = 0;
        }

        internal static void Draw(string line)
        {
            s_Drawing.Add(line);
        }

        internal static bool Button(string text)
        {
            bool clicked = Clicked(text);
            Draw("Button: " + text);
            return clicked;
        }

        internal static bool Toggle(bool value, string text)
        {
            if (Clicked(text))
            {
                value = !value;
                GUI.changed = true;
            }
            // The scripts pad toggle labels with a leading space; the line shows one space.
            Draw("Toggle: " + (value ? "[x] " : "[ ] ") + text.TrimStart());
            return value;
        }

        internal static string TextControl(string kind, string value)
        {
            string queued;
            if (s_Texts.TryGetValue(s_TextIndex++, out queued))
            {
                if (queued != value)
                {
                    GUI.changed = true;
                }
                value = queued;
            }
            Draw(kind + ": " + value);
            return value;
        }

        // A queued click names the control's text as drawn or without its surrounding spaces.
        private static bool Clicked(string text)
        {
            for (int i = 0; i < s_Clicks.Count; i++)
            {
                QueuedClick click = s_Clicks[i];
                if (click.Text != text && click.Text != text.Trim())
                {
                    continue;
                }
                if (click.Seen == click.Occurrence)
                {
                    s_Clicks.RemoveAt(i);
                    return true;
                }
                click.Seen++;
            }
            return false;
        }
    }
}
