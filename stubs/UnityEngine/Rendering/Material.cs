// Stand-in for Unity's Material (UnityEngine.dll): a store of the shader, the named values, texture
// scale/offset, keywords and render queue a script sets, all readable back.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private readonly Dictionary<string, float> m_Floats;
        private readonly Dictionary<string, Vector4> m_Vectors;
        private readonly Dictionary<string, Matrix4x4> m_Matrices;
        private readonly Dictionary<string, Texture> m_Textures;
        private readonly Dictionary<string, Vector2> m_TextureScales;
        private readonly Dictionary<string, Vector2> m_TextureOffsets;
        private readonly HashSet<string> m_Keywords;
        private int m_RenderQueue = -1;

        public Material(Shader shader)
        {
            this.shader = shader;
            m_Floats = new Dictionary<string, float>();
            m_Vectors = new Dictionary<string, Vector4>();
            m_Matrices = new Dictionary<string, Matrix4x4>();
            m_Textures = new Dictionary<string, Texture>();
            m_TextureScales = new Dictionary<string, Vector2>();
            m_TextureOffsets = new Dictionary<string, Vector2>();
            m_Keywords = new HashSet<string>();
        }

        // A copy of source with all its values (Renderer.material makes its instance with it).
        internal Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            m_Floats = new Dictionary<string, float>(source.m_Floats);
            m_Vectors = new Dictionary<string, Vector4>(source.m_Vectors);
            m_Matrices = new Dictionary<string, Matrix4x4>(source.m_Matrices);
            m_Textures = new Dictionary<string, Texture>(source.m_Textures);
            m_TextureScales = new Dictionary<string, Vector2>(source.m_TextureScales);
            m_TextureOffsets = new Dictionary<string, Vector2>(source.m_TextureOffsets);
            m_Keywords = new HashSet<string>(source.m_Keywords);
            m_RenderQueue = source.m_RenderQueue;
        }

        internal override Object CloneForInstantiate()
        {
            return new Material(this);
        }

        public Shader shader { get; set; }

        // -1 (the default) means the shader's queue, as in Unity.
        public int renderQueue
        {
            get
            {
                if (m_RenderQueue >= 0)
                {
                    return m_RenderQueue;
                }
                return shader != null ? shader.renderQueue : Shader.GeometryQueue;
            }
            set { m_RenderQueue = value; }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public void SetFloat(string name, float value)
        {
            m_Floats[name] = value;
        }

        public float GetFloat(string name)
        {
            float value;
            return m_Floats.TryGetValue(name, out value) ? value : 0f;
        }

        public void SetInt(string name, int value)
        {
            m_Floats[name] = value;
        }

        public int GetInt(string name)
        {
            return (int)GetFloat(name);
        }

        public void SetVector(string name, Vector4 value)
        {
            m_Vectors[name] = value;
        }

        public Vector4 GetVector(string name)
        {
            Vector4 value;
            return m_Vectors.TryGetValue(name, out value) ? value : Vector4.zero;
        }

        public void SetColor(string name, Color value)
        {
            m_Vectors[name] = new Vector4(value.r, value.g, value.b, value.a);
        }

        public Color GetColor(string name)
        {
            Vector4 v = GetVector(name);
            return new Color(v.x, v.y, v.z, v.w);
        }

        public void SetMatrix(string name, Matrix4x4 value)
        {
            m_Matrices[name] = value;
        }

        public Matrix4x4 GetMatrix(string name)
        {
            Matrix4x4 value;
            return m_Matrices.TryGetValue(name, out value) ? value : Matrix4x4.identity;
        }

        public void SetTexture(string name, Texture value)
        {
            m_Textures[name] = value;
        }

        public Texture GetTexture(string name)
        {
            Texture value;
            return m_Textures.TryGetValue(name, out value) ? value : null;
        }

        public void SetTextureScale(string name, Vector2 value)
        {
            m_TextureScales[name] = value;
        }

        public Vector2 GetTextureScale(string name)
        {
            Vector2 value;
            return m_TextureScales.TryGetValue(name, out value) ? value : new Vector2(1f, 1f);
        }

        public void SetTextureOffset(string name, Vector2 value)
        {
            m_TextureOffsets[name] = value;
        }

        public Vector2 GetTextureOffset(string name)
        {
            Vector2 value;
            return m_TextureOffsets.TryGetValue(name, out value) ? value : Vector2.zero;
        }

        public void EnableKeyword(string keyword)
        {
            m_Keywords.Add(keyword);
        }

        public void DisableKeyword(string keyword)
        {
            m_Keywords.Remove(keyword);
        }

        public bool IsKeywordEnabled(string keyword)
        {
            return m_Keywords.Contains(keyword);
        }

        // True when the material holds a value of that name.
        public bool HasProperty(string name)
        {
            return m_Floats.ContainsKey(name) || m_Vectors.ContainsKey(name) || m_Matrices.ContainsKey(name)
                || m_Textures.ContainsKey(name) || m_TextureScales.ContainsKey(name) || m_TextureOffsets.ContainsKey(name);
        }

        // Makes this material's pass the one the next Graphics.DrawMeshNow or GL primitive uses.
        public bool SetPass(int pass)
        {
            Graphics.s_PassMaterial = this;
            Graphics.s_Pass = pass;
            return true;
        }
    }
}
