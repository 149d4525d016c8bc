// Stand-in for Unity's Object.Instantiate (UnityEngine.dll): copies a GameObject hierarchy with its
// components and their serialized fields, references into the original pointing into the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>
    /// Instantiate works in three passes. CloneTree builds an asset-mode copy of the whole
    /// hierarchy, recording each source object, Transform and component against its copy in a map
    /// keyed by reference. CopyFields then fills every copied component except Transforms, with
    /// TryCopy turning a reference to any mapped Object into its copy and leaving other Objects
    /// shared. Last, SceneRegistry makes the tree live and refreshes it. Arrays, Lists and
    /// serializable classes are copied deeply for up to MaxDepth nested levels, all fields for the
    /// engine's types and only the filtered ones for the game's.
    /// </summary>
    internal static class Instantiator
    {
        const BindingFlags FieldFlags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        const int MaxDepth = 10;

        sealed class ReferenceComparer : IEqualityComparer<object>
        {
            public new bool Equals(object x, object y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(object obj)
            {
                return RuntimeHelpers.GetHashCode(obj);
            }
        }

        internal static Object Instantiate(Object original)
        {
            GameObject go = original as GameObject;
            Component component = original as Component;
            if (go == null && component == null)
            {
                return original.CloneForInstantiate();
            }
            GameObject sourceRoot = go ?? component.gameObject;
            Dictionary<object, object> map = new Dictionary<object, object>(new ReferenceComparer());
            GameObject cloneRoot = CloneTree(sourceRoot, null, map);
            cloneRoot.name = sourceRoot.name + "(Clone)";
            if (sourceRoot.transform.m_Parent != null)
            {
                cloneRoot.transform.rotation = sourceRoot.transform.rotation;
                cloneRoot.transform.position = sourceRoot.transform.position;
            }
            foreach (KeyValuePair<object, object> pair in map)
            {
                if (pair.Key is Component && !(pair.Key is Transform))
                {
                    CopyFields(pair.Key, pair.Value, pair.Key.GetType(), map, 0);
                }
            }
            SceneRegistry.MakeLive(cloneRoot);
            SceneRegistry.RefreshSubtree(cloneRoot);
            return go != null ? cloneRoot : (Object)map[component];
        }

        static GameObject CloneTree(GameObject source, GameObject parent, Dictionary<object, object> map)
        {
            GameObject clone = GameObject.CreateAsset(source.name);
            clone.m_ActiveSelf = source.m_ActiveSelf;
            clone.layer = source.layer;
            clone.m_Tag = source.m_Tag;
            map[source] = clone;
            if (source.transform is RectTransform)
            {
                clone.MakeRectTransform();
            }
            if (parent != null)
            {
                clone.transform.m_Parent = parent.transform;
                parent.transform.m_Children.Add(clone.transform);
            }
            clone.transform.CopyLocalFrom(source.transform);
            map[source.transform] = clone.transform;
            foreach (Component component in source.m_Components)
            {
                if (component is Transform)
                {
                    continue;
                }
                Component copy = (Component)Activator.CreateInstance(component.GetType(), true);
                clone.AttachComponent(copy);
                Behaviour behaviour = component as Behaviour;
                if (behaviour != null)
                {
                    ((Behaviour)copy).m_Enabled = behaviour.m_Enabled;
                }
                map[component] = copy;
            }
            foreach (Transform child in source.transform.m_Children)
            {
                CloneTree(child.gameObject, clone, map);
            }
            return clone;
        }

        static bool IsEngineBase(Type type)
        {
            return type == typeof(Object) || type == typeof(Component) || type == typeof(Behaviour)
                || type == typeof(MonoBehaviour) || type == typeof(object);
        }

        // Copies the fields Unity would serialize: for the game's types the public or [SerializeField]
        // ones of serializable types; for the engine's own types all their state.
        static void CopyFields(object source, object target, Type type, Dictionary<object, object> map, int depth)
        {
            for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo field in t.GetFields(FieldFlags))
                {
                    if (field.IsDefined(typeof(NonSerializedAttribute), false) || field.IsLiteral)
                    {
                        continue;
                    }
                    if (!engine && (field.IsInitOnly || !(field.IsPublic || field.IsDefined(typeof(SerializeField), false)) || !IsSerializable(field.FieldType)))
                    {
                        continue;
                    }
                    object copy;
                    if (TryCopy(field.GetValue(source), engine, map, depth, out copy))
                    {
                        field.SetValue(target, copy);
                    }
                }
            }
        }

        static bool IsSerializable(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)
                || typeof(UnityEventBase).IsAssignableFrom(type) || type == typeof(AnimationCurve))
            {
                return true;
            }
            if (typeof(Delegate).IsAssignableFrom(type) || type.IsInterface || type.IsAbstract)
            {
                return false;
            }
            if (type.IsArray)
            {
                return type.GetArrayRank() == 1 && IsSerializable(type.GetElementType());
            }
            if (type.IsGenericType)
            {
                return type.GetGenericTypeDefinition() == typeof(List<>) && IsSerializable(type.GetGenericArguments()[0]);
            }
            return type.IsValueType ? type.Namespace == "UnityEngine" || type.IsSerializable : type.IsSerializable;
        }

        // The game's own serializable structs are copied field by field, so that the references they
        // hold point into the copy too, as Unity serializes them.
        static bool IsGameStruct(Type type)
        {
            return !type.IsPrimitive && !type.IsEnum && !type.IsGenericType && type.IsSerializable
                && type.Assembly != typeof(Object).Assembly && type.Assembly != typeof(object).Assembly;
        }

        static bool TryCopy(object value, bool engine, Dictionary<object, object> map, int depth, out object copy)
        {
            copy = value;
            if (value == null || value is string || (value.GetType().IsValueType && !IsGameStruct(value.GetType())))
            {
                return true;
            }
            object mapped;
            if (value is Object)
            {
                if (map.TryGetValue(value, out mapped))
                {
                    copy = mapped;
                }
                return true;
            }
            if (value is UnityEventBase)
            {
                // Unity's Instantiate keeps a UnityEvent's persistent listeners, since it
                // serializes them; this stub gives the copy a new event with none.
                copy = Activator.CreateInstance(value.GetType(), true);
                return true;
            }
            if (value is Delegate || depth >= MaxDepth)
            {
                return false;
            }
            Type type = value.GetType();
            if (type.IsArray)
            {
                Array source = (Array)value;
                Array array = Array.CreateInstance(type.GetElementType(), source.Length);
                for (int i = 0; i < source.Length; i++)
                {
                    object element;
                    TryCopy(source.GetValue(i), engine, map, depth + 1, out element);
                    array.SetValue(element, i);
                }
                copy = array;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    object element;
                    TryCopy(item, engine, map, depth + 1, out element);
                    list.Add(element);
                }
                copy = list;
                return true;
            }
            if (type.IsSerializable && !type.IsGenericType && type.Assembly != typeof(object).Assembly)
            {
                bool hasDefault = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
                copy = hasDefault ? Activator.CreateInstance(type, true) : FormatterServices.GetUninitializedObject(type);
                CopyFields(value, copy, type, map, depth + 1);
                return true;
            }
            return engine;
        }
    }
}
