// Stand-in for Unity's Renderer and its kinds (MeshRenderer, SkinnedMeshRenderer,
// ParticleSystemRenderer, the legacy ParticleRenderer) (UnityEngine.dll): materials,
// shadow and lightmap settings, and world bounds from the mesh and the transform.
namespace UnityEngine
{
    public enum SkinQuality
    {
        Auto = 0,
        Bone1 = 1,
        Bone2 = 2,
        Bone4 = 4
    }

    public class Renderer : Component
    {
        private Material[] m_Materials = new Material[0];
        private Material m_Instance;

        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                if (m_Materials.Length == 0)
                {
                    m_Materials = new Material[1];
                }
                m_Materials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value != null ? (Material[])value.Clone() : new Material[0]; }
        }

        // The first access makes this renderer's own copy of the shared material and uses it from then on.
        public Material material
        {
            get
            {
                Material shared = sharedMaterial;
                if (shared == null || ReferenceEquals(shared, m_Instance))
                {
                    return shared;
                }
                m_Instance = new Material(shared);
                m_Instance.name = shared.name + " (Instance)";
                m_Materials[0] = m_Instance;
                return m_Instance;
            }
        }

        // World-space box around the mesh's bounds; a renderer without a mesh has an empty box at its position.
        public Bounds bounds
        {
            get
            {
                Mesh mesh = BoundsMesh;
                if (mesh == null)
                {
                    return new Bounds(transform.position, Vector3.zero);
                }
                return WorldBounds(mesh.bounds, transform.localToWorldMatrix);
            }
        }

        public bool castShadows { get; set; } = true;

        public bool receiveShadows { get; set; } = true;

        public int lightmapIndex { get; set; } = -1;

        public Vector4 lightmapScaleOffset { get; set; } = new Vector4(1f, 1f, 0f, 0f);

        internal virtual Mesh BoundsMesh
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                return filter != null ? filter.sharedMesh : null;
            }
        }

        // The axis-aligned box around the 8 corners of a local box put through a matrix.
        internal static Bounds WorldBounds(Bounds local, Matrix4x4 matrix)
        {
            Vector3 c = local.center;
            Vector3 e = local.extents;
            Vector3 min = Vector3.zero;
            Vector3 max = Vector3.zero;
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = new Vector3(
                    (i & 1) == 0 ? c.x - e.x : c.x + e.x,
                    (i & 2) == 0 ? c.y - e.y : c.y + e.y,
                    (i & 4) == 0 ? c.z - e.z : c.z + e.z);
                Vector3 p = matrix.MultiplyPoint3x4(corner);
                if (i == 0)
                {
                    min = p;
                    max = p;
                }
                else
                {
                    min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
                    max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
                }
            }
            return new Bounds((min + max) * 0.5f, max - min);
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public bool updateWhenOffscreen { get; set; }

        public SkinQuality quality { get; set; }

        public Mesh sharedMesh { get; set; }

        /// <summary>
        /// Bounds come from the unskinned mesh through this object's transform, unlike Unity, where
        /// skinning can move the bounds with the bones.
        /// </summary>
        internal override Mesh BoundsMesh
        {
            get { return sharedMesh != null ? sharedMesh : base.BoundsMesh; }
        }
    }

    /// <summary>
    /// Bounds here come from a MeshFilter on the same object, or else an empty box at the position,
    /// unlike Unity, which bounds the particles themselves.
    /// </summary>
    public class ParticleSystemRenderer : Renderer
    {
    }

    public class ParticleRenderer : Renderer
    {
    }
}
