/*
 * Draws the sprite as one quad that can be shifted by position, stretched about its center by
 * scale and given its own vertex alpha. UpdateImage caches the drawing rectangle in v and the
 * sprite's outer UV in uv, and OnPopulateMesh builds the quad from those cached values, so
 * UpdateImage has to run before each rebuild that should reflect a new size or sprite. Until it
 * runs, v and uv stay zero. Only the Simple image type is drawn this way: in the editor other
 * types log a warning and use the base mesh, and in a player they are switched to Simple.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace Game.UI
{
    public class UVImage : Image
    {
        public Vector4 v = Vector4.zero;
        public Vector4 uv = Vector4.zero;
        public Vector2 position = new Vector2(0, 0);
        public Vector2 scale = new Vector2(1, 1);
        public float alphaUV = 1f;

        /// <summary>
        /// Refreshes the cached rectangle and UV, which GenerateSprite reads but never recomputes.
        /// </summary>
        public void UpdateImage()
        {
            v = GetDrawingDimensions(preserveAspect);
            uv = CalculateUV();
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

        private Vector4 CalculateUV()
        {
            Vector4 outerUV = overrideSprite == null ? Vector4.zero : UnityEngine.Sprites.DataUtility.GetOuterUV(overrideSprite);
            return outerUV;
        }

        private void GenerateSprite(VertexHelper vh, bool preserveAspect)
        {

            Color vertexColor = color;
            // alphaUV replaces the alpha of the Image color, so fading uses this field rather than
            // color.a.
            vertexColor.a = alphaUV;
            Color32 color32 = vertexColor;

            // Half the extra width, pushed out on each side so the quad grows about its center: a
            // 100-wide rect with scale.x 2 gives 50, so x runs from v.x-50 to v.z+50.
            float scaleOffsetX = (scale.x - 1) * (v.z - v.x) / 2;
            float scaleOffsetY = (scale.y - 1) * (v.w - v.y) / 2;

            vh.Clear();
            vh.AddVert(new Vector3(v.x + position.x - scaleOffsetX, (v.y + position.y - scaleOffsetY)),
                color32,
                new Vector2(uv.x, uv.y));

            vh.AddVert(new Vector3(v.x + position.x - scaleOffsetX, v.w + position.y + scaleOffsetY),
                color32,
                new Vector2(uv.x, uv.w));

            vh.AddVert(new Vector3(v.z + position.x + scaleOffsetX, v.w + position.y + scaleOffsetY),
                color32,
                new Vector2(uv.z, uv.w));

            vh.AddVert(new Vector3(v.z + position.x + scaleOffsetX, v.y + position.y - scaleOffsetY),
                color32,
                new Vector2(uv.z, uv.y));

            // Vertices go bottom-left, top-left, top-right, bottom-right, so these two triangles
            // cover the quad.
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }
    }
}
