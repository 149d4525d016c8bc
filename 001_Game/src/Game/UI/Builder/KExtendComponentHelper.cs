/*
 * On Awake, passes its serialized type and param strings plus its own GameObject to the static
 * awakeFunc callback, but only if one has been assigned.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI.Builder
{
    public class KExtendComponentHelper : MonoBehaviour
    {
        public static Action<string, string, GameObject> awakeFunc = null;

        public string type;

        public string param;

        public void Awake()
        {
            if (awakeFunc != null)
            {
                awakeFunc(type, param, gameObject);
            }
        }
    }
}
