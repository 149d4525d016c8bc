// Stand-in for Unity's GUILayoutOption (UnityEngine.dll, IMGUI module): a layout option handed to
// GUILayout controls; the stand-in lays nothing out, so it carries no value.
namespace UnityEngine
{
    public sealed class GUILayoutOption
    {
        internal GUILayoutOption()
        {
        }
    }
}
