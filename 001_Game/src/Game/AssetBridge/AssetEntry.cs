using System;

namespace Game.AssetBridge
{
    /// <summary>
    /// One entry of an AssetBridge, kept in its serialized entries and handed to AssetBridge.Parse.
    /// </summary>
    [Serializable]
    public class AssetEntry
    {
    }
}
