// Stand-in for Unity's AssetBundle (UnityEngine.dll): a bundle of named assets. No bundle file is
// recognised here (there is no Unity build pipeline), so loads give no bundle; a bundle holds its
// assets by name.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        internal readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        internal Object main;   // one of the assets: the one the bundle was built around

        internal AssetBundle()
        {
        }

        public Object mainAsset
        {
            get { return main; }
        }

        // Unity cannot read a bundle that no Unity build wrote: the request ends with no bundle.
        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary)
        {
            return new AssetBundleCreateRequest();
        }

        public string[] GetAllAssetNames()
        {
            return assets.Keys.ToArray();
        }

        public Object LoadAsset(string name)
        {
            Object asset;
            return assets.TryGetValue(name, out asset) ? asset : null;
        }

        // Frees the bundle; with unloadAllLoadedObjects the assets loaded from it are destroyed too.
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
            {
                foreach (Object asset in assets.Values)
                {
                    Destroy(asset);
                }
            }
            assets.Clear();
            main = null;
        }
    }
}
