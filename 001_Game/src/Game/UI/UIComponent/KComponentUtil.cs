/*
 * Static child lookups relative to a GameObject; each returns null instead of throwing when the
 * path finds no child.
 */
using UnityEngine;

namespace Game.UI.UIComponent
{
    public static class KComponentUtil
    {
        // childPath 为相对 go 的路径, 如 "mask/content"; 没有该子节点时返回 null
        public static GameObject GetChild(GameObject go, string childPath)
        {
            Transform child = go.transform.Find(childPath);
            return child != null ? child.gameObject : null;
        }

        public static T GetChildComponent<T>(GameObject go, string childPath) where T : Component
        {
            GameObject child = GetChild(go, childPath);
            // GetComponent gives null when the child exists but has no T.
            return child != null ? child.GetComponent<T>() : null;
        }

        public static T AddChildComponent<T>(GameObject go, string childPath) where T : Component
        {
            GameObject child = GetChild(go, childPath);
            // Returns null only when the child is missing; the component goes on the child, not on
            // go.
            return child != null ? child.AddComponent<T>() : null;
        }
    }
}
