/*
 * Shows only part of the sprite instead of stretching it when the RectTransform is resized. Awake
 * records the starting rect. On each mesh rebuild, the current sizeDelta divided by that rect
 * gives a scale, and the UV range is cut down by the same fraction. Direction decides which edge
 * of the texture stays fixed. The quad is always the full drawing rectangle, so only the texture
 * mapping changes. Non-Simple types are handled as in OnPopulateMesh: a warning and the base mesh
 * in the editor, and a forced switch to Simple in a player.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI
{
    public class UVScaleImage : Image
    {
        #region Fields

        private UVScaleDirection _direction;       
        private Rect _originalRect;

        #endregion

        #region Properties

        /// <summary>
        /// Changing this does not mark the graphic dirty, so the new direction shows on the next
        /// mesh rebuild.
        /// </summary>
        public UVScaleDirection Direction
        {
            get { return _direction; }
            set { _direction = value; }
        }

     
        #endregion

        #region Constructors

        public UVScaleImage() { }

        #endregion



        #region Functions

 

        protected override void Awake()
        {
            base.Awake();
            // Captured once, so every later size is measured against the size at Awake. A zero
            // width or height here makes GetScale divide by zero.
            _originalRect = rectTransform.rect;

           
        }

        private Vector4 CalculateUV()
        {
            var outerUV = overrideSprite == null ? Vector4.zero : UnityEngine.Sprites.DataUtility.GetOuterUV(overrideSprite);
            var scale = GetScale();
            // With scale.x 0.5 and outer UV x 0..1 the offset is 0.5: Backward gives u 0.5..1 and
            // Forward gives u 0..0.5.
            var horizontalOffset = (1 - scale.x) * (outerUV.z - outerUV.x);
            var verticalOffset = (1 - scale.y) * (outerUV.w - outerUV.y);
            switch (_direction)
            {
                case UVScaleDirection.Backward:
                    // Backward raises the minimum corner and keeps the maximum edge fixed.
                    return new Vector4(outerUV.x + horizontalOffset, outerUV.y + verticalOffset, outerUV.z, outerUV.w);
                case UVScaleDirection.Forward:
                    // Forward lowers the maximum corner and keeps the minimum edge fixed.
                    outerUV = new Vector4(outerUV.x, outerUV.y, outerUV.z - horizontalOffset, outerUV.w - verticalOffset);
                    break;
                default:
                    break;
            }
            return outerUV;
        }

        private void GenerateSprite(VertexHelper vh, bool preserveAspect)
        {
            var v = GetDrawingDimensions(preserveAspect);
            var uv = CalculateUV();
            var color32 = color;
            vh.Clear();
            vh.AddVert(new Vector3(v.x, v.y), color32, new Vector2(uv.x, uv.y));
            vh.AddVert(new Vector3(v.x, v.w), color32, new Vector2(uv.x, uv.w));
            vh.AddVert(new Vector3(v.z, v.w), color32, new Vector2(uv.z, uv.w));
            vh.AddVert(new Vector3(v.z, v.y), color32, new Vector2(uv.z, uv.y));

            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        private Vector2 GetScale()
        {
            // A sizeDelta of 50 against an original width of 100 yields 0.5, meaning half the
            // texture is shown.
            return new Vector2(rectTransform.sizeDelta.x / _originalRect.width, rectTransform.sizeDelta.y / _originalRect.height);
        }

        protected override void OnPopulateMesh(VertexHelper toFill)
        {
            if (overrideSprite == null)
            {
                // Sprite is not ready yet.
                base.OnPopulateMesh(toFill);
                return;
            }
            if (type != Type.Simple)
            {
                if (Application.isEditor)
                {
                    Debug.LogWarning("UVScaleImage only support the [Image.Type.Simple] option");
                    base.OnPopulateMesh(toFill);
                    return;
                }
                else
                    type = Type.Simple;
            }
            GenerateSprite(toFill, preserveAspect);
        }

        #endregion

        #region Classes

        /// <summary>
        /// Selects which end of the UV range stays anchored while cropping.
        /// </summary>
        public enum UVScaleDirection
        {
            Backward,
            Forward
        }

        #endregion
    }
}
