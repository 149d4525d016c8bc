// Stand-in for Unity's Graphics and GL (UnityEngine.dll): nothing is rasterised; each draw sets the
// render target as Unity does and is recorded in EngineHost.Draws; GL keeps its matrix stack and
// hands plugin events to the host.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Graphics
    {
        // The material pass chosen by the last Material.SetPass, used by DrawMeshNow and GL.
        internal static Material s_PassMaterial;
        internal static int s_Pass = -1;

        public static void Blit(Texture source, RenderTexture dest)
        {
            Blit(source, dest, null, -1);
        }

        // Draws a full-screen quad into dest (null: the screen) with source as the material's _MainTex;
        // pass -1 draws all passes.
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1)
        {
            if (mat != null)
            {
                mat.SetTexture("_MainTex", source);
            }
            RenderTexture.active = dest;
            EngineHost.Draws.Add(new EngineHost.DrawCall
            {
                Kind = "Blit",
                Source = source,
                Target = dest,
                Material = mat,
                Pass = pass
            });
        }

        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix)
        {
            EngineHost.Draws.Add(new EngineHost.DrawCall
            {
                Kind = "Mesh",
                Mesh = mesh,
                Target = RenderTexture.active,
                Material = s_PassMaterial,
                Pass = s_Pass
            });
        }

        internal static void ResetState()
        {
            s_PassMaterial = null;
            s_Pass = -1;
        }
    }

    public static class GL
    {
        public const int QUADS = 7;

        private static readonly Stack<Matrix4x4[]> s_MatrixStack = new Stack<Matrix4x4[]>();
        private static readonly List<Vector3> s_Vertices = new List<Vector3>();
        private static readonly List<Vector2> s_TexCoords = new List<Vector2>();
        private static Matrix4x4 s_ModelView = Matrix4x4.identity;
        private static Matrix4x4 s_Projection = Matrix4x4.identity;
        private static Vector2 s_TexCoord;
        private static int s_Mode = -1;

        // Starts a primitive of the given mode (QUADS); its vertices are given until End.
        public static void Begin(int mode)
        {
            s_Mode = mode;
            s_Vertices.Clear();
            s_TexCoords.Clear();
        }

        public static void TexCoord2(float x, float y)
        {
            s_TexCoord = new Vector2(x, y);
        }

        public static void Vertex3(float x, float y, float z)
        {
            s_Vertices.Add(new Vector3(x, y, z));
            s_TexCoords.Add(s_TexCoord);
        }

        public static void End()
        {
            if (s_Mode == -1)
            {
                Debug.LogError("GL.End called without GL.Begin");
                return;
            }
            EngineHost.Draws.Add(new EngineHost.DrawCall
            {
                Kind = "GL",
                Target = RenderTexture.active,
                Material = Graphics.s_PassMaterial,
                Pass = Graphics.s_Pass
            });
            s_Mode = -1;
            s_Vertices.Clear();
            s_TexCoords.Clear();
        }

        // Saves both the modelview and the projection matrix.
        public static void PushMatrix()
        {
            s_MatrixStack.Push(new[] { s_ModelView, s_Projection });
        }

        public static void PopMatrix()
        {
            if (s_MatrixStack.Count == 0)
            {
                Debug.LogError("Matrix stack empty");
                return;
            }
            Matrix4x4[] saved = s_MatrixStack.Pop();
            s_ModelView = saved[0];
            s_Projection = saved[1];
        }

        // (0, 0) bottom left, (1, 1) top right, near -1, far 100.
        public static void LoadOrtho()
        {
            const float near = -1f;
            const float far = 100f;
            Matrix4x4 ortho = Matrix4x4.identity;
            ortho.m00 = 2f;
            ortho.m03 = -1f;
            ortho.m11 = 2f;
            ortho.m13 = -1f;
            ortho.m22 = -2f / (far - near);
            ortho.m23 = -(far + near) / (far - near);
            s_Projection = ortho;
            s_ModelView = Matrix4x4.identity;
        }

        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1f)
        {
            // The stand-in's render targets hold no pixels or depth, so there is nothing to clear.
        }

        // Unity's projection matrices follow the OpenGL convention, which is also the GPU's here.
        public static Matrix4x4 GetGPUProjectionMatrix(Matrix4x4 proj, bool renderIntoTexture)
        {
            return proj;
        }

        public static void IssuePluginEvent(int eventID)
        {
            EngineHost.PluginEvents.Add(eventID);
        }

        internal static void ResetState()
        {
            s_MatrixStack.Clear();
            s_Vertices.Clear();
            s_TexCoords.Clear();
            s_ModelView = Matrix4x4.identity;
            s_Projection = Matrix4x4.identity;
            s_TexCoord = Vector2.zero;
            s_Mode = -1;
        }
    }
}
