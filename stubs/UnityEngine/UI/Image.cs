// Stand-in for Unity's UnityEngine.UI.Image (UI module): a sprite drawn as one quad over the
// rectangle (optionally narrowed to the sprite's aspect), plus the project's non-stock `alpha`
// setter and a protected GetDrawingDimensions that its subclasses call.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        public enum Type
        {
            Simple,
            Sliced,
            Tiled,
            Filled
        }

        Sprite m_Sprite;
        Sprite m_OverrideSprite;
        Type m_Type = Type.Simple;
        bool m_PreserveAspect;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set
            {
                if (m_Sprite == value)
                {
                    return;
                }
                m_Sprite = value;
                SetAllDirty();
            }
        }

        // The sprite drawn: the override when one is set, else sprite.
        public Sprite overrideSprite
        {
            get { return m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; }
            set
            {
                if (m_OverrideSprite == value)
                {
                    return;
                }
                m_OverrideSprite = value;
                SetAllDirty();
            }
        }

        public Type type
        {
            get { return m_Type; }
            set
            {
                if (m_Type == value)
                {
                    return;
                }
                m_Type = value;
                SetVerticesDirty();
            }
        }

        public bool preserveAspect
        {
            get { return m_PreserveAspect; }
            set
            {
                if (m_PreserveAspect == value)
                {
                    return;
                }
                m_PreserveAspect = value;
                SetVerticesDirty();
            }
        }

        // Non-stock: the alpha of color.
        public float alpha
        {
            get { return color.a; }
            set
            {
                Color c = color;
                c.a = value;
                color = c;
            }
        }

        // The drawn rectangle in local space as (xMin, yMin, xMax, yMax). With shouldPreserveAspect
        // and a sprite, the longer side is shortened to the sprite's aspect, keeping the pivot in place.
        protected Vector4 GetDrawingDimensions(bool shouldPreserveAspect)
        {
            Rect r = rectTransform.rect;
            Sprite drawn = overrideSprite;
            if (shouldPreserveAspect && drawn != null && drawn.rect.width > 0f && drawn.rect.height > 0f && r.height > 0f)
            {
                float spriteRatio = drawn.rect.width / drawn.rect.height;
                float rectRatio = r.width / r.height;
                Vector2 pivot = rectTransform.pivot;
                if (spriteRatio > rectRatio)
                {
                    float oldHeight = r.height;
                    r.height = r.width / spriteRatio;
                    r.y += (oldHeight - r.height) * pivot.y;
                }
                else
                {
                    float oldWidth = r.width;
                    r.width = r.height * spriteRatio;
                    r.x += (oldWidth - r.width) * pivot.x;
                }
            }
            return new Vector4(r.xMin, r.yMin, r.xMax, r.yMax);
        }

        // Every type is drawn as Simple here: one quad with the sprite's outer UVs. Without a
        // sprite, the plain quad of Graphic.
        protected override void OnPopulateMesh(VertexHelper toFill)
        {
            Sprite drawn = overrideSprite;
            if (drawn == null)
            {
                base.OnPopulateMesh(toFill);
                return;
            }
            Vector4 v = GetDrawingDimensions(preserveAspect);
            Vector4 uv = Sprites.DataUtility.GetOuterUV(drawn);
            Color32 color32 = color;
            toFill.Clear();
            toFill.AddVert(new Vector3(v.x, v.y), color32, new Vector2(uv.x, uv.y));
            toFill.AddVert(new Vector3(v.x, v.w), color32, new Vector2(uv.x, uv.w));
            toFill.AddVert(new Vector3(v.z, v.w), color32, new Vector2(uv.z, uv.w));
            toFill.AddVert(new Vector3(v.z, v.y), color32, new Vector2(uv.z, uv.y));
            toFill.AddTriangle(0, 1, 2);
            toFill.AddTriangle(2, 3, 0);
        }
    }
}
