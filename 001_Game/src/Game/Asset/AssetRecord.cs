/*
 * Serializable record of per-asset data, keyed by asset name string.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Asset
{
    [Serializable]
    public class AssetRecord
    {
        public Dictionary<string, int> assetMemoryDict;
        public Dictionary<string, List<string>> assetDependenceDict;

        /// <summary>
        /// Both dictionaries are created here, so a freshly constructed record never has null
        /// fields.
        /// </summary>
        public AssetRecord()
        {
            assetMemoryDict = new Dictionary<string, int>();
            assetDependenceDict = new Dictionary<string, List<string>>();
        }
    }
}
