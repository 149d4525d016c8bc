// Stand-in for Unity's UnityEngine.EventSystems.EventSystem, BaseEventData, PointerEventData and the
// handler interfaces (UI module): the current event system and its selection, with OnSelect and
// OnDeselect sent to the handlers as Unity does. Pointer events reach a handler when the host calls
// it, as the EventSystem would after its raycast.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    public interface ISelectHandler : IEventSystemHandler
    {
        void OnSelect(BaseEventData eventData);
    }

    public interface IDeselectHandler : IEventSystemHandler
    {
        void OnDeselect(BaseEventData eventData);
    }

    public interface ISubmitHandler : IEventSystemHandler
    {
        void OnSubmit(BaseEventData eventData);
    }

    public class BaseEventData
    {
        readonly EventSystem m_EventSystem;

        public BaseEventData(EventSystem eventSystem)
        {
            m_EventSystem = eventSystem;
        }

        public GameObject selectedObject
        {
            get { return m_EventSystem.currentSelectedGameObject; }
            set { m_EventSystem.SetSelectedGameObject(value, this); }
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public InputButton button { get; set; }

        public Vector2 position { get; set; }

        public Vector2 delta { get; set; }

        // Read-only in Unity (it comes from the press raycast); the host sets it here.
        public Camera pressEventCamera { get; set; }

        public bool dragging { get; set; }
    }

    public class EventSystem : UIBehaviour
    {
        // Enabled event systems, in the order they were enabled: the last is current.
        static readonly List<EventSystem> s_Enabled = new List<EventSystem>();

        GameObject m_CurrentSelected;
        bool m_SelectionGuard;

        public static EventSystem current
        {
            get { return s_Enabled.Count > 0 ? s_Enabled[s_Enabled.Count - 1] : null; }
        }

        public GameObject currentSelectedGameObject
        {
            get { return m_CurrentSelected; }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            s_Enabled.Remove(this);
            s_Enabled.Add(this);
        }

        protected override void OnDisable()
        {
            s_Enabled.Remove(this);
            base.OnDisable();
        }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            if (selected == m_CurrentSelected)
            {
                return;
            }
            m_SelectionGuard = true;
            foreach (IDeselectHandler handler in Handlers<IDeselectHandler>(m_CurrentSelected))
            {
                handler.OnDeselect(pointer);
            }
            m_CurrentSelected = selected;
            foreach (ISelectHandler handler in Handlers<ISelectHandler>(m_CurrentSelected))
            {
                handler.OnSelect(pointer);
            }
            m_SelectionGuard = false;
        }

        // The handlers on the object itself that Unity would send an event to: components of
        // an active object, and of behaviours only the enabled ones.
        static List<T> Handlers<T>(GameObject go)
        {
            List<T> result = new List<T>();
            if (go == null || !go.activeInHierarchy)
            {
                return result;
            }
            foreach (T handler in go.GetComponentsInChildren<T>(true))
            {
                Component component = (Component)(object)handler;
                Behaviour behaviour = component as Behaviour;
                if (component.gameObject == go && (behaviour == null || behaviour.enabled))
                {
                    result.Add(handler);
                }
            }
            return result;
        }

        internal static void ResetState()
        {
            s_Enabled.Clear();
        }
    }
}
