/*
 * Hands this object and its serialized text to one static handler when the object wakes.
 */
using System;
using UnityEngine;

public class AssetJsonBridge : MonoBehaviour
{
    /// <summary>
    /// Static, so every instance shares one handler; it must be assigned before an instance's
    /// Awake, or nothing is parsed.
    /// </summary>
    public static Action<GameObject, string> ParseJson;

    public string content = string.Empty;

    protected void Awake()
    {
        if (ParseJson != null)
        {
            ParseJson(this.gameObject, this.content);
        }
    }
}
