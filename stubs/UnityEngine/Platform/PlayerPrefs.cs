// Stand-in for Unity's PlayerPrefs (UnityEngine.dll): int and string preferences kept in the text
// file "PlayerPrefs.txt" under EngineHost.PersistentDataPath, read on first use and written after
// each change. One preference a line: "int" or "string", the key and the value, separated by tabs.
// In keys and values a backslash, tab, line feed and carriage return are written \\, \t, \n and \r,
// so a multi-line string stays on its line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private const string FileName = "PlayerPrefs.txt";

        // Values are boxed ints or strings; null until read from the file.
        private static Dictionary<string, object> s_Prefs;

        public static int GetInt(string key, int defaultValue)
        {
            object value;
            return Prefs.TryGetValue(key, out value) && value is int ? (int)value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Prefs[key] = value;
            Save();
        }

        public static string GetString(string key, string defaultValue)
        {
            object value;
            return Prefs.TryGetValue(key, out value) && value is string ? (string)value : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Prefs[key] = value;
            Save();
        }

        public static void DeleteAll()
        {
            Prefs.Clear();
            Save();
        }

        public static void Save()
        {
            var text = new StringBuilder();
            foreach (KeyValuePair<string, object> pref in Prefs)
            {
                text.Append(pref.Value is int ? "int" : "string").Append('\t')
                    .Append(Escape(pref.Key)).Append('\t')
                    .Append(Escape(Convert.ToString(pref.Value, CultureInfo.InvariantCulture))).Append('\n');
            }
            Directory.CreateDirectory(EngineHost.PersistentDataPath);
            File.WriteAllText(Path.Combine(EngineHost.PersistentDataPath, FileName), text.ToString(), new UTF8Encoding(false));
        }

        internal static void ResetState()
        {
            s_Prefs = null;
        }

        private static Dictionary<string, object> Prefs
        {
            get
            {
                if (s_Prefs == null)
                {
                    s_Prefs = Load();
                }
                return s_Prefs;
            }
        }

        private static Dictionary<string, object> Load()
        {
            var prefs = new Dictionary<string, object>();
            string path = Path.Combine(EngineHost.PersistentDataPath, FileName);
            if (!File.Exists(path))
            {
                return prefs;
            }
            foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
            {
                string[] parts = line.Split('\t');
                string value = Unescape(parts[2]);
                prefs[Unescape(parts[1])] = parts[0] == "int" ? (object)int.Parse(value, CultureInfo.InvariantCulture) : value;
            }
            return prefs;
        }

        private static string Escape(string text)
        {
            return text.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        private static string Unescape(string text)
        {
            var result = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '\\' && i + 1 < text.Length)
                {
                    c = text[++i];
                    c = c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c;
                }
                result.Append(c);
            }
            return result.ToString();
        }
    }
}
