// Stand-in for Unity's GameObject (UnityEngine.dll): components, activation, layer, tag and the
// scene-wide Find calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps each object's components in a list whose first entry is its Transform, registers
    /// non-asset objects and their components with SceneRegistry, and answers the Find calls by
    /// scanning SceneRegistry's objects for active matches. Asset objects, made by CreateAsset for
    /// Instantiate, stay out of the registry and never count as active in the hierarchy. Adding a
    /// component first adds any missing [RequireComponent] types and, where SceneRegistry asks for
    /// one, swaps the Transform for a RectTransform in the same list slot.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal bool m_IsAsset;
        int m_Layer;
        internal string m_Tag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        internal GameObject(string name, bool asset)
        {
            this.name = name;
            m_IsAsset = asset;
            m_Transform = new Transform();
            AttachComponent(m_Transform);
            if (!asset)
            {
                SceneRegistry.AddGameObject(this);
            }
        }

        internal static GameObject CreateAsset(string name)
        {
            return new GameObject(name, true);
        }

        public Transform transform
        {
            get { return m_Transform; }
        }

        public bool activeSelf
        {
            get { return m_ActiveSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (m_IsAsset || m_Destroyed || !m_ActiveSelf)
                {
                    return false;
                }
                Transform parent = m_Transform.m_Parent;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        public int layer
        {
            get { return m_Layer; }
            set { m_Layer = value; }
        }

        public string tag
        {
            get { return m_Tag; }
            set
            {
                if (!LayerMask.IsTagDefined(value))
                {
                    throw new ArgumentException("Tag: " + value + " is not defined.");
                }
                m_Tag = value;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value)
            {
                return;
            }
            m_ActiveSelf = value;
            SceneRegistry.RefreshSubtree(this);
        }

        public T GetComponent<T>()
        {
            foreach (Component component in m_Components)
            {
                if (component is T)
                {
                    return (T)(object)component;
                }
            }
            return default(T);
        }

        public T GetComponentInChildren<T>()
        {
            T[] found = GetComponentsInChildren<T>(false);
            return found.Length > 0 ? found[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> result = new List<T>();
            CollectInChildren(this, includeInactive, result);
            return result.ToArray();
        }

        static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !go.activeInHierarchy && !(go.m_IsAsset && go.m_ActiveSelf))
            {
                return;
            }
            foreach (Component component in go.m_Components)
            {
                if (component is T)
                {
                    result.Add((T)(object)component);
                }
            }
            foreach (Transform child in go.m_Transform.m_Children)
            {
                CollectInChildren(child.gameObject, includeInactive, result);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform))
            {
                return m_Transform;
            }
            if (componentType == typeof(RectTransform))
            {
                return MakeRectTransform();
            }
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (require.m_Type != null && GetComponentByType(require.m_Type) == null)
                {
                    AddComponent(require.m_Type);
                }
            }
            if (SceneRegistry.NeedsRectTransform(componentType))
            {
                MakeRectTransform();
            }
            Component component = (Component)Activator.CreateInstance(componentType, true);
            AttachComponent(component);
            if (!m_IsAsset)
            {
                SceneRegistry.AddComponent(component);
                SceneRegistry.RefreshComponent(component);
            }
            return component;
        }

        internal Component GetComponentByType(Type type)
        {
            foreach (Component component in m_Components)
            {
                if (type.IsInstanceOfType(component))
                {
                    return component;
                }
            }
            return null;
        }

        internal void AttachComponent(Component component)
        {
            component.m_GameObject = this;
            m_Components.Add(component);
        }

        internal RectTransform MakeRectTransform()
        {
            RectTransform rect = m_Transform as RectTransform;
            if (rect != null)
            {
                return rect;
            }
            rect = new RectTransform();
            rect.TakeOver(m_Transform);
            m_Components[0] = rect;
            m_Transform.m_Destroyed = true;
            if (!m_IsAsset)
            {
                SceneRegistry.ReplaceComponent(m_Transform, rect);
            }
            m_Transform = rect;
            return rect;
        }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string rootName = slash < 0 ? path : path.Substring(0, slash);
                foreach (GameObject root in SceneRegistry.Roots())
                {
                    if (root.name != rootName || !root.activeInHierarchy)
                    {
                        continue;
                    }
                    Transform found = slash < 0 ? root.transform : root.transform.Find(path.Substring(slash + 1));
                    if (found != null && found.gameObject.activeInHierarchy)
                    {
                        return found.gameObject;
                    }
                }
                return null;
            }
            foreach (GameObject go in SceneRegistry.GameObjects())
            {
                if (go.name == name && go.activeInHierarchy)
                {
                    return go;
                }
            }
            return null;
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            GameObject[] found = FindGameObjectsWithTag(tag);
            return found.Length > 0 ? found[0] : null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            if (!LayerMask.IsTagDefined(tag))
            {
                throw new ArgumentException("Tag: " + tag + " is not defined.");
            }
            List<GameObject> result = new List<GameObject>();
            foreach (GameObject go in SceneRegistry.GameObjects())
            {
                if (go.m_Tag == tag && go.activeInHierarchy)
                {
                    result.Add(go);
                }
            }
            return result.ToArray();
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = Mesh.CreateCube();
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            // Unity's CreatePrimitive gives a cube a BoxCollider; this stub gives it a
            // MeshCollider instead.
            go.AddComponent<MeshCollider>();
            return go;
        }
    }
}
