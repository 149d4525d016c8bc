// Stand-in for Unity's prefab assets (UnityEngine.dll loads them from the built Resources): reads a
// .prefab file written in the stand-in's own plain XML format into a GameObject asset (outside the
// scene; Object.Instantiate gives a live copy).
//
// Format: one <GameObject> element is the root; each GameObject element holds, in any order:
//   <GameObject name="Canvas" active="true" layer="5" tag="Untagged">
//     <RectTransform anchorMin="0.5,0.5" anchorMax="0.5,0.5" pivot="0.5,0.5"
//                    sizeDelta="720,1440" anchoredPosition="0,0"/>
//     <Component type="UnityEngine.UI.Text" text="OK" fontSize="24"/>
//     <GameObject name="child" ...> ... </GameObject>
//   </GameObject>
// - GameObject: name (required); active (default true), layer (default 0) and tag (default
//   Untagged) are optional. Child GameObject elements become the children, in document order.
// - RectTransform (optional) gives the object a RectTransform; each attribute given (all "x,y")
//   is set, in the order anchorMin, anchorMax, pivot, sizeDelta, anchoredPosition.
// - Component adds the component of the class named by type (full name; looked up in the
//   UnityEngine assembly, then in every loaded assembly). Every other attribute sets the public
//   property or field of that name, in document order, from its text: string, int, float, bool
//   ("true"/"false"), an enum member's name, Vector2 "x,y", Vector3 "x,y,z", Color "r,g,b,a"
//   (numbers in invariant culture, '.' decimal point).
// Only the objects and values the scripts look up are written in the game's prefab files.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace UnityEngine
{
    internal static class PrefabLoader
    {
        private static readonly string[] RectTransformValues = { "anchorMin", "anchorMax", "pivot", "sizeDelta", "anchoredPosition" };

        internal static GameObject Load(string file)
        {
            return Build(XDocument.Load(file).Root, null);
        }

        private static GameObject Build(XElement element, Transform parent)
        {
            GameObject gameObject = GameObject.CreateAsset((string)element.Attribute("name"));
            if (parent != null)
            {
                gameObject.transform.SetParent(parent, false);
            }
            gameObject.layer = (int?)element.Attribute("layer") ?? 0;
            XAttribute tag = element.Attribute("tag");
            if (tag != null)
            {
                gameObject.tag = tag.Value;
            }
            foreach (XElement child in element.Elements())
            {
                switch (child.Name.LocalName)
                {
                    case "RectTransform":
                        RectTransform rectTransform = gameObject.transform as RectTransform;
                        if (rectTransform == null)
                        {
                            rectTransform = gameObject.AddComponent<RectTransform>();
                        }
                        foreach (string member in RectTransformValues)
                        {
                            XAttribute value = child.Attribute(member);
                            if (value != null)
                            {
                                SetMember(rectTransform, member, value.Value);
                            }
                        }
                        break;
                    case "Component":
                        Component component = gameObject.AddComponent(FindType((string)child.Attribute("type")));
                        foreach (XAttribute value in child.Attributes().Where(attribute => attribute.Name != "type"))
                        {
                            SetMember(component, value.Name.LocalName, value.Value);
                        }
                        break;
                    case "GameObject":
                        Build(child, gameObject.transform);
                        break;
                    default:
                        throw new InvalidDataException("Unknown prefab element <" + child.Name + ">");
                }
            }
            gameObject.SetActive((bool?)element.Attribute("active") ?? true);
            return gameObject;
        }

        private static Type FindType(string fullName)
        {
            Type type = typeof(GameObject).Assembly.GetType(fullName);
            if (type == null)
            {
                type = AppDomain.CurrentDomain.GetAssemblies().Select(assembly => assembly.GetType(fullName)).FirstOrDefault(found => found != null);
            }
            if (type == null)
            {
                throw new InvalidDataException("Prefab component type not found: " + fullName);
            }
            return type;
        }

        private static void SetMember(object target, string name, string text)
        {
            PropertyInfo property = target.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            if (property != null)
            {
                property.SetValue(target, Parse(property.PropertyType, text), null);
                return;
            }
            FieldInfo field = target.GetType().GetField(name, BindingFlags.Public | BindingFlags.Instance);
            if (field == null)
            {
                throw new InvalidDataException(target.GetType().FullName + " has no public member " + name);
            }
            field.SetValue(target, Parse(field.FieldType, text));
        }

        private static object Parse(Type type, string text)
        {
            if (type == typeof(string))
            {
                return text;
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, text);
            }
            if (type == typeof(bool))
            {
                return bool.Parse(text);
            }
            if (type == typeof(int))
            {
                return int.Parse(text, CultureInfo.InvariantCulture);
            }
            float[] n = text.Split(',').Select(part => float.Parse(part, CultureInfo.InvariantCulture)).ToArray();
            if (type == typeof(float))
            {
                return n[0];
            }
            if (type == typeof(Vector2))
            {
                return new Vector2(n[0], n[1]);
            }
            if (type == typeof(Vector3))
            {
                return new Vector3(n[0], n[1], n[2]);
            }
            if (type == typeof(Color))
            {
                return new Color(n[0], n[1], n[2], n[3]);
            }
            throw new InvalidDataException("Prefab values of type " + type.FullName + " are not supported");
        }
    }
}
