// Stand-in for Unity's FontStyle enum (UnityEngine.dll).
namespace UnityEngine
{
    public enum FontStyle
    {
        Normal = 0,
        Bold = 1
    }
}
