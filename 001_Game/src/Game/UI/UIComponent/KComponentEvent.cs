/*
 * Named concrete subclasses of UnityEvent that take zero, one or two arguments.
 */
using UnityEngine.Events;

namespace Game.UI.UIComponent
{
    public class KComponentEvent : UnityEvent
    {
    }

    public class KComponentEvent<T> : UnityEvent<T>
    {
    }

    public class KComponentEvent<T, U> : UnityEvent<T, U>
    {
    }
}
