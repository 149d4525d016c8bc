// Stand-in for Unity's AssetBundleCreateRequest (UnityEngine.dll): the request AssetBundle.LoadFromMemoryAsync
// gives; done at once, and with no bundle since none is recognised here.
namespace UnityEngine
{
    public class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundleCreateRequest()
        {
        }

        public AssetBundle assetBundle
        {
            get { return null; }
        }
    }
}
