// Stand-in for Unity's RectTransform (UnityEngine.dll): anchors, pivot, size and anchored position,
// with the rect worked out from the parent's rect and localPosition kept consistent with them.
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        Vector2 m_SizeDelta = new Vector2(100f, 100f);
        Vector2 m_AnchoredPosition;
        float m_LocalZ;

        internal RectTransform()
        {
        }

        public Vector2 anchorMin
        {
            get { return m_AnchorMin; }
            set { m_AnchorMin = value; }
        }

        public Vector2 anchorMax
        {
            get { return m_AnchorMax; }
            set { m_AnchorMax = value; }
        }

        public Vector2 pivot
        {
            get { return m_Pivot; }
            set { m_Pivot = value; }
        }

        public Vector2 sizeDelta
        {
            get { return m_SizeDelta; }
            set { m_SizeDelta = value; }
        }

        public Vector2 anchoredPosition
        {
            get { return m_AnchoredPosition; }
            set { m_AnchoredPosition = value; }
        }

        public Vector2 offsetMin
        {
            get { return m_AnchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot); }
            set
            {
                Vector2 change = value - offsetMin;
                m_SizeDelta -= change;
                m_AnchoredPosition += Vector2.Scale(change, Vector2.one - m_Pivot);
            }
        }

        public Vector2 offsetMax
        {
            get { return m_AnchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot); }
            set
            {
                Vector2 change = value - offsetMax;
                m_SizeDelta += change;
                m_AnchoredPosition += Vector2.Scale(change, m_Pivot);
            }
        }

        Rect ParentRect
        {
            get
            {
                RectTransform parentRect = m_Parent as RectTransform;
                return parentRect != null ? parentRect.rect : new Rect(0f, 0f, 0f, 0f);
            }
        }

        public Rect rect
        {
            get
            {
                Rect parentRect = ParentRect;
                float width = parentRect.width * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x;
                float height = parentRect.height * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y;
                return new Rect(-m_Pivot.x * width, -m_Pivot.y * height, width, height);
            }
        }

        // Where the anchors put the pivot in the parent's space when anchoredPosition is zero.
        Vector2 AnchorReference
        {
            get
            {
                Rect parentRect = ParentRect;
                float x = m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x;
                float y = m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y;
                return new Vector2(parentRect.x + parentRect.width * x, parentRect.y + parentRect.height * y);
            }
        }

        internal override Vector3 GetLocalPosition()
        {
            Vector2 reference = AnchorReference;
            return new Vector3(reference.x + m_AnchoredPosition.x, reference.y + m_AnchoredPosition.y, m_LocalZ);
        }

        internal override void SetLocalPosition(Vector3 value)
        {
            Vector2 reference = AnchorReference;
            m_AnchoredPosition = new Vector2(value.x - reference.x, value.y - reference.y);
            m_LocalZ = value.z;
        }

        /// <summary>
        /// A null array or one shorter than four throws here, where Unity logs an error and returns
        /// without filling it.
        /// </summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            Rect local = rect;
            Matrix4x4 toWorld = localToWorldMatrix;
            fourCornersArray[0] = toWorld.MultiplyPoint(new Vector3(local.x, local.y, 0f));
            fourCornersArray[1] = toWorld.MultiplyPoint(new Vector3(local.x, local.y + local.height, 0f));
            fourCornersArray[2] = toWorld.MultiplyPoint(new Vector3(local.x + local.width, local.y + local.height, 0f));
            fourCornersArray[3] = toWorld.MultiplyPoint(new Vector3(local.x + local.width, local.y, 0f));
        }

        internal override void CopyLocalFrom(Transform source)
        {
            base.CopyLocalFrom(source);
            RectTransform oldRect = source as RectTransform;
            if (oldRect != null)
            {
                m_AnchorMin = oldRect.m_AnchorMin;
                m_AnchorMax = oldRect.m_AnchorMax;
                m_Pivot = oldRect.m_Pivot;
                m_SizeDelta = oldRect.m_SizeDelta;
                m_AnchoredPosition = oldRect.m_AnchoredPosition;
                m_LocalZ = oldRect.m_LocalZ;
            }
        }
    }
}
