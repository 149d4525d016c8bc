/*
 * Reference-counted render pass that draws one layer of the host camera's view into a downscaled
 * texture, using a replacement shader, then blurs it twice and publishes it with clip-range values
 * as global shader inputs. The static Enable and Disable calls find or add the pass in the
 * camera's pipeline and count requests, removing the pass when the count falls back to zero.
 * CreateCameraRT sets up the offscreen camera, the shader and the culling mask that Update depends
 * on. DestroyCameraRT deactivates that camera and returns the output texture to the pool.
 */
using UnityEngine;

namespace Game.Shading.Runtime
{
    public class NormalDepthRenderPass:RenderPass
    {
        /// <summary>
        /// Number of outstanding enable requests; Enable raises it up to the settings cap, and
        /// Disable lowers it and removes the pass at exactly zero.
        /// </summary>
        public int NormalDepthTotalCount;
        private Shader _normalDepthShader;
        private int _normalDepthCullingMask;

        /// <summary>
        /// Returns false when the feature is off, the camera is null, no pipeline is found, or the
        /// cap is reached; with a cap of 2, a third call returns false and the count stays at 2.
        /// </summary>
        public static bool EnableNormalDepthRenderPassFor(Camera camera)
        {
            if(!NormalDepthRenderPassSettings.Enable)
                return false;
            if (null == camera)
                return false;

            RenderPassPipeline pipeLine = RenderPassPipelineManager.GetPipeline(camera);
            if (pipeLine == null)
                return false;

            NormalDepthRenderPass normalDepthRenderPass = (NormalDepthRenderPass)pipeLine.GetRenderPass(RenderPassID.RPID_NORMALDEPTH);
            if(null!=normalDepthRenderPass)
            {
                if(normalDepthRenderPass.NormalDepthTotalCount>=NormalDepthRenderPassSettings.AllowNormalDepthTotalCount)
                    return false;
            }
            else
            {
                normalDepthRenderPass = new NormalDepthRenderPass();
            }

            // Called even when the pass was already found in the pipeline, so each successful call
            // passes through AddRenderPass once.
            pipeLine.AddRenderPass(RenderPassID.RPID_NORMALDEPTH, normalDepthRenderPass);
            normalDepthRenderPass.NormalDepthTotalCount++;

            return true;
        }

        public static void DisableNormalDepthRenderPassFor(Camera camera)
        {
            if (!NormalDepthRenderPassSettings.Enable)
                return;
            if (null == camera)
                return;

            RenderPassPipeline pipeLine = RenderPassPipelineManager.GetPipeline(camera);
            if (pipeLine == null)
                return;

            NormalDepthRenderPass normalDepthRenderPass = (NormalDepthRenderPass)pipeLine.GetRenderPass(RenderPassID.RPID_NORMALDEPTH);
            if (normalDepthRenderPass == null)
                return;

            // Pairs with the increment in Enable; a Disable without a matching Enable still lowers
            // the count.
            normalDepthRenderPass.NormalDepthTotalCount--;

            if (normalDepthRenderPass.NormalDepthTotalCount == 0)
            {
                pipeLine.RemoveRenderPass(RenderPassID.RPID_NORMALDEPTH);
            }
        }

        public NormalDepthRenderPass()
            : base()
        {
        }

