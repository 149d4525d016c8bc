// Stand-in for Unity's UnityEngine.UI.Graphic and MaskableGraphic (UI module): colour, raycast
// target and material of a UI element, and its mesh, rebuilt once per frame before the cameras
// render when it was marked dirty (or its rectangle changed), through OnPopulateMesh and the mesh
// effects on its GameObject.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        static Material s_DefaultMaterial;
        static readonly List<Graphic> s_Dirty = new List<Graphic>();
        static readonly List<Graphic> s_Enabled = new List<Graphic>();

        Color m_Color = Color.white;
        bool m_RaycastTarget = true;
        Material m_Material;
        Rect m_BuiltRect;

        // The mesh of the last rebuild (EngineHost.Vertices/Triangles read them).
        internal List<UIVertex> builtVertices = new List<UIVertex>();
        internal List<int> builtIndices = new List<int>();

        static Graphic()
        {
            EngineHost.WillRenderCanvases += RebuildGraphics;
        }

        public virtual Color color
        {
            get { return m_Color; }
            set
            {
                if (m_Color == value)
                {
                    return;
                }
                m_Color = value;
                SetVerticesDirty();
            }
        }

        public virtual bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }

        // The material set on this graphic, else the default UI material that all graphics share.
        public virtual Material material
        {
            get { return m_Material != null ? m_Material : DefaultMaterial; }
            set
            {
                if (m_Material == value)
                {
                    return;
                }
                m_Material = value;
                SetMaterialDirty();
            }
        }

        internal static Material DefaultMaterial
        {
            get
            {
                if (s_DefaultMaterial == null)
                {
                    s_DefaultMaterial = new Material(Shader.Find("UI/Default"));
                    s_DefaultMaterial.name = "Default UI Material";
                }
                return s_DefaultMaterial;
            }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        internal CanvasRenderer canvasRenderer
        {
            get { return GetComponent<CanvasRenderer>(); }
        }

        public virtual void SetAllDirty()
        {
            SetLayoutDirty();
            SetVerticesDirty();
            SetMaterialDirty();
        }

        // There is no layout pass and no separate material upload here: each of these queues the
        // graphic for the next rebuild.
        public virtual void SetLayoutDirty()
        {
            RegisterForRebuild();
        }

        public virtual void SetVerticesDirty()
        {
            RegisterForRebuild();
        }

        public virtual void SetMaterialDirty()
        {
            RegisterForRebuild();
        }

        void RegisterForRebuild()
        {
            if (!s_Dirty.Exists(g => ReferenceEquals(g, this)))
            {
                s_Dirty.Add(this);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!s_Enabled.Exists(g => ReferenceEquals(g, this)))
            {
                s_Enabled.Add(this);
            }
            SetAllDirty();
        }

        protected override void OnDisable()
        {
            s_Enabled.RemoveAll(g => ReferenceEquals(g, this));
            base.OnDisable();
        }

        // The default mesh: the quads OnFillVBO gives, four vertices each.
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            List<UIVertex> vbo = new List<UIVertex>();
            OnFillVBO(vbo);
            vh.Clear();
            UIVertex[] quad = new UIVertex[4];
            for (int i = 0; i + 3 < vbo.Count; i += 4)
            {
                vbo.CopyTo(i, quad, 0, 4);
                vh.AddUIVertexQuad(quad);
            }
        }

        // Unity's older mesh hook (non-stock here; kept because scripts override it): one quad
        // covering the rectangle in the graphic's colour, corners bottom-left, top-left, top-right,
        // bottom-right, UVs 0..1.
        protected virtual void OnFillVBO(List<UIVertex> vbo)
        {
            Rect r = rectTransform.rect;
            AddQuadVertex(vbo, r.xMin, r.yMin, 0f, 0f);
            AddQuadVertex(vbo, r.xMin, r.yMax, 0f, 1f);
            AddQuadVertex(vbo, r.xMax, r.yMax, 1f, 1f);
            AddQuadVertex(vbo, r.xMax, r.yMin, 1f, 0f);
        }

        void AddQuadVertex(List<UIVertex> vbo, float x, float y, float u, float v)
        {
            UIVertex vertex = UIVertex.simpleVert;
            vertex.position = new Vector3(x, y);
            vertex.color = color;
            vertex.uv0 = new Vector2(u, v);
            vbo.Add(vertex);
        }

        // Builds the mesh now: OnPopulateMesh, then each enabled mesh effect on the GameObject.
        internal void Rebuild()
        {
            s_Dirty.RemoveAll(g => ReferenceEquals(g, this));
            m_BuiltRect = rectTransform.rect;
            VertexHelper vh = new VertexHelper();
            OnPopulateMesh(vh);
            foreach (BaseMeshEffect effect in GetComponentsInChildren<BaseMeshEffect>(true))
            {
                if (effect.gameObject == gameObject && effect.IsActive())
                {
                    effect.ModifyMesh(vh);
                }
            }
            builtVertices = new List<UIVertex>(vh.m_Vertices);
            builtIndices = new List<int>(vh.m_Indices);
        }

        // Once a frame before the cameras: a resized graphic dirties its vertices, as Unity's
        // OnRectTransformDimensionsChange does, then every dirty active graphic is rebuilt.
        static void RebuildGraphics()
        {
            s_Enabled.RemoveAll(g => g == null);
            foreach (Graphic graphic in s_Enabled.ToArray())
            {
                Rect rect = graphic.rectTransform.rect;
                if (rect.position != graphic.m_BuiltRect.position || rect.size != graphic.m_BuiltRect.size)
                {
                    graphic.SetVerticesDirty();
                }
            }
            // An inactive graphic leaves the queue; OnEnable dirties it again.
            s_Dirty.RemoveAll(g => g == null || !g.IsActive());
            foreach (Graphic graphic in s_Dirty.ToArray())
            {
                graphic.Rebuild();
            }
        }

        internal static void ResetState()
        {
            s_DefaultMaterial = null;
            s_Dirty.Clear();
            s_Enabled.Clear();
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }
}
