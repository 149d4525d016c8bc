/*
 * Passes this object's serialized asset entries to one shared static parser on Awake, and lets
 * tools append entries one by one.
 */
using System;

namespace Game.AssetBridge
{
    using UnityEngine;

    public class AssetBridge : MonoBehaviour
    {
        public static Action<GameObject, AssetEntry[]> Parse;

        [SerializeField]
        public AssetEntry[] entries = new AssetEntry[0];

        protected void Awake()
        {
            if (Parse != null)
            {
                Parse(this.gameObject, this.entries);
            }
        }

        /// <summary>
        /// Grows the array by one per call, copying it each time; for example, two entries become
        /// three and the new one lands at index 2.
        /// </summary>
        public static void AddEntry(AssetBridge bridge, AssetEntry entry)
        {
            Array.Resize(ref bridge.entries, bridge.entries.Length + 1);
            bridge.entries[bridge.entries.Length - 1] = entry;
        }


    }
}
