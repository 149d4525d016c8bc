// Stand-in for Unity's GUIStyle (UnityEngine.dll, IMGUI module): the font settings a script gives a
// control; kept, not drawn.
namespace UnityEngine
{
    public class GUIStyle
    {
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
    }
}
