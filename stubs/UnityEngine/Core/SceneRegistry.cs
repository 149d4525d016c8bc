// Stand-in for the Unity player's scene bookkeeping (UnityEngine.dll): the live GameObjects and
// components, activation (Awake, OnEnable, OnDisable), Start, and destruction at the end of a frame.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    internal static class SceneRegistry
    {
        static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        static readonly List<Component> s_Components = new List<Component>();
        static readonly List<Behaviour> s_PendingStart = new List<Behaviour>();
        static readonly List<Object> s_PendingDestroy = new List<Object>();

        internal static void AddGameObject(GameObject go)
        {
            s_GameObjects.Add(go);
            foreach (Component component in go.m_Components)
            {
                s_Components.Add(component);
            }
        }

        internal static void AddComponent(Component component)
        {
            s_Components.Add(component);
        }

        internal static void ReplaceComponent(Component old, Component replacement)
        {
            int index = s_Components.IndexOf(old);
            if (index >= 0)
            {
                s_Components[index] = replacement;
            }
        }

        internal static GameObject[] GameObjects()
        {
            return s_GameObjects.ToArray();
        }

        internal static Component[] Components()
        {
            return s_Components.ToArray();
        }

        internal static List<GameObject> Roots()
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (GameObject go in s_GameObjects)
            {
                if (go.transform.m_Parent == null)
                {
                    roots.Add(go);
                }
            }
            return roots;
        }

        internal static List<Object> FindLive(Type type)
        {
            List<Object> result = new List<Object>();
            if (type.IsAssignableFrom(typeof(GameObject)))
            {
                foreach (GameObject go in s_GameObjects)
                {
                    if (go.activeInHierarchy)
                    {
                        result.Add(go);
                    }
                }
            }
            foreach (Component component in s_Components)
            {
                if (type.IsInstanceOfType(component) && component.m_GameObject.activeInHierarchy)
                {
                    result.Add(component);
                }
            }
            return result;
        }

        internal static bool NeedsRectTransform(Type type)
        {
            return typeof(UIBehaviour).IsAssignableFrom(type) || typeof(Canvas).IsAssignableFrom(type)
                || typeof(CanvasRenderer).IsAssignableFrom(type);
        }

        // Takes a live GameObject and its children out of the scene (parented under a prefab asset).
        internal static void MakeAsset(GameObject go)
        {
            go.m_IsAsset = true;
            s_GameObjects.Remove(go);
            foreach (Component component in go.m_Components)
            {
                s_Components.Remove(component);
            }
            foreach (Transform child in go.transform.m_Children)
            {
                MakeAsset(child.gameObject);
            }
        }

        // Puts a GameObject built outside the scene (an Instantiate copy) into it, children included.
        internal static void MakeLive(GameObject go)
        {
            go.m_IsAsset = false;
            AddGameObject(go);
            foreach (Transform child in go.transform.m_Children)
            {
                MakeLive(child.gameObject);
            }
        }

        internal static void RefreshSubtree(GameObject go)
        {
            if (go.m_IsAsset || go.m_Destroyed)
            {
                return;
            }
            foreach (Component component in go.m_Components.ToArray())
            {
                RefreshComponent(component);
            }
            foreach (Transform child in go.transform.m_Children.ToArray())
            {
                RefreshSubtree(child.gameObject);
            }
        }

        internal static void RefreshComponent(Component component)
        {
            if (component.m_Destroyed || component.m_GameObject.m_IsAsset)
            {
                return;
            }
            if (!component.m_Awoken && component.m_GameObject.activeInHierarchy)
            {
                component.m_Awoken = true;
                Behaviour behaviour = component as Behaviour;
                if (behaviour != null && Messages.Has(component, "Start"))
                {
                    s_PendingStart.Add(behaviour);
                }
                Messages.Send(component, "Awake");
                if (component.m_Destroyed)
                {
                    return;
                }
            }
            Behaviour target = component as Behaviour;
            if (target == null)
            {
                return;
            }
            bool enable = target.m_Awoken && target.isActiveAndEnabled;
            if (enable == target.m_EnabledState)
            {
                return;
            }
            target.m_EnabledState = enable;
            Messages.Send(target, enable ? "OnEnable" : "OnDisable");
            MonoBehaviour script = target as MonoBehaviour;
            if (!enable && script != null && !script.m_GameObject.activeInHierarchy)
            {
                Coroutines.Stop(script, null);
            }
        }

        internal static void RunStarts()
        {
            while (true)
            {
                Behaviour ready = null;
                foreach (Behaviour behaviour in s_PendingStart)
                {
                    if (behaviour.m_Destroyed || behaviour.m_EnabledState)
                    {
                        ready = behaviour;
                        break;
                    }
                }
                if (ready == null)
                {
                    return;
                }
                s_PendingStart.Remove(ready);
                if (!ready.m_Destroyed)
                {
                    Messages.Send(ready, "Start");
                }
            }
        }

        internal static void ScheduleDestroy(Object obj)
        {
            if (!s_PendingDestroy.Contains(obj))
            {
                s_PendingDestroy.Add(obj);
            }
        }

        internal static void ProcessPendingDestroys()
        {
            Object[] pending = s_PendingDestroy.ToArray();
            s_PendingDestroy.Clear();
            foreach (Object obj in pending)
            {
                DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed)
            {
                return;
            }
            GameObject go = obj as GameObject;
            Component component = obj as Component;
            if (go != null)
            {
                DestroyGameObject(go);
            }
            else if (component is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (component != null)
            {
                SendDestroyMessages(component);
                component.m_GameObject.m_Components.Remove(component);
                s_Components.Remove(component);
                component.m_Destroyed = true;
            }
            else
            {
                obj.m_Destroyed = true;
            }
        }

        static void SendDestroyMessages(Component component)
        {
            Behaviour behaviour = component as Behaviour;
            if (behaviour != null && behaviour.m_EnabledState)
            {
                behaviour.m_EnabledState = false;
                Messages.Send(behaviour, "OnDisable");
            }
            if (component.m_Awoken)
            {
                Messages.Send(component, "OnDestroy");
            }
            MonoBehaviour script = component as MonoBehaviour;
            if (script != null)
            {
                Coroutines.Stop(script, null);
            }
        }

        static void CollectTree(GameObject go, List<GameObject> result)
        {
            result.Add(go);
            foreach (Transform child in go.transform.m_Children)
            {
                CollectTree(child.gameObject, result);
            }
        }

        static void DestroyGameObject(GameObject go)
        {
            List<GameObject> tree = new List<GameObject>();
            CollectTree(go, tree);
            foreach (GameObject member in tree)
            {
                foreach (Component component in member.m_Components.ToArray())
                {
                    SendDestroyMessages(component);
                }
            }
            Transform parent = go.transform.m_Parent;
            if (parent != null)
            {
                parent.m_Children.Remove(go.transform);
                go.transform.m_Parent = null;
            }
            foreach (GameObject member in tree)
            {
                s_GameObjects.Remove(member);
                foreach (Component component in member.m_Components)
                {
                    s_Components.Remove(component);
                    component.m_Destroyed = true;
                }
                member.m_Destroyed = true;
            }
        }

        internal static void DestroyAll()
        {
            foreach (GameObject root in Roots())
            {
                DestroyNow(root);
            }
        }

        internal static void ResetState()
        {
            s_GameObjects.Clear();
            s_Components.Clear();
            s_PendingStart.Clear();
            s_PendingDestroy.Clear();
        }
    }
}
