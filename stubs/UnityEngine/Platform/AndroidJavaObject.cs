// Stand-in for Unity's AndroidJavaObject (UnityEngine.dll): the device's Java side is the host's.
// GetStatic gives what the host registered in EngineHost.JavaStatics; Call is recorded in
// EngineHost.JavaCalls.
using System;
using System.Globalization;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        private readonly string m_ClassName;

        public AndroidJavaObject(string className, params object[] args)
        {
            m_ClassName = className;
        }

        public T GetStatic<T>(string fieldName)
        {
            object value;
            return EngineHost.JavaStatics.TryGetValue(m_ClassName + "." + fieldName, out value) ? (T)value : default(T);
        }

        public void Call(string methodName, params object[] args)
        {
            string[] texts = Array.ConvertAll(args, arg => Convert.ToString(arg, CultureInfo.InvariantCulture));
            EngineHost.JavaCalls.Add(m_ClassName + "." + methodName + "(" + string.Join(", ", texts) + ")");
        }

        // Unity releases the Java reference here; the stand-in holds none.
        public void Dispose()
        {
        }
    }
}
