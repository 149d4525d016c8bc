// Stand-in for Unity's Shader (UnityEngine.dll): Find gives one shader per name; the global shader
// values and the LOD settings are kept and readable back.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        // Unity's "Geometry" queue, the queue of a shader that names none.
        internal const int GeometryQueue = 2000;

        private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, float> s_Floats = new Dictionary<string, float>();
        private static readonly Dictionary<string, Vector4> s_Vectors = new Dictionary<string, Vector4>();
        private static readonly Dictionary<string, Matrix4x4> s_Matrices = new Dictionary<string, Matrix4x4>();
        private static readonly Dictionary<string, Texture> s_Textures = new Dictionary<string, Texture>();

        internal readonly int renderQueue = GeometryQueue;

        private Shader()
        {
            maximumLOD = -1;
        }

        public bool isSupported
        {
            // Always true in this stub; Unity gives false for a shader the graphics hardware
            // cannot run.
            get { return true; }
        }

        // -1: no limit of its own.
        public int maximumLOD { get; set; }

        public static int globalMaximumLOD { get; set; } = int.MaxValue;

        public static Shader Find(string name)
        {
            if (name == null)
            {
                return null;
            }
            Shader shader;
            // Any name gets a shader here, made on the first request and shared after, unlike
            // Unity, whose Find gives null for a name no shader has.
            if (!s_Shaders.TryGetValue(name, out shader) || shader == null)
            {
                shader = new Shader();
                shader.name = name;
                s_Shaders[name] = shader;
            }
            return shader;
        }

        public static void SetGlobalFloat(string name, float value)
        {
            s_Floats[name] = value;
        }

        public static float GetGlobalFloat(string name)
        {
            float value;
            return s_Floats.TryGetValue(name, out value) ? value : 0f;
        }

        public static void SetGlobalVector(string name, Vector4 value)
        {
            s_Vectors[name] = value;
        }

        public static Vector4 GetGlobalVector(string name)
        {
            Vector4 value;
            return s_Vectors.TryGetValue(name, out value) ? value : Vector4.zero;
        }

        public static void SetGlobalColor(string name, Color value)
        {
            s_Vectors[name] = new Vector4(value.r, value.g, value.b, value.a);
        }

        public static Color GetGlobalColor(string name)
        {
            Vector4 v = GetGlobalVector(name);
            return new Color(v.x, v.y, v.z, v.w);
        }

        public static void SetGlobalMatrix(string name, Matrix4x4 value)
        {
            s_Matrices[name] = value;
        }

        public static Matrix4x4 GetGlobalMatrix(string name)
        {
            Matrix4x4 value;
            return s_Matrices.TryGetValue(name, out value) ? value : Matrix4x4.identity;
        }

        public static void SetGlobalTexture(string name, Texture value)
        {
            s_Textures[name] = value;
        }

        public static Texture GetGlobalTexture(string name)
        {
            Texture value;
            return s_Textures.TryGetValue(name, out value) ? value : null;
        }

        internal static void ResetState()
        {
            s_Shaders.Clear();
            s_Floats.Clear();
            s_Vectors.Clear();
            s_Matrices.Clear();
            s_Textures.Clear();
            globalMaximumLOD = int.MaxValue;
        }
    }
}
