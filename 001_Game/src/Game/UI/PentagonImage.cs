/*
 * Draws an Image as a pentagon whose five vertex distances are set per vertex.
 * CalculatePositionsAndUVs fills the vertex and UV arrays from the drawn rect and sprite.
 * OnPopulateMesh and SetAllDirty both run it before use. OnPopulateMesh then emits one slice from
 * the center to each pair of neighbouring vertices. SetValues stores a copy of the five scales and
 * marks the graphic dirty, so the mesh is rebuilt.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Sprites;

namespace Game.UI
{
    // 这是一个五边形的 Image，为什么不是 (N 边形的)正多边形 Image 呢？
    // 因为是 N 边形（没有指定边数）的情况下，写起来麻烦得多
    public class PentagonImage : Image
    {
        // 距离图形中心（中心点）的距离计算出来的，范围在 [0 ~ 1] 这个区间
        // 如设置为 float[]{ 1, 1, 1, 1, 1 } 那么 Pentagon 的最外边形状就是 Image 的形状
        // 如设置为 float[]{ 0.5f, 0.5f, 0.5f, 0.5f, 0.5f } 那么 Pentagon 的形状就是 Image 形状的一半
        // 而最里边的形状肯定是一个五角星（因为此时五角星的所有顶点距离中心点的距离是一样的）
        // 在设置 0 ~ 1 区间之外的值必然造成一个非封闭的五边形（奇怪的形状）
        private static readonly float[] _defaultValues = new float[] { 1, 1, 1, 1, 1 };

        // 就是 cos(360/5 * 0), cos(360/5 * 1), cos(360/5 * 2), cos(360/5 * 3), cos(360/5 * 4)
        // 也就是相应的 Sin 和 Cos
        private static readonly float[] _sinAngles = new float[] { Mathf.Sin(0F), Mathf.Sin(72 * Mathf.Deg2Rad), Mathf.Sin(144 * Mathf.Deg2Rad), Mathf.Sin(216 * Mathf.Deg2Rad), Mathf.Sin(288 * Mathf.Deg2Rad) };
        /// <summary>
        /// Vertex 0 sits at angle 0 (sin 0, cos 1), straight above the center; the others follow
        /// every 72 degrees, turning clockwise toward +x.
        /// </summary>
        private static readonly float[] _cosAngles = new float[] { Mathf.Cos(0F), Mathf.Cos(72 * Mathf.Deg2Rad), Mathf.Cos(144 * Mathf.Deg2Rad), Mathf.Cos(216 * Mathf.Deg2Rad), Mathf.Cos(288 * Mathf.Deg2Rad) };

        private Vector2 _centerPosition;
        private Vector2 _centerUV;

        // 5 个顶点的坐标
        private Vector2[] _positions;
        // 5 个顶点对应的纹理坐标
        private Vector2[] _uvs;

        // 默认五角形，所以定点数为 5
        private const int VERTEXES_COUNT = 5;

        /// <summary>
        /// Starts as the shared static defaults; SetValues swaps in a new array, so the defaults
        /// are never written.
        /// </summary>
        private float[] _values = _defaultValues;

        private void CalculatePositionsAndUVs()
        {
            // rect.xy 是左下角的坐标
            // rect.zw 是右上角的坐标
            Vector4 rect = GetDrawingDimensions(preserveAspect);
            // Without a sprite, outerUV is zero, so the center and every vertex UV are (0,0).
            Vector4 outerUV = overrideSprite == null ? Vector4.zero : DataUtility.GetOuterUV(overrideSprite);

            float width = rect.z - rect.x; // 真实的大小
            float height = rect.w - rect.y; // 真实的大小
            float halfWidth = width * 0.5F; // 真实宽度的一半
            float halfHeight = height * 0.5F; // 真实高度的一半

            _centerPosition = new Vector2(rect.x + halfWidth, rect.y + halfHeight); // 中心点位置为左下加宽高的一半

            float uvWidth = outerUV.z - outerUV.x;
            float uvHeight = outerUV.w - outerUV.y;
            float halfUVWidth = uvWidth * 0.5f; // 真实纹理大小的宽度的一半
            float halfUVHeight = uvHeight * 0.5f;// 真实纹理大小的高度的一半

            // 中心点的位置
            _centerUV = new Vector2(outerUV.x + halfUVWidth, outerUV.y + halfUVHeight);

            _positions = new Vector2[VERTEXES_COUNT];
            _uvs = new Vector2[VERTEXES_COUNT];

            for (int i = 0; i < VERTEXES_COUNT; ++i)
            {
                // For a 100x100 rect with value 0.5 at vertex 0, offsetX is 0 and offsetY is
                // 50*0.5*1 = 25.
                float offsetX = halfWidth * _values[i] * _sinAngles[i]; // halfWidth 是真实宽度的一半
                float offsetY = halfHeight * _values[i] * _cosAngles[i]; // halfHeight 是真实高度的一半

                // UV offsets ignore _values, so each UV vertex stays on the full ellipse of the
                // sprite rect.
                float uvOffsetX = halfUVWidth * _sinAngles[i]; // halfUVWidth 是真实纹理大小的宽度的一半
                float uvOffsetY = halfUVHeight * _cosAngles[i]; // halfUVHeight 是真实纹理大小的高度的一半

                _positions[i] = new Vector2(_centerPosition.x + offsetX, _centerPosition.y + offsetY);
                _uvs[i] = new Vector2(_centerUV.x + uvOffsetX, _centerUV.y + uvOffsetY);
            }
        }

        // 得到 Image 上的各个顶点的坐标
        public Vector2[] GetVertexPostions()
        {
            // Returns the array from the last calculation; it is null until one has run.
            return _positions;
        }

        // 构建此 Image 的网格
        protected override void OnPopulateMesh(VertexHelper toFill)
        {
            CalculatePositionsAndUVs();
            UIVertex vertex = UIVertex.simpleVert;
            vertex.color = color;

            Color32 colors = color; // 色值

            toFill.Clear();
            // 一个五边形就是五个三角形
            for (int i = 0; i < VERTEXES_COUNT; ++i)
            {
                // quad 顾名思义是指“四边形”。
                // 为什么需要 4 个 Vector3 呢，因为 4 个位置刚好形成一个四边形
                Vector3[] quadPositions = new Vector3[] { _centerPosition, _positions[i], _positions[(i + 1) % VERTEXES_COUNT], _centerPosition };
                // The modulo closes the shape, pairing vertex 4 with vertex 0.
                Vector3[] quadUVs = new Vector3[] { _centerUV, _uvs[i], _uvs[(i + 1) % VERTEXES_COUNT], _centerUV };

                // 每次添加四个点（2个直角三角形，一个三角形的面积）
                AddQuad(toFill, quadPositions, colors, quadUVs);
            }
        }

        // 绘制四边形。
        private static void AddQuad(VertexHelper vertexHelper, Vector3[] quadPositions, Color32 color, Vector3[] quadUVs)
        {
            // 目前顶点数的大小
            int startIndex = vertexHelper.currentVertCount;

            // 创造4个UIVertex
            for (int lookupIndex = 0; lookupIndex < 4; ++lookupIndex)
            {
                // 添加一个顶点
                vertexHelper.AddVert(quadPositions[lookupIndex], color, quadUVs[lookupIndex]);
            }

            // 绘制两个三角形 
            vertexHelper.AddTriangle(startIndex, startIndex + 1, startIndex + 2);
            // This triangle uses two center vertices, so the first triangle gives each slice its
            // visible area.
            vertexHelper.AddTriangle(startIndex + 2, startIndex + 3, startIndex);
        }

        public override void SetAllDirty()
        {
            // Positions are refreshed before the base class marks the graphic dirty, so
            // GetVertexPostions is current right after a change.
            CalculatePositionsAndUVs();
            base.SetAllDirty();
        }

        // 实现者不用担心值合法性
        public void SetValues(float[] values)
        {
            // Anything other than exactly five values throws; the array is copied, so later edits
            // by the caller do not change the shape.
            if (values.Length != VERTEXES_COUNT)
            {
                throw new Exception("The vertexes count of Pentagon must be 5");
            }

            _values = new float[] { values[0], values[1], values[2], values[3], values[4] };

            SetAllDirty();
        }

        // 实现者不用担心值合法性
        public void SetValues(float v0, float v1, float v2, float v3, float v4)
        {
            // Packs the five scalars into an array and validates them through the array overload.
            SetValues(new float[] { v0, v1, v2, v3, v4 });
        }
    }
}
