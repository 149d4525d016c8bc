using System.Collections.Generic;
using UnityEngine;

namespace Game.Shading.Runtime
{
    //Kept on a camera (RenderPassPipelineManager adds it): runs the camera's render passes each frame
    public class RenderPassPipeline : MonoBehaviour
    {
        private SortedDictionary<RenderPassID, RenderPass> _renderPasses = new SortedDictionary<RenderPassID, RenderPass>();
        private uint _frameID;
        private bool _hasPostProcess;

        public bool HasPostProcess
        {
            get { return _hasPostProcess; }
            set { _hasPostProcess = value; }
        }

        public RenderPass GetRenderPass(RenderPassID id)
        {
            RenderPass renderPass;
            _renderPasses.TryGetValue(id, out renderPass);
            return renderPass;
        }

        public void AddRenderPass(RenderPassID id, RenderPass renderPass)
        {
            if (_renderPasses.ContainsKey(id))
                return;

            renderPass.HostCamera = GetComponent<Camera>();
            renderPass.Initialize();
            _renderPasses.Add(id, renderPass);
        }

        public void RemoveRenderPass(RenderPassID id)
        {
            RenderPass renderPass = GetRenderPass(id);
            if (renderPass == null)
                return;

            renderPass.UnInitialize();
            _renderPasses.Remove(id);
        }

        //before the camera renders: every pass in id order
        private void OnPreCull()
        {
            _frameID++;

            RenderTexture result = null;
            foreach (KeyValuePair<RenderPassID, RenderPass> renderPass in _renderPasses)
            {
                renderPass.Value.Update(_frameID, ref result);
            }
        }

        //after the camera has rendered into the RTT pass's texture: post-process it, or copy it, to the screen
        private void OnPostRender()
        {
            RenderPass rttRenderPass = GetRenderPass(RenderPassID.RPID_RTT);
            RenderTexture rt = null;
            if (rttRenderPass == null || !rttRenderPass.PostRender(ref rt))
                return;

            RenderPass postProcessRenderPass = GetRenderPass(RenderPassID.RPID_POSTPROCESS);
            if (_hasPostProcess && postProcessRenderPass != null)
                postProcessRenderPass.PostRender(ref rt);
            else
                Graphics.Blit(rt, (RenderTexture)null);
        }
    }
}
