// Stand-in for Unity's coroutine scheduler and yield instructions (UnityEngine.dll): what a
// coroutine yields decides when the frame loop resumes it; Invoke runs a method after a delay.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal bool m_Done;

        internal Coroutine()
        {
        }
    }

    // Something a coroutine can yield and wait on until it is done (AsyncOperation, WWW).
    internal interface IEngineAwaitable
    {
        bool IsDone { get; }
    }

    public class AsyncOperation : YieldInstruction, IEngineAwaitable
    {
        internal AsyncOperation()
        {
        }

        public bool isDone
        {
            get { return IsDoneInternal; }
        }

        /// <summary>
        /// A plain AsyncOperation counts as done at once unless a subclass overrides this, while
        /// Unity's isDone turns true only when the engine finishes the operation.
        /// </summary>
        internal virtual bool IsDoneInternal
        {
            get { return true; }
        }

        bool IEngineAwaitable.IsDone
        {
            get { return isDone; }
        }
    }

    internal static class Coroutines
    {
        class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator enumerator;
            public string name;
            public Coroutine handle;
            public object waitingOn;
            public float resumeTime;
            public bool endOfFrame;
            public int yieldFrame;
            public bool yieldedAtEnd;
            public bool stopped;
        }

        class Invocation
        {
            public MonoBehaviour owner;
            public string method;
            public float time;
        }

        static readonly List<Routine> s_Routines = new List<Routine>();
        static readonly List<Invocation> s_Invokes = new List<Invocation>();
        static bool s_InEndPhase;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator enumerator, string name)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Routine routine = new Routine { owner = owner, enumerator = enumerator, name = name, handle = new Coroutine() };
            s_Routines.Add(routine);
            Step(routine);
            return routine.handle;
        }

        static void Step(Routine routine)
        {
            bool moved;
            try
            {
                moved = routine.enumerator.MoveNext();
            }
            catch (Exception ex)
            {
                Debug.LogExceptionInternal(ex);
                moved = false;
            }
            if (!moved || routine.stopped)
            {
                Finish(routine);
                return;
            }
            object current = routine.enumerator.Current;
            routine.waitingOn = null;
            routine.endOfFrame = false;
            routine.resumeTime = 0f;
            routine.yieldFrame = Time.frameCount;
            routine.yieldedAtEnd = s_InEndPhase;
            if (current is WaitForSeconds)
            {
                routine.resumeTime = Time.time + ((WaitForSeconds)current).m_Seconds;
            }
            else if (current is WaitForEndOfFrame)
            {
                routine.endOfFrame = true;
            }
            else if (current is IEnumerator)
            {
                routine.waitingOn = Start(routine.owner, (IEnumerator)current, null);
            }
            else if (current is IEngineAwaitable || current is Coroutine)
            {
                routine.waitingOn = current;
            }
        }

        static void Finish(Routine routine)
        {
            routine.stopped = true;
            routine.handle.m_Done = true;
            s_Routines.Remove(routine);
        }

        static bool Ready(Routine routine, bool endPhase)
        {
            if (routine.endOfFrame)
            {
                return endPhase && (Time.frameCount > routine.yieldFrame || !routine.yieldedAtEnd);
            }
            if (endPhase || Time.frameCount <= routine.yieldFrame || Time.time < routine.resumeTime)
            {
                return false;
            }
            Coroutine inner = routine.waitingOn as Coroutine;
            if (inner != null)
            {
                return inner.m_Done;
            }
            IEngineAwaitable awaitable = routine.waitingOn as IEngineAwaitable;
            return awaitable == null || awaitable.IsDone;
        }

        internal static void Tick(bool endPhase)
        {
            s_InEndPhase = endPhase;
            foreach (Routine routine in s_Routines.ToArray())
            {
                if (routine.stopped)
                {
                    continue;
                }
                if (routine.owner == null || !routine.owner.gameObject.activeInHierarchy)
                {
                    Finish(routine);
                    continue;
                }
                if (Ready(routine, endPhase))
                {
                    Step(routine);
                }
            }
            s_InEndPhase = false;
            if (endPhase)
            {
                return;
            }
            foreach (Invocation invocation in s_Invokes.ToArray())
            {
                if (Time.time < invocation.time)
                {
                    continue;
                }
                s_Invokes.Remove(invocation);
                if (invocation.owner != null)
                {
                    // A method name the owner lacks is skipped silently here, whereas Unity logs
                    // an error that the method couldn't be called.
                    Messages.Send(invocation.owner, invocation.method);
                }
            }
        }

        internal static void Stop(MonoBehaviour owner, string name)
        {
            foreach (Routine routine in s_Routines.ToArray())
            {
                if (ReferenceEquals(routine.owner, owner) && (name == null || routine.name == name))
                {
                    Finish(routine);
                }
            }
        }

        internal static void Invoke(MonoBehaviour owner, string method, float delay)
        {
            s_Invokes.Add(new Invocation { owner = owner, method = method, time = Time.time + delay });
        }

        internal static void ResetState()
        {
            s_Routines.Clear();
            s_Invokes.Clear();
            s_InEndPhase = false;
        }
    }

    // Finds and calls the Unity messages (Awake, Update, OnGUI, ...) a component declares, on any access.
    internal static class Messages
    {
        static readonly Dictionary<string, MethodInfo> s_Cache = new Dictionary<string, MethodInfo>();

        internal static MethodInfo Find(Type type, string name, int argumentCount)
        {
            string key = type.AssemblyQualifiedName + ":" + name + ":" + argumentCount;
            MethodInfo found;
            if (s_Cache.TryGetValue(key, out found))
            {
                return found;
            }
            const BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type t = type; found == null && t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (MethodInfo method in t.GetMethods(flags))
                {
                    if (method.Name == name && method.GetParameters().Length == argumentCount)
                    {
                        found = method;
                        break;
                    }
                }
            }
            s_Cache[key] = found;
            return found;
        }

        internal static bool Has(Component component, string name, int argumentCount = 0)
        {
            return Find(component.GetType(), name, argumentCount) != null;
        }

        internal static bool Send(Component component, string name, params object[] args)
        {
            MethodInfo method = Find(component.GetType(), name, args.Length);
            if (method == null)
            {
                return false;
            }
            try
            {
                method.Invoke(component, args);
            }
            catch (TargetInvocationException ex)
            {
                Debug.LogExceptionInternal(ex.InnerException);
            }
            return true;
        }
    }
}
