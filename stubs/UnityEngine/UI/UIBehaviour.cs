// Stand-in for Unity's UnityEngine.EventSystems.UIBehaviour (UI module): the base of the UI
// components; its message hooks are virtual so that the UI classes and the scripts override them.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        // Called by the engine as Unity messages; the UI classes below put their behaviour here.
        protected virtual void Awake()
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    // Finds a raycast target under a pointer in Unity; no raycasting is done here (the host calls
    // the handlers directly, as the EventSystem would after a hit).
    public abstract class BaseRaycaster : UIBehaviour
    {
    }
}