        public override bool Update(uint frameId,ref RenderTexture result)
        {
            if (!base.Update(frameId,ref result))
                return false;

            // Integer division truncates, so a 1920x1080 camera with RTScale 2 gives a 960x540
            // target.
            int nWidth = _HostCamera.pixelWidth / NormalDepthRenderPassSettings.RTScale;
            int nHeight = _HostCamera.pixelHeight / NormalDepthRenderPassSettings.RTScale;

            // The texture published last frame goes back to the pool only now that a new one replaces it.
            if (_RTOutput != null)
                RenderTexture.ReleaseTemporary(_RTOutput);
            _RTOutput = RenderTexture.GetTemporary(nWidth, nHeight, 16, RenderTextureFormat.ARGB32);

            // The copy comes first so that the clip planes, mask and target set after it override
            // the host camera's values.
            _RTCamera.CopyFrom(_HostCamera);
            _RTCamera.nearClipPlane = NormalDepthRenderPassSettings.CameraNearClip;
            _RTCamera.farClipPlane = NormalDepthRenderPassSettings.CameraFarClip;
            _RTCamera.cullingMask = _normalDepthCullingMask;
            _RTCamera.targetTexture = _RTOutput;

            // Objects are drawn with the replacement shader, matched by its "NormalDepth" tag,
            // into _RTOutput.
            _RTCamera.RenderWithShader(_normalDepthShader, "NormalDepth");

            // Detaches the target so the offscreen camera is not left bound to a texture that the
            // next Update releases.
            _RTCamera.targetTexture = null;

            // The scratch texture has no depth buffer because it only receives blits.
            RenderTexture rtBlur = RenderTexture.GetTemporary(nWidth, nHeight, 0, RenderTextureFormat.ARGB32);
            // The two blurs ping-pong through the scratch texture, so the blurred result ends up
            // back in _RTOutput.
            RenderPass.Blur(_RTOutput, rtBlur);
            RenderPass.Blur(rtBlur, _RTOutput);

            Shader.SetGlobalTexture("_GlobalNormalDepthTex",_RTOutput);
            // Packs near, far, far minus near and its reciprocal; near 0.3 and far 100.3 give
            // (0.3, 100.3, 100, 0.01).
            Shader.SetGlobalVector("_NormalDepthCameraParams",new Vector4(NormalDepthRenderPassSettings.CameraNearClip,NormalDepthRenderPassSettings.CameraFarClip,
            NormalDepthRenderPassSettings.CameraFarClip-NormalDepthRenderPassSettings.CameraNearClip,
            1.0f/(NormalDepthRenderPassSettings.CameraFarClip-NormalDepthRenderPassSettings.CameraNearClip)));

            // Only the scratch texture is released here, because _RTOutput stays bound as the
            // global texture until the next Update replaces it.
            RenderTexture.ReleaseTemporary(rtBlur);
            
            return true;
        }

        protected override bool CreateCameraRT()
        {
            if(_RTCamera == null)
            {
                if(_HostCamera == null)
                    return false;

                //Gen RT Camera
                GameObject RTCameraObj = GameObject.Find("NormalDepthCamera");
                // An object with this name that already exists is reused and its Camera taken as
                // is; a newly created one has its camera disabled, so it renders only through the
                // explicit RenderWithShader call.
                if (RTCameraObj == null)
                {
                    RTCameraObj = new GameObject("NormalDepthCamera", typeof(Camera));
                    _RTCamera = RTCameraObj.GetComponent<Camera>();
                    _RTCamera.enabled = false;
                }
                else
                {
                    _RTCamera = RTCameraObj.GetComponent<Camera>();
                }
            }

            // The camera is reactivated each time, since DestroyCameraRT deactivates it instead of
            // destroying it.
            _RTCamera.gameObject.SetActive(true);

            if(_normalDepthShader == null)
            {
                _normalDepthShader = ShaderUtils.ShaderRuntime.loader.Find("MOGO2/Replacement/NormalDepthGeneration");
            }

            // The mask holds only the bit of that one layer, so everything else is culled from
            // this pass.
            _normalDepthCullingMask = 1 << LayerMask.NameToLayer("DistortionLayer");

            return true;
        }

        protected override bool DestroyCameraRT()
        {
            if(_RTCamera!=null)
            {
                _RTCamera.gameObject.SetActive(false);
            }
            if (_RTOutput != null)
            {
                RenderTexture.ReleaseTemporary(_RTOutput);
                // Nulled so that a later Update does not release the same texture again.
                _RTOutput = null;
            }
            return true;
        }

    }
}
