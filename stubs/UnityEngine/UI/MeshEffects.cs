// Stand-in for Unity's UnityEngine.UI.BaseMeshEffect, Shadow and Outline (UI module): effects that
// change the mesh of the Graphic on their GameObject at each rebuild. Shadow adds one copy of the
// mesh under it, shifted by effectDistance, in effectColor (its alpha scaled by each vertex's
// alpha); Outline adds four such copies, shifted diagonally by effectDistance.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class BaseMeshEffect : UIBehaviour
    {
        protected override void OnEnable()
        {
            base.OnEnable();
            DirtyGraphic();
        }

        protected override void OnDisable()
        {
            DirtyGraphic();
            base.OnDisable();
        }

        internal void DirtyGraphic()
        {
            Graphic graphic = GetComponent<Graphic>();
            if (graphic != null)
            {
                graphic.SetVerticesDirty();
            }
        }

        internal abstract void ModifyMesh(VertexHelper vh);
    }

    public class Shadow : BaseMeshEffect
    {
        Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
        Vector2 m_EffectDistance = new Vector2(1f, -1f);

        public Color effectColor
        {
            get { return m_EffectColor; }
            set
            {
                m_EffectColor = value;
                DirtyGraphic();
            }
        }

        public Vector2 effectDistance
        {
            get { return m_EffectDistance; }
            set
            {
                m_EffectDistance = value;
                DirtyGraphic();
            }
        }

        internal override void ModifyMesh(VertexHelper vh)
        {
            AddCopiesUnder(vh, new Vector2[] { m_EffectDistance });
        }

        // Rebuilds vh as the shifted, recoloured copies followed by the original mesh on top.
        internal void AddCopiesUnder(VertexHelper vh, Vector2[] offsets)
        {
            List<UIVertex> vertices = new List<UIVertex>(vh.m_Vertices);
            List<int> indices = new List<int>(vh.m_Indices);
            vh.Clear();
            Color32 effect = m_EffectColor;
            foreach (Vector2 offset in offsets)
            {
                int start = vh.currentVertCount;
                foreach (UIVertex vertex in vertices)
                {
                    UIVertex copy = vertex;
                    copy.position += (Vector3)offset;
                    copy.color = new Color32(effect.r, effect.g, effect.b, (byte)(effect.a * vertex.color.a / 255));
                    vh.AddVert(copy);
                }
                foreach (int index in indices)
                {
                    vh.m_Indices.Add(start + index);
                }
            }
            int originalStart = vh.currentVertCount;
            vh.m_Vertices.AddRange(vertices);
            foreach (int index in indices)
            {
                vh.m_Indices.Add(originalStart + index);
            }
        }
    }

    public class Outline : Shadow
    {
        internal override void ModifyMesh(VertexHelper vh)
        {
            Vector2 d = effectDistance;
            AddCopiesUnder(vh, new Vector2[]
            {
                new Vector2(d.x, d.y),
                new Vector2(d.x, -d.y),
                new Vector2(-d.x, d.y),
                new Vector2(-d.x, -d.y)
            });
        }
    }
}
