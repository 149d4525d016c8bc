// Stand-in for Unity's UnityEngine.UI.GraphicRaycaster (UI module): the component a canvas needs to
// receive pointer events; scripts only switch it on and off. No raycasting is done here.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
    }
}
