// Stand-in for Unity's legacy GUIText component (UnityEngine.dll): a screen text whose settings are
// kept, not drawn.
namespace UnityEngine
{
    public sealed class GUIText : Behaviour
    {
        public string text { get; set; }
        public int fontSize { get; set; }
        public Vector2 pixelOffset { get; set; }
    }
}
