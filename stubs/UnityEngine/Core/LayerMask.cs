// Stand-in for Unity's LayerMask and the project's tag and layer settings (UnityEngine.dll): Unity's
// built-in layers and tags plus the game's, read from the settings file the host names.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Holds no mask value in this stub, unlike Unity's LayerMask, which wraps an int mask.
    /// </summary>
    public struct LayerMask
    {
        static Dictionary<string, int> s_Layers;
        static HashSet<string> s_Tags;

        public static int NameToLayer(string layerName)
        {
            Load();
            int layer;
            return s_Layers.TryGetValue(layerName, out layer) ? layer : -1;
        }

        internal static bool IsTagDefined(string tag)
        {
            Load();
            return s_Tags.Contains(tag);
        }

        static void Load()
        {
            if (s_Layers != null)
            {
                return;
            }
            s_Layers = new Dictionary<string, int> { { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 } };
            s_Tags = new HashSet<string> { "Untagged", "Respawn", "Finish", "EditorOnly", "MainCamera", "Player", "GameController" };
            if (!File.Exists(EngineHost.ProjectSettingsPath))
            {
                return;
            }
            foreach (string line in File.ReadAllLines(EngineHost.ProjectSettingsPath))
            {
                string[] parts = line.Trim().Split(new[] { ' ' }, 3);
                if (parts[0] == "layer" && parts.Length == 3)
                {
                    s_Layers[parts[2]] = int.Parse(parts[1]);
                }
                else if (parts[0] == "tag" && parts.Length >= 2)
                {
                    s_Tags.Add(line.Trim().Substring(4));
                }
            }
        }
    }
}
