// Stand-in for Unity's Mesh and MeshFilter (UnityEngine.dll): vertex, uv and index arrays with the
// bounding box Unity keeps for them; no GPU buffers.
namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] m_Vertices = new Vector3[0];
        private Vector2[] m_Uv = new Vector2[0];
        private int[] m_Triangles = new int[0];

        // Assigning vertices or triangles recalculates the bounds, as Unity does.
        public Vector3[] vertices
        {
            get { return (Vector3[])m_Vertices.Clone(); }
            set
            {
                m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0];
                RecalculateBoundsFromVertices();
            }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])m_Uv.Clone(); }
            set { m_Uv = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
        }

        public int[] triangles
        {
            get { return (int[])m_Triangles.Clone(); }
            set
            {
                m_Triangles = value != null ? (int[])value.Clone() : new int[0];
                RecalculateBoundsFromVertices();
            }
        }

        public Bounds bounds { get; set; }

        public int vertexCount
        {
            get { return m_Vertices.Length; }
        }

        private void RecalculateBoundsFromVertices()
        {
            if (m_Vertices.Length == 0)
            {
                bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Vector3 min = m_Vertices[0];
            Vector3 max = m_Vertices[0];
            for (int i = 1; i < m_Vertices.Length; i++)
            {
                Vector3 v = m_Vertices[i];
                min = new Vector3(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y), Mathf.Min(min.z, v.z));
                max = new Vector3(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y), Mathf.Max(max.z, v.z));
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        // Unity's built-in cube: a unit cube about the origin, 4 vertices and 2 triangles per face.
        internal static Mesh CreateCube()
        {
            // Per face: outward normal n, and u, v across the face with Cross(v, u) == n so that the
            // corners -u-v, -u+v, +u+v, +u-v wind clockwise seen from outside (Unity's front faces).
            Vector3[] faces =
            {
                new Vector3(0, 0, -1), new Vector3(1, 0, 0), new Vector3(0, 1, 0),
                new Vector3(0, 0, 1), new Vector3(-1, 0, 0), new Vector3(0, 1, 0),
                new Vector3(1, 0, 0), new Vector3(0, 0, 1), new Vector3(0, 1, 0),
                new Vector3(-1, 0, 0), new Vector3(0, 0, -1), new Vector3(0, 1, 0),
                new Vector3(0, 1, 0), new Vector3(1, 0, 0), new Vector3(0, 0, 1),
                new Vector3(0, -1, 0), new Vector3(1, 0, 0), new Vector3(0, 0, -1),
            };
            Vector3[] vertices = new Vector3[24];
            Vector2[] uv = new Vector2[24];
            int[] triangles = new int[36];
            for (int f = 0; f < 6; f++)
            {
                Vector3 n = faces[f * 3] * 0.5f;
                Vector3 u = faces[f * 3 + 1] * 0.5f;
                Vector3 v = faces[f * 3 + 2] * 0.5f;
                int b = f * 4;
                vertices[b] = n - u - v;
                vertices[b + 1] = n - u + v;
                vertices[b + 2] = n + u + v;
                vertices[b + 3] = n + u - v;
                uv[b] = new Vector2(0, 0);
                uv[b + 1] = new Vector2(0, 1);
                uv[b + 2] = new Vector2(1, 1);
                uv[b + 3] = new Vector2(1, 0);
                int t = f * 6;
                triangles[t] = b;
                triangles[t + 1] = b + 1;
                triangles[t + 2] = b + 2;
                triangles[t + 3] = b;
                triangles[t + 4] = b + 2;
                triangles[t + 5] = b + 3;
            }
            Mesh mesh = new Mesh();
            mesh.name = "Cube";
            mesh.vertices = vertices;
            mesh.uv = uv;
            mesh.triangles = triangles;
            return mesh;
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }

        // Unity would hand out an instance copy here; the stand-in gives the shared mesh.
        public Mesh mesh
        {
            get { return sharedMesh; }
            set { sharedMesh = value; }
        }
    }
}
