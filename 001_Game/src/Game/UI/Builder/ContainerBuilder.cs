/*
 * Builds a container by walking its direct children first and then adding a KContainer. A child
 * with a BuildHelper is built by the builder that the helper selects. A child without one is built
 * by a builder looked up by its name, or left as is if none matches. The helper is destroyed after
 * use, so a second pass finds no helpers.
 */
using UnityEngine;
using Type = System.Type;

namespace Game.UI.Builder
{
    public class ContainerBuilder : ComponentBuilder
    {
        public override string Type { get { return ComponentBuilder.TYPE_CONTAINER; } }

        public override void Build(GameObject go, bool interactable)
        {
            BuildChildren(go, interactable);
            go.AddComponent<UIComponent.KContainer>();
        }

        /// <summary>
        /// Iterating by index stays valid because only a component is destroyed, not the child
        /// itself, so childCount does not change during the loop.
        /// </summary>
        public virtual void BuildChildren(GameObject parent, bool childInteractable)
        {
            for (int i = 0; i < parent.transform.childCount; ++i)
            {
                GameObject child = parent.transform.GetChild(i).gameObject;

                BuildHelper helper = child.GetComponent<BuildHelper>();

                if (helper != null)
                {
                    BuildChild(child, helper, childInteractable);
                }
                else
                {
                    BuildChild(child, childInteractable);
                }

                // The helper is removed once its data has been used.
                Object.DestroyImmediate(helper);
            }
        }

        private void BuildChild(GameObject child, BuildHelper helper, bool childInteractable)
        {
            ComponentBuilder builder = ComponentBuilder.GetBuilder(helper);

            // Only container builders honor the deferred param; KDeferredContainer is added before
            // Build and keeps the interactable flag.
            if (builder is ContainerBuilder)
            {
                if (HasDeferredParam(helper))
                {
                    ExecuteDeferredParam(child, childInteractable);
                }
                builder.Build(child, childInteractable);
            }
            else
            {
                builder.Build(child, childInteractable);
            }
        }

        private void BuildChild(GameObject child, bool childInteractable)
        {
            // A null builder means the name matched no type, and the child keeps its existing
            // components.
            ComponentBuilder builder = ComponentBuilder.GetBuilder(child.name);
            if (builder != null)
            {
                builder.Build(child, childInteractable);
            }
        }

        /// <summary>
        /// Subclasses can override this; by default it is true for children carrying a
        /// ParticleSystemWrapper.
        /// </summary>
        protected virtual bool IgnoreChild(GameObject child)
        {
            return child.GetComponent<ParticleSystemWrapper>() != null;
        }

        protected bool HasDeferredParam(BuildHelper helper)
        {
            return !string.IsNullOrEmpty(helper.param) && helper.param == ComponentBuilder.JSON_DEFERRED;
        }

        protected void ExecuteDeferredParam(GameObject go, bool childInteractable)
        {
            var comp = go.AddComponent < UIComponent.KDeferredContainer >();
            comp.childInteractable = childInteractable;
        }

    }
}
