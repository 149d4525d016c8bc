/*
 * Image builders add nothing, since image components already exist on the object.
 */
using UnityEngine;

namespace Game.UI.Builder
{
    public class ImageBuilder : ComponentBuilder
    {
        public override string Type { get { return ComponentBuilder.TYPE_IMAGE; } }

        public override void Build(GameObject go, bool interactable)
        {
        }

    }

    /// <summary>
    /// ScaleImageBuilder differs from ImageBuilder only in the type key it reports.
    /// </summary>
    public class ScaleImageBuilder : ImageBuilder
    {
        public override string Type { get { return ComponentBuilder.TYPE_SCALE_IMAGE; } }
    }
}
