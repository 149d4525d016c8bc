/*
 * Base for full-screen effects, holding the input and output textures, host camera, shader,
 * material and quality level. Initialize runs CreateResources once and marks the effect
 * initialized only when it succeeds, and UnInitialize destroys the material. The base Draw only
 * checks initialization and the host camera; subclasses call it first and stop when it returns
 * false. Static helpers draw a unit quad for an orthographic projection, or build and draw a grid
 * mesh that spans -1..1.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game.Shading.Runtime
{
    public abstract class PostProcessEffect
    {
        protected int _QualityLevel;
        protected RenderTexture _RTInput;
        protected RenderTexture _RTOutput;
        protected bool _Enabled;
        protected bool _Initialized;
        protected Camera _HostCamera;
        protected RenderTextureFormat _RTFormat = RenderTextureFormat.Default;

        protected Material _ApplyMateral;
        protected Shader _ApplyShader;

        /// <summary>
        /// Maximum shader LOD for each quality level; the index is the level, so levels 0 to 5 map
        /// from 300 down to 50.
        /// </summary>
        private static int[] ShaderLODS = new int[6] { 300, 250, 200, 150, 100, 50 };


        /// <summary>
        /// Positions run 0..1 at z 0.1 with matching texture coordinates, meant for use after
        /// GL.LoadOrtho.
        /// </summary>
        public static void DrawQuad()
        {
            GL.Begin(GL.QUADS);

            GL.TexCoord2(0.0f, 0.0f);
            GL.Vertex3(0.0f, 0.0f, 0.1f);

            GL.TexCoord2(1.0f, 0.0f);
            GL.Vertex3(1.0f, 0.0f, 0.1f);

            GL.TexCoord2(1.0f, 1.0f);
            GL.Vertex3(1.0f, 1.0f, 0.1f);

            GL.TexCoord2(0.0f, 1.0f);
            GL.Vertex3(0.0f, 1.0f, 0.1f);

            GL.End();
        }

        /// <summary>
        /// Builds a grid from -1 to 1 in x and y, with rows running from top to bottom and z set to
        /// 0 on the border and 1 inside; each count must be at least 2 so that count minus 1 is not
        /// zero. A 3x3 grid gives 9 vertices with the centre at (0,0,1), plus 4 quads and 24
        /// indices.
        /// </summary>
        public static Mesh CreateScreenMesh(int VertCountX,int VertCountY)
        {
            int nTotalCount = VertCountX * VertCountY;

            List<Vector3> vertices = new List<Vector3>();
            List<Vector2> uvs = new List<Vector2>();
            List<int> indices = new List<int>();

            for (int j = 0; j < VertCountY; j++)
            {
                for (int i = 0; i < VertCountX; i++)
                {
                    bool bEdge = j == 0 || j == VertCountY - 1 || i == 0 || i == VertCountX - 1;
                    int vertIndex = j * VertCountX + i;

                    vertices.Add(new Vector3((float)i / (float)(VertCountX - 1) * 2.0f-1.0f, (1.0f-(float)j / (float)(VertCountY - 1))*2.0f-1.0f, bEdge?0.0f:1.0f));

                    uvs.Add(new Vector2((float)i / (float)(VertCountX - 1), 1.0f-(float)j / (float)(VertCountY - 1)));
                    
                    // Each vertex from the second row on, except in the last column, closes a quad
                    // with the row above as two triangles; in a 2x2 grid, vertex 2 adds 0,1,2 and
                    // 2,1,3.
                    if (j>0&& i < (VertCountX - 1))
                    {
                        indices.Add(vertIndex - VertCountX); indices.Add(vertIndex - VertCountX + 1); indices.Add(vertIndex);
                        indices.Add(vertIndex); indices.Add(vertIndex - VertCountX + 1); indices.Add(vertIndex + 1);
                    }
                }
            }

            return CreateScreenMesh(vertices.ToArray(),uvs.ToArray(),indices.ToArray());
        }

        public static Mesh CreateScreenMesh(Vector3[] vertices,Vector2[] uvs,int[] indices)
        {
            Mesh objResult = new Mesh() { vertices = vertices, uv = uvs, triangles = indices };
            return objResult;
        }

        public static void DrawScreenMesh(Mesh mesh,Material mat,int pass)
        {
            // The pass is set before the draw, and the identity model matrix leaves vertex
            // positions as built.
            mat.SetPass(pass);
            Graphics.DrawMeshNow(mesh, Matrix4x4.identity);
        }

        public static void Blur()
        {

        }

        public int QualityLevel
        {
            get { return _QualityLevel; }
            set
            {
                // The value is ignored until a shader exists or when it is unchanged, so a level
                // set before CreateResources loads the shader is dropped.
                if (_ApplyShader != null&&_QualityLevel != value)
                {
                    _QualityLevel = value;
                    OnQualityChanged();
                }
            }
        }

        public RenderTexture RTInput
        {
            get { return _RTInput; }
            set
            {
                _RTInput = value;
            }
        }

        public RenderTexture RTOutput
        {
            get { return _RTOutput; }
            set
            {
                _RTOutput = value;
            }
        }

        public bool Enabled
        {
            get { return _Enabled; }
            set { _Enabled = value; }
        }

        public bool Initialized
        {
            get { return _Initialized; }
            set {_Initialized=value; }
        }

        public Camera HostCamera
        {
            get { return _HostCamera; }
            set { _HostCamera = value; }
        }

        public Material MateralApply
        {
            get { return _ApplyMateral; }
            set { _ApplyMateral = value; }
        }

        public Shader ShaderApply
        {
            get { return _ApplyShader; }
            set { _ApplyShader = value; }
        }

        public void Initialize()
        {
            if (_Initialized)
                return;
            // On failure _Initialized stays false, so a later call tries again.
            if (!CreateResources())
                return;
            _Initialized = true;
        }

        public void UnInitialize()
        {
            if (!_Initialized)
                return;
            DestroyResources();
            _Initialized = false;
        }

        public virtual bool Draw()
        {
            if (!_Initialized || _HostCamera == null)
                return false;
            return true;
        }

        protected bool IsShaderSupported()
        {
            return _ApplyShader.isSupported;
        }

        protected virtual bool CreateResources()
        {
            return true;
        }

        protected bool DestroyResources()
        {
            // Unity's object bool conversion also treats an already destroyed material as absent.
            if(_ApplyMateral)
            {
                GameObject.DestroyImmediate(_ApplyMateral);
                _ApplyMateral = null;
            }
            return true;
        }

        protected void OnQualityChanged()
        {
            // The level indexes ShaderLODS directly, so it must lie in 0..5; level 2 gives
            // maximumLOD 200.
            _ApplyShader.maximumLOD = ShaderLODS[_QualityLevel];
            Debug.Log("OnQualityChanged: " + _ApplyShader.name + " : " + _ApplyShader.maximumLOD);
        }
    }
}
