// Stand-in for Unity's UnityEngine.Object (UnityEngine.dll): names, instance ids, destroyed objects
// comparing equal to null, Destroy/Instantiate and the Find calls over the live scene.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Instance ids here count up from 1 in creation order for every object, whereas Unity gives
    /// objects created at runtime negative ids.
    /// </summary>
    public class Object
    {
        static int s_NextInstanceId;

        int m_InstanceId;
        string m_Name = "";
        internal bool m_Destroyed;

        public Object()
        {
            m_InstanceId = ++s_NextInstanceId;
        }

        public string name
        {
            get { return GetNameInternal(); }
            set { SetNameInternal(value); }
        }

        public HideFlags hideFlags { get; set; }

        internal virtual string GetNameInternal()
        {
            return m_Name;
        }

        internal virtual void SetNameInternal(string value)
        {
            m_Name = value;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public override bool Equals(object other)
        {
            Object obj = other as Object;
            if (other != null && (object)obj == null)
            {
                return false;
            }
            return CompareObjects(this, obj);
        }

        public override int GetHashCode()
        {
            return m_InstanceId;
        }

        static bool CompareObjects(Object a, Object b)
        {
            bool aNull = (object)a == null || a.m_Destroyed;
            bool bNull = (object)b == null || b.m_Destroyed;
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator ==(Object x, Object y)
        {
            return CompareObjects(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !CompareObjects(x, y);
        }

        public static implicit operator bool(Object exists)
        {
            return !CompareObjects(exists, null);
        }

        public static void Destroy(Object obj)
        {
            if (obj != null)
            {
                SceneRegistry.ScheduleDestroy(obj);
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj != null)
            {
                // Nothing here stops a prefab asset from being destroyed, unlike Unity, which
                // refuses with an error unless allowDestroyingAssets is passed as true.
                SceneRegistry.DestroyNow(obj);
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            // One scene is ever loaded here: every object already lives until it is destroyed.
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            return (T)Instantiator.Instantiate(original);
        }

        internal virtual Object CloneForInstantiate()
        {
            Object clone = (Object)MemberwiseClone();
            clone.m_InstanceId = ++s_NextInstanceId;
            clone.m_Destroyed = false;
            return clone;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            T[] found = FindObjectsOfType<T>();
            return found.Length > 0 ? found[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> result = new List<T>();
            foreach (Object obj in SceneRegistry.FindLive(typeof(T)))
            {
                result.Add((T)obj);
            }
            return result.ToArray();
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            return SceneRegistry.FindLive(type).ToArray();
        }
    }
}
