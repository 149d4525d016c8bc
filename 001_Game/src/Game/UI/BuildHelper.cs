/*
 * Marker holding the type, name and param strings that builders read.
 */
using UnityEngine;

namespace Game.UI
{
    public class BuildHelper : MonoBehaviour
    {
        public string type;
        public string name;
        public string param;
    }
}
