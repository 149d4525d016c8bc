/*
 * Base for render passes, holding input and output textures, an offscreen camera and its layer
 * mask, the host camera and the last frame id. Initialize creates the shared blit material once
 * for all passes, calls CreateCameraRT and marks the pass initialized; UnInitialize calls
 * DestroyCameraRT. Update returns false when the pass is uninitialized or has no host camera, and
 * calls RecreateRT at most once per frame id. PostRender only validates its state and input.
 */
using UnityEngine;

namespace Game.Shading.Runtime
{
    public abstract class RenderPass
    {
        protected RenderTexture _RTInput;
        protected RenderTexture _RTOutput;
        protected Camera _RTCamera;
        protected bool _Enabled;
        protected bool _Initialized;
        protected Camera _HostCamera;
        protected uint _FrameID;
        /// <summary>
        /// -1 sets every bit, so every layer starts in the mask.
        /// </summary>
        protected int _RTCameraLayerMask=-1;

        /// <summary>
        /// Shared by every pass; Blur draws with its pass 2.
        /// </summary>
        public static Material g_BlitMaterial = null;

        protected abstract bool CreateCameraRT();
        protected abstract bool DestroyCameraRT();

        public static void Blur(Texture src, RenderTexture dest)
        {
            Graphics.Blit(src, dest, g_BlitMaterial, 2);
        }
        
        
        protected RenderPass()
        {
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
            get{return _RTOutput;}
            set
            {
                _RTOutput = value;
            }
        }

        public Camera RTCamera
        {
            get { return _RTCamera; }
            set
            {
                _RTCamera = value;
            }
        }

        public int RTCameraLayerMask
        {
            get { return _RTCameraLayerMask; }
            set
            {
                _RTCameraLayerMask = value;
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
            set { _Initialized = value; }
        }

        public Camera HostCamera
        {
            get { return _HostCamera; }
            set { _HostCamera = value; }
        }

        public uint FrameID
        {
            get { return _FrameID; }
            set { _FrameID = value; }
        }

        public void EnableCullingLayer(string layerName)
        {
            // Clears the named layer's bit; for layer 8 this removes 256 from the mask.
            _RTCameraLayerMask &= (~(1<<LayerMask.NameToLayer(layerName)));
        }

        public void DisableCullingLayer(string layerName)
        {
            // Sets the named layer's bit.
            _RTCameraLayerMask |= (1<<LayerMask.NameToLayer(layerName));
        }

        
        public void Initialize()
        {
            if (_Initialized)
                return;

            if (!g_BlitMaterial)
                g_BlitMaterial = new Material(ShaderUtils.ShaderRuntime.loader.Find("Hidden/BlitCopy"));

            // Its result is not checked, so the pass is marked initialized whatever CreateCameraRT
            // returns.
            CreateCameraRT();

            _Initialized = true;
        }

        public void UnInitialize()
        {
            if (!_Initialized)
                return;
            DestroyCameraRT();
            _Initialized = false;
        }

        public virtual bool Update(uint frameId, ref RenderTexture rtResult)
        {
            if (!_Initialized || _HostCamera == null)
                return false;

            // A repeated call in the same frame returns true without calling RecreateRT again.
            if (_FrameID == frameId)
                return true;

            _FrameID = frameId;

            RecreateRT();
            return true;
        }

        public virtual bool PostRender(ref RenderTexture input)
        {
            if (!_Initialized||input == null)
                return false;
            return true;
        }

        protected virtual bool RecreateRT()
        {
            return true;
        }
    }
}
