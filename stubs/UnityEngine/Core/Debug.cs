// Stand-in for Unity's Debug (UnityEngine.dll): log lines go to the console and to EngineHost.Logs.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Write("Log", message);
        }

        public static void LogWarning(object message)
        {
            Write("Warning", message);
        }

        public static void LogError(object message)
        {
            Write("Error", message);
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
            // Lines show in the editor's scene view only; the player draws nothing.
        }

        internal static void LogExceptionInternal(Exception exception)
        {
            Write("Exception", exception);
        }

        static void Write(string kind, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            // Scripts log from other threads too (LogWriter writes on the thread pool).
            lock (EngineHost.Logs)
            {
                EngineHost.Logs.Add("[" + kind + "] " + text);
                Console.WriteLine(kind == "Log" ? text : kind + ": " + text);
            }
        }
    }
}
