using UnityEngine;

namespace Game.Shading.Runtime
{
    public class RenderToTextureRenderPass : RenderPass
    {
        //With _DoubleRT the host camera renders into RTOutput on even frames and into _RTOutput_Other on odd
        //ones, so the passes after this one (DistortionRenderPass) read the other texture: the previous frame.
        public bool _DoubleRT;
        public RenderTexture _RTOutput_Other;

        private int _rttTotalCount;
        private RenderTexture _rtTarget;
        private int _hostCullingMask;

        public static bool EnableRTTRenderPassFor(Camera camera)
        {
            if (null == camera)
                return false;

            RenderPassPipeline pipeLine = RenderPassPipelineManager.GetPipeline(camera);
            if (pipeLine == null)
                return false;

            RenderToTextureRenderPass rttRenderPass = (RenderToTextureRenderPass)pipeLine.GetRenderPass(RenderPassID.RPID_RTT);
            if (rttRenderPass == null)
            {
                rttRenderPass = new RenderToTextureRenderPass();
            }

            pipeLine.AddRenderPass(RenderPassID.RPID_RTT, rttRenderPass);
            rttRenderPass._rttTotalCount++;

            return true;
        }

        public static void DisableRTTRenderPassFor(Camera camera)
        {
            if (null == camera)
                return;

            RenderPassPipeline pipeLine = RenderPassPipelineManager.GetPipeline(camera);
            if (pipeLine == null)
                return;

            RenderToTextureRenderPass rttRenderPass = (RenderToTextureRenderPass)pipeLine.GetRenderPass(RenderPassID.RPID_RTT);
            if (rttRenderPass == null)
                return;

            rttRenderPass._rttTotalCount--;

            if (rttRenderPass._rttTotalCount == 0)
            {
                pipeLine.RemoveRenderPass(RenderPassID.RPID_RTT);
            }
        }

        public RenderToTextureRenderPass()
            : base()
        {
        }

        //before the host camera renders: point it at this frame's texture, without the culled layers
        public override bool Update(uint frameId, ref RenderTexture result)
        {
            if (!base.Update(frameId, ref result))
                return false;

            _rtTarget = (_DoubleRT && frameId % 2 == 1) ? _RTOutput_Other : _RTOutput;

            _hostCullingMask = _HostCamera.cullingMask;
            _HostCamera.cullingMask = _hostCullingMask & _RTCameraLayerMask;
            _HostCamera.targetTexture = _rtTarget;

            result = _rtTarget;
            return true;
        }

        //after the host camera has rendered: give it back its screen and mask, and hand out what it rendered
        public override bool PostRender(ref RenderTexture input)
        {
            if (!_Initialized || _rtTarget == null)
                return false;

            _HostCamera.targetTexture = null;
            _HostCamera.cullingMask = _hostCullingMask;

            input = _rtTarget;
            _rtTarget = null;
            return true;
        }

        protected override bool RecreateRT()
        {
            int nWidth = _HostCamera.pixelWidth;
            int nHeight = _HostCamera.pixelHeight;

            if (_RTOutput == null || _RTOutput.width != nWidth || _RTOutput.height != nHeight)
            {
                RenderTextureFormat format = _RTOutput != null ? _RTOutput.format :
                    (SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.RGB565) ? RenderTextureFormat.RGB565 : RenderTextureFormat.Default);
                if (_RTOutput != null)
                    GameObject.DestroyImmediate(_RTOutput);

                _RTOutput = new RenderTexture(nWidth, nHeight, 16, format);
                _RTOutput.filterMode = FilterMode.Point;
            }

            if (_DoubleRT && (_RTOutput_Other == null || _RTOutput_Other.width != nWidth || _RTOutput_Other.height != nHeight || _RTOutput_Other.format != _RTOutput.format))
            {
                if (_RTOutput_Other != null)
                    GameObject.DestroyImmediate(_RTOutput_Other);

                _RTOutput_Other = new RenderTexture(nWidth, nHeight, 16, _RTOutput.format);
                _RTOutput_Other.filterMode = FilterMode.Point;
            }

            return true;
        }

        protected override bool CreateCameraRT()
        {
            if (_HostCamera == null)
                return false;

            return RecreateRT();
        }

        protected override bool DestroyCameraRT()
        {
            if (_RTOutput != null)
            {
                GameObject.DestroyImmediate(_RTOutput);
                _RTOutput = null;
            }

            if (_RTOutput_Other != null)
            {
                GameObject.DestroyImmediate(_RTOutput_Other);
                _RTOutput_Other = null;
            }

            return true;
        }
    }
}
