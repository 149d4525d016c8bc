/*
 * Base MonoBehaviour for UI containers, providing child lookup by path or index, a Visible toggle
 * over activeSelf, a resize that fits the active children, and an IsActive check. A private flag
 * is set in OnEnable and cleared in OnDisable, which lets IsActive tell whether the component is
 * currently enabled. Subclasses that override OnEnable or OnDisable must call the base method to
 * keep that flag correct. Most of the other lifecycle methods are empty virtual hooks for
 * subclasses.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using System;

namespace Game.UI.UIComponent
{
    public class KContainer : MonoBehaviour, IKContainer
    {
        /// <summary>
        /// Not serialized, so it starts false after every load and only the enable and disable
        /// callbacks change it.
        /// </summary>
        [System.NonSerialized]
        private bool m_OnEnableHasBeenCalled = false;

        protected virtual void Awake() { }

        public virtual void OnPointerClick(PointerEventData evtData) { }

        public GameObject GetChild(string childPath)
        {
            return KComponentUtil.GetChild(gameObject, childPath);
        }
        /// <summary>
        /// Looks at direct children only; an index out of range throws from Transform.GetChild.
        /// </summary>
        public GameObject GetChild(int index)
        {
            return gameObject.transform.GetChild(index).gameObject;
        }

        public T GetChildComponent<T>(string childPath) where T : Component
        {
            return KComponentUtil.GetChildComponent<T>(gameObject, childPath);
        }

        public T AddChildComponent<T>(string childPath) where T : Component
        {
            return KComponentUtil.AddChildComponent<T>(gameObject, childPath);
        }

        //重新根据子节点调整自适应大小
        public void RecalculateSize()
        {
            // The needed width is the furthest right edge (x plus width) and the needed height is
            // the furthest bottom edge (height minus y, since children sit at negative y), taken
            // over active children; every child must be a RectTransform. Example with pivot (0,1)
            // and a 100x50 container: a child at (10,-20) sized 100x50 gives 110 by 70, so
            // offsetMax.x grows by 10 and offsetMin.y drops by 20. The container then grows right
            // and down with its top-left corner fixed. With no active children, the target size is
            // 0 by 0.
            RectTransform rt = GetComponent<RectTransform>();
            float maxWidth = 0;
            float maxHeight = 0;
            for (int i = 0; i < transform.childCount; i++)
            {
                RectTransform child = transform.GetChild(i) as RectTransform;
                if (!child.gameObject.activeSelf) continue;

                float x = child.localPosition.x;
                float y = child.localPosition.y;
                
                float width = child.rect.size.x;
                float height = child.rect.size.y;

                if (maxWidth < x + width)
                {
                    maxWidth = x + width;
                }
                if (maxHeight < height - y)
                {
                    maxHeight = height - y;
                }
            }

            rt.offsetMax =new Vector2(rt.offsetMax.x + (1-rt.pivot.x) * (maxWidth - rt.rect.width), rt.offsetMax.y + (1-rt.pivot.y) * (maxHeight - rt.rect.height));
            rt.offsetMin = new Vector2(rt.offsetMin.x + rt.pivot.x * (rt.rect.width - maxWidth), rt.offsetMin.y + rt.pivot.y * (rt.rect.height - maxHeight));
        }

        public virtual bool Visible
        {
            get { return gameObject.activeSelf; }
            set { gameObject.SetActive(value); }
        }

        protected virtual void OnEnable()
        {
            m_OnEnableHasBeenCalled = true;
        }

        protected virtual void Start()
        {
        }
        protected virtual void OnDisable()
        {
            m_OnEnableHasBeenCalled = false;
        }

        protected virtual void OnDestroy() { }

        public virtual bool IsActive()
        {
            // True only when the component is enabled, OnEnable has run since the last OnDisable,
            // and the GameObject is active in the hierarchy.
            return enabled && m_OnEnableHasBeenCalled && gameObject.activeInHierarchy;
        }
        protected virtual void OnRectTransformDimensionsChange()
        {

        }
        protected virtual void OnBeforeTransformParentChanged()
        {

        }
        protected virtual void OnTransformParentChanged()
        {

        }
        protected virtual void OnDidApplyAnimationProperties()
        {

        }
        protected virtual void OnCanvasGroupChanged()
        {

        }

        public bool IsDestroyed()
        {
            // Unity's overloaded equality makes a destroyed object compare equal to null, so this
            // returns true after destruction even though the reference still exists.
            return this == null;
        }
    }

    public class KDeferredContainer : KContainer
    {
        public bool childInteractable;
    }
}
