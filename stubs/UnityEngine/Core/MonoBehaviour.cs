// Stand-in for Unity's MonoBehaviour (UnityEngine.dll): the base of the scripts, with coroutines
// and Invoke run by the stand-in's frame loop.
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Creating one with new logs nothing in this stub, unlike Unity, which warns that a
    /// MonoBehaviour must be added with AddComponent instead.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        public MonoBehaviour()
        {
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Coroutines.Start(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            return StartCoroutine(methodName, null);
        }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo method = Messages.Find(GetType(), methodName, value == null ? 0 : 1);
            if (method == null && value == null)
            {
                method = Messages.Find(GetType(), methodName, 1);
            }
            if (method == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            object[] args = method.GetParameters().Length == 0 ? new object[0] : new object[] { value };
            IEnumerator routine = (IEnumerator)method.Invoke(this, args);
            return Coroutines.Start(this, routine, methodName);
        }

        public void StopCoroutine(string methodName)
        {
            Coroutines.Stop(this, methodName);
        }

        public void StopAllCoroutines()
        {
            Coroutines.Stop(this, null);
        }

        public void Invoke(string methodName, float time)
        {
            Coroutines.Invoke(this, methodName, time);
        }
    }
}
