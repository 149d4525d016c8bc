// Stand-in for Unity's Camera (UnityEngine.dll): its settings, view and projection matrices and
// screen mapping; rendering runs the camera's messages and image effects (nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        internal static Camera s_Current;

        /// <summary>
        /// Internal fields here, while Unity exposes fieldOfView and depth as public properties.
        /// </summary>
        internal float fieldOfView = 60f;
        internal float depth;
        float m_NearClipPlane = 0.3f;
        float m_FarClipPlane = 1000f;
        int m_CullingMask = -1;

        public float nearClipPlane
        {
            get { return m_NearClipPlane; }
            set { m_NearClipPlane = value; }
        }

        public float farClipPlane
        {
            get { return m_FarClipPlane; }
            set { m_FarClipPlane = value; }
        }

        public int cullingMask
        {
            get { return m_CullingMask; }
            set { m_CullingMask = value; }
        }

        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

        public RenderTexture targetTexture { get; set; }

        public DepthTextureMode depthTextureMode { get; set; }

        /// <summary>
        /// Always false with no setter in this stub, so projection is always perspective; Unity
        /// lets orthographic be set.
        /// </summary>
        public bool orthographic
        {
            get { return false; }
        }

        public bool useOcclusionCulling { get; set; } = true;

        /// <summary>
        /// Whole target or screen size, since there is no viewport rect here; Unity applies the
        /// camera's rect to pixelWidth and pixelHeight.
        /// </summary>
        public int pixelWidth
        {
            get { return targetTexture != null ? targetTexture.width : Screen.width; }
        }

        public int pixelHeight
        {
            get { return targetTexture != null ? targetTexture.height : Screen.height; }
        }

        internal float aspect
        {
            get { return pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight; }
        }

        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                Matrix4x4 cameraToWorld = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);
                return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * cameraToWorld.inverse;
            }
        }

        public Matrix4x4 cameraToWorldMatrix
        {
            get { return worldToCameraMatrix.inverse; }
        }

        public Matrix4x4 projectionMatrix
        {
            get { return Matrix4x4.Perspective(fieldOfView, aspect, m_NearClipPlane, m_FarClipPlane); }
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 view = worldToCameraMatrix.MultiplyPoint(position);
            Vector3 ndc = projectionMatrix.MultiplyPoint(view);
            return new Vector3((ndc.x + 1f) * 0.5f * pixelWidth, (ndc.y + 1f) * 0.5f * pixelHeight, -view.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Matrix4x4 projection = projectionMatrix;
            float ndcX = position.x / pixelWidth * 2f - 1f;
            float ndcY = position.y / pixelHeight * 2f - 1f;
            Vector3 view = new Vector3(ndcX * position.z / projection[0, 0], ndcY * position.z / projection[1, 1], -position.z);
            return cameraToWorldMatrix.MultiplyPoint(view);
        }

        public static Camera main
        {
            get
            {
                foreach (Camera camera in Object.FindObjectsOfType<Camera>())
                {
                    if (camera.enabled && camera.gameObject.m_Tag == "MainCamera")
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        public static Camera current
        {
            get { return s_Current; }
        }

        public static Camera[] allCameras
        {
            get
            {
                List<Camera> cameras = new List<Camera>();
                foreach (Camera camera in Object.FindObjectsOfType<Camera>())
                {
                    if (camera.enabled)
                    {
                        cameras.Add(camera);
                    }
                }
                return cameras.ToArray();
            }
        }

        // Copies the other camera's settings and puts this camera where it is, as Unity does.
        public void CopyFrom(Camera other)
        {
            fieldOfView = other.fieldOfView;
            depth = other.depth;
            m_NearClipPlane = other.m_NearClipPlane;
            m_FarClipPlane = other.m_FarClipPlane;
            m_CullingMask = other.m_CullingMask;
            clearFlags = other.clearFlags;
            targetTexture = other.targetTexture;
            depthTextureMode = other.depthTextureMode;
            useOcclusionCulling = other.useOcclusionCulling;
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
        }

        public void Render()
        {
            EngineLoop.RenderCamera(this, null);
        }

        /// <summary>
        /// The replacement tag is ignored here; Unity uses it to choose which subshaders to
        /// replace.
        /// </summary>
        public void RenderWithShader(Shader shader, string replacementTag)
        {
            EngineLoop.RenderCamera(this, shader);
        }

        internal static void ResetState()
        {
            s_Current = null;
        }
    }
}
