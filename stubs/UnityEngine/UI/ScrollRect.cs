// Stand-in for Unity's UnityEngine.UI.ScrollRect (UI module): a left-button drag moves the content
// by the pointer delta along the allowed axes and sets the velocity; after the drag, LateUpdate
// coasts with inertia (velocity decays by decelerationRate per second and stops below 1), springs
// an Elastic content back into the viewport over about `elasticity` seconds, and keeps a Clamped
// content inside it. The viewport is the ScrollRect's own rectangle; content is expected to be
// its child (unscaled), so view-space offsets are anchoredPosition offsets.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public enum MovementType
        {
            Unrestricted,
            Elastic,
            Clamped
        }

        bool m_Dragging;
        readonly Vector3[] m_Corners = new Vector3[4];

        public RectTransform content { get; set; }

        public bool horizontal { get; set; } = true;

        public bool vertical { get; set; } = true;

        public MovementType movementType { get; set; } = MovementType.Elastic;

        public float elasticity { get; set; } = 0.1f;

        public bool inertia { get; set; } = true;

        public float decelerationRate { get; set; } = 0.135f;

        public Vector2 velocity { get; set; }

        RectTransform viewRect
        {
            get { return (RectTransform)transform; }
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive())
            {
                return;
            }
            velocity = Vector2.zero;
            m_Dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive() || content == null)
            {
                return;
            }
            Vector2 before = content.anchoredPosition;
            SetContentAnchoredPosition(before + eventData.delta);
            if (movementType == MovementType.Clamped)
            {
                Clamp();
            }
            float deltaTime = Time.unscaledDeltaTime;
            if (deltaTime > 0f)
            {
                velocity = (content.anchoredPosition - before) / deltaTime;
            }
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            m_Dragging = false;
        }

        protected virtual void LateUpdate()
        {
            float deltaTime = Time.unscaledDeltaTime;
            if (content == null || m_Dragging || deltaTime <= 0f)
            {
                return;
            }
            Vector2 offset = ContentOffset();
            Vector2 position = content.anchoredPosition;
            Vector2 speed = velocity;
            position.x = Coast(position.x, ref speed.x, offset.x, deltaTime);
            position.y = Coast(position.y, ref speed.y, offset.y, deltaTime);
            velocity = speed;
            SetContentAnchoredPosition(position);
            if (movementType == MovementType.Clamped)
            {
                Clamp();
            }
        }

        protected override void OnDisable()
        {
            m_Dragging = false;
            velocity = Vector2.zero;
            base.OnDisable();
        }

        // One axis after a drag: the new position along it, with speed updated.
        float Coast(float position, ref float speed, float offset, float deltaTime)
        {
            if (movementType == MovementType.Elastic && offset != 0f)
            {
                speed = 0f;
                return position + offset * Mathf.Min(1f, deltaTime / elasticity);
            }
            if (!inertia)
            {
                speed = 0f;
                return position;
            }
            position += speed * deltaTime;
            speed *= (float)Math.Pow(decelerationRate, deltaTime);
            if (Mathf.Abs(speed) < 1f)
            {
                speed = 0f;
            }
            return position;
        }

        // Moves the content back inside the viewport and stops it along the axes it hit.
        void Clamp()
        {
            Vector2 offset = ContentOffset();
            if (offset == Vector2.zero)
            {
                return;
            }
            SetContentAnchoredPosition(content.anchoredPosition + offset);
            Vector2 speed = velocity;
            if (offset.x != 0f)
            {
                speed.x = 0f;
            }
            if (offset.y != 0f)
            {
                speed.y = 0f;
            }
            velocity = speed;
        }

        void SetContentAnchoredPosition(Vector2 position)
        {
            Vector2 current = content.anchoredPosition;
            if (!horizontal)
            {
                position.x = current.x;
            }
            if (!vertical)
            {
                position.y = current.y;
            }
            if (position != current)
            {
                content.anchoredPosition = position;
            }
        }

        // How far the content must move (in view space) for its bounds to cover the viewport; a
        // content smaller than the viewport counts as viewport-sized, grown around its pivot.
        Vector2 ContentOffset()
        {
            Rect view = viewRect.rect;
            content.GetWorldCorners(m_Corners);
            Matrix4x4 toView = viewRect.worldToLocalMatrix;
            Vector2 min = toView.MultiplyPoint3x4(m_Corners[0]);
            Vector2 max = min;
            for (int i = 1; i < 4; i++)
            {
                Vector2 corner = toView.MultiplyPoint3x4(m_Corners[i]);
                min = new Vector2(Mathf.Min(min.x, corner.x), Mathf.Min(min.y, corner.y));
                max = new Vector2(Mathf.Max(max.x, corner.x), Mathf.Max(max.y, corner.y));
            }
            Vector2 pivot = content.pivot;
            return new Vector2(
                AxisOffset(min.x, max.x, view.xMin, view.xMax, pivot.x),
                AxisOffset(min.y, max.y, view.yMin, view.yMax, pivot.y));
        }

        static float AxisOffset(float min, float max, float viewMin, float viewMax, float pivot)
        {
            float extra = (viewMax - viewMin) - (max - min);
            if (extra > 0f)
            {
                min -= extra * pivot;
                max += extra * (1f - pivot);
            }
            // The tolerance keeps rounding in the corner transforms from counting as overshoot.
            if (min > viewMin + 0.001f)
            {
                return viewMin - min;
            }
            if (max < viewMax - 0.001f)
            {
                return viewMax - max;
            }
            return 0f;
        }
    }
}
