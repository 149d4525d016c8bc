/*
 * Child lookup and visibility for a container; the three lookup methods mirror the static helpers
 * in KComponentUtil, with childPath relative to the container.
 */
using UnityEngine;

namespace Game.UI.UIComponent
{
    public interface IKContainer
    {
        GameObject GetChild(string childPath);

        T GetChildComponent<T>(string childPath) where T : Component;

        T AddChildComponent<T>(string childPath) where T : Component;

        bool Visible { get; set; }
    }
}
