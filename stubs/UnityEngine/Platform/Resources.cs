// Stand-in for Unity's Resources (UnityEngine.dll): loads assets from the game's Resources folder
// (EngineHost.ResourcesPath) by their path without extension, '/' separated. A .prefab file is a
// GameObject (the stand-in's own XML, see PrefabLoader), a .png/.jpg image a Texture2D of its size,
// any other file a TextAsset. Each file's asset is loaded once and then given again, until
// UnloadAsset drops it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        // Loaded assets by file path.
        private static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>();

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        // The asset at path that is of systemTypeInstance, or null.
        public static Object Load(string path, Type systemTypeInstance)
        {
            string file = FindFile(path, systemTypeInstance);
            if (file == null)
            {
                return null;
            }
            Object asset;
            if (!s_Loaded.TryGetValue(file, out asset))
            {
                asset = LoadFile(file);
                s_Loaded[file] = asset;
            }
            return asset;
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (string file in s_Loaded.Where(pair => ReferenceEquals(pair.Value, assetToUnload)).Select(pair => pair.Key).ToList())
            {
                s_Loaded.Remove(file);
            }
        }

        internal static void ResetState()
        {
            s_Loaded.Clear();
        }

        // The first file (in name order) whose path without extension is path and whose asset is of type.
        private static string FindFile(string path, Type type)
        {
            string directory = Path.Combine(EngineHost.ResourcesPath, Path.GetDirectoryName(path));
            string name = Path.GetFileName(path);
            if (!Directory.Exists(directory))
            {
                return null;
            }
            return Directory.GetFiles(directory)
                .Where(file => Path.GetFileNameWithoutExtension(file) == name && Path.GetExtension(file) != ".meta")
                .Where(file => type.IsAssignableFrom(AssetType(file)))
                .OrderBy(file => file, StringComparer.Ordinal)
                .FirstOrDefault();
        }

        private static Type AssetType(string file)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".prefab":
                    return typeof(GameObject);
                case ".png":
                case ".jpg":
                case ".jpeg":
                    return typeof(Texture2D);
                default:
                    return typeof(TextAsset);
            }
        }

        private static Object LoadFile(string file)
        {
            Type type = AssetType(file);
            if (type == typeof(GameObject))
            {
                return PrefabLoader.Load(file);
            }
            byte[] bytes = File.ReadAllBytes(file);
            Object asset;
            if (type == typeof(Texture2D))
            {
                int width, height;
                ReadImageSize(bytes, out width, out height);
                asset = new Texture2D(width, height);
            }
            else
            {
                asset = new TextAsset(bytes);
            }
            asset.name = Path.GetFileNameWithoutExtension(file);
            return asset;
        }

        // The size from a PNG's IHDR chunk or a JPEG's start-of-frame segment.
        private static void ReadImageSize(byte[] bytes, out int width, out int height)
        {
            if (bytes[0] == 0x89 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G')
            {
                width = BigEndian(bytes, 16, 4);
                height = BigEndian(bytes, 20, 4);
                return;
            }
            // JPEG: segments FF xx with a 2-byte length after SOI (FF D8); SOF0..SOF15 (not DHT C4,
            // JPG C8, DAC CC) hold precision, height, width.
            int i = 2;
            while (true)
            {
                byte marker = bytes[i + 1];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    height = BigEndian(bytes, i + 5, 2);
                    width = BigEndian(bytes, i + 7, 2);
                    return;
                }
                i += 2 + BigEndian(bytes, i + 2, 2);
            }
        }

        private static int BigEndian(byte[] bytes, int offset, int count)
        {
            int value = 0;
            for (int i = 0; i < count; i++)
            {
                value = (value << 8) | bytes[offset + i];
            }
            return value;
        }
    }
}
