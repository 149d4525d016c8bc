using System.Collections.Generic;
using UnityEngine;

namespace Game.Shading.Runtime
{
    //Kept on a camera (RenderPassPipelineManager adds it): runs the camera's render passes each frame and
    //hands the last result of their Update chain to the post-process pass or the screen
    public class RenderPassPipeline : MonoBehaviour
    {
        private SortedDictionary<RenderPassID, RenderPass> _renderPasses = new SortedDictionary<RenderPassID, RenderPass>();
        private uint _frameID;
        private bool _hasPostProcess;
        private RenderTexture _result;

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

        //before the camera renders: every pass in id order, each handing its result on to the next
        private void OnPreCull()
        {
            _frameID++;

            RenderTexture result = null;
            foreach (KeyValuePair<RenderPassID, RenderPass> renderPass in _renderPasses)
            {
                renderPass.Value.Update(_frameID, ref result);
            }
            _result = result;
        }

        //after the camera has rendered into the RTT pass's texture and has its screen back: post-process,
        //or copy, to the screen the last result of the passes' Update chain (the RTT pass's texture, or
        //the distortion pass's own one in its Version 0)
        private void OnPostRender()
        {
            RenderPass rttRenderPass = GetRenderPass(RenderPassID.RPID_RTT);
            RenderTexture rt = null;
            if (rttRenderPass == null || !rttRenderPass.PostRender(ref rt))
                return;
            rt = _result;

            RenderPass postProcessRenderPass = GetRenderPass(RenderPassID.RPID_POSTPROCESS);
            if (_hasPostProcess && postProcessRenderPass != null)
                postProcessRenderPass.PostRender(ref rt);
            else
                Graphics.Blit(rt, (RenderTexture)null);
        }
    }
}
