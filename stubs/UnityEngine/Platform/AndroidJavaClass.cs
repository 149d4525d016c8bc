// Stand-in for Unity's AndroidJavaClass (UnityEngine.dll): a Java class of the device, whose
// statics the host registers (see AndroidJavaObject).
namespace UnityEngine
{
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
            : base(className)
        {
        }
    }
}
