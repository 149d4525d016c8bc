/*
 * Relays animation events to code: Unity calls OnEvent or OnRider by name from animation clip
 * events, and each call is passed to whichever delegate is subscribed.
 */
using UnityEngine;

/// <summary>
/// Animation event scripts.
/// </summary>

public class AnimationEvent : MonoBehaviour
{
    public delegate void EventDelegate(string action);

    /// <summary>
    /// Only one subscriber slot per kind is read; when it is null, the event is dropped.
    /// </summary>
    public EventDelegate onEvent = null;
    public RiderEventDelegate onRiderEvent = null;

    public delegate void RiderEventDelegate(int cmd);

    void OnEvent(string action) {
        if (onEvent != null) {
            onEvent(action);
        }
    }

    void OnRider(int cmd) {
        if (onRiderEvent != null) {
            onRiderEvent(cmd);
        }
    }
}
