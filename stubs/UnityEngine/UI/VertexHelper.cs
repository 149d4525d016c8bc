// Stand-in for Unity's UnityEngine.UI.UIVertex and VertexHelper (UI module): the vertices and
// triangle indices a Graphic builds for its mesh.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public struct UIVertex
    {
        public Vector3 position;
        public Vector3 normal;
        public Color32 color;
        public Vector2 uv0;

        /// <summary>
        /// Unity's UIVertex also carries a tangent and further UV channels with default values, but
        /// this stub keeps only position, normal, colour and uv0.
        /// </summary>
        public static UIVertex simpleVert
        {
            get
            {
                UIVertex vertex = new UIVertex();
                vertex.normal = new Vector3(0f, 0f, -1f);
                vertex.color = new Color32(255, 255, 255, 255);
                return vertex;
            }
        }
    }

    public class VertexHelper
    {
        internal readonly List<UIVertex> m_Vertices = new List<UIVertex>();
        internal readonly List<int> m_Indices = new List<int>();

        public int currentVertCount
        {
            get { return m_Vertices.Count; }
        }

        public void Clear()
        {
            m_Vertices.Clear();
            m_Indices.Clear();
        }

        public void AddVert(Vector3 position, Color32 color, Vector2 uv0)
        {
            UIVertex vertex = UIVertex.simpleVert;
            vertex.position = position;
            vertex.color = color;
            vertex.uv0 = uv0;
            m_Vertices.Add(vertex);
        }

        public void AddVert(UIVertex v)
        {
            m_Vertices.Add(v);
        }

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            m_Indices.Add(idx0);
            m_Indices.Add(idx1);
            m_Indices.Add(idx2);
        }

        // Four vertices in order around the quad, as two triangles (0,1,2) and (2,3,0).
        public void AddUIVertexQuad(UIVertex[] verts)
        {
            int start = currentVertCount;
            for (int i = 0; i < 4; i++)
            {
                AddVert(verts[i]);
            }
            AddTriangle(start, start + 1, start + 2);
            AddTriangle(start + 2, start + 3, start);
        }
    }
}
