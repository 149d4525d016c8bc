// Stand-in for Unity's Gizmos (UnityEngine.dll): drawn only in the editor's scene view, which the
// player has not, so the calls keep the state and draw nothing.
namespace UnityEngine
{
    public static class Gizmos
    {
        public static Color color { get; set; }

        public static Matrix4x4 matrix { get; set; }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }
    }
}
