/*
 * Holds post-process effects and runs them as a chain, in ascending ID order, over the texture
 * handed to PostRender, ending at the null target. Enabling first requires the render-to-texture
 * pass to be enabled, then counts requests and flags the pipeline as having post-processing.
 * Disabling lowers the count, removes the pass at zero and always releases one render-to-texture
 * request. Removing the last effect disables the pass for its host camera.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Game.Shading.Runtime
{
    public static class PostProcessRenderPassSettings
    {
        public static bool Enable = true;
    }

    public class PostProcessRenderPass:RenderPass
    {
        /// <summary>
        /// Outstanding enable requests; the pass is removed from the pipeline when this reaches
        /// zero.
        /// </summary>
        private int _postProcessTotalCount=0;
        /// <summary>
        /// Sorted by numeric ID, so effects always run in ascending ID order.
        /// </summary>
        private SortedDictionary<int,PostProcessEffect> _postEffects = new SortedDictionary<int,PostProcessEffect>();

        public static bool EnablePostProcessRenderPassFor(Camera camera)
        {
            if (!PostProcessRenderPassSettings.Enable)
                return false;
            if (null == camera)
                return false;

            RenderPassPipeline pipeLine = RenderPassPipelineManager.GetPipeline(camera);
            if (pipeLine == null) 
                return false;

            // The render-to-texture pass is enabled first; when that fails, nothing in this
            // pipeline changes.
            if (!RenderToTextureRenderPass.EnableRTTRenderPassFor(camera))
                return false;
            
            RenderToTextureRenderPass renderTextureRenderPass = (RenderToTextureRenderPass)pipeLine.GetRenderPass(RenderPassID.RPID_RTT);
            if (renderTextureRenderPass == null)
                return false;

            PostProcessRenderPass postProcessRenderPass = (PostProcessRenderPass)pipeLine.GetRenderPass(RenderPassID.RPID_POSTPROCESS);
            if (postProcessRenderPass == null)
            {
                postProcessRenderPass = new PostProcessRenderPass();
            }

            pipeLine.AddRenderPass(RenderPassID.RPID_POSTPROCESS, postProcessRenderPass);
            postProcessRenderPass._postProcessTotalCount++;
            pipeLine.HasPostProcess = true;

            if(Application.isEditor)
            {
                Debug.Log("EnablePostProcessRenderPassFor : " + camera.name);
            }

            return true;
        }

        public static void DisablePostProcessRenderPassFor(Camera camera)
        {
            if (!PostProcessRenderPassSettings.Enable)
                return;
            if (null == camera)
                return;

            RenderPassPipeline pipeLine = RenderPassPipelineManager.GetPipeline(camera);
            if (pipeLine == null)
                return;

            PostProcessRenderPass postProcessRenderPass = (PostProcessRenderPass)pipeLine.GetRenderPass(RenderPassID.RPID_POSTPROCESS);
            if (postProcessRenderPass == null)
                return;

            postProcessRenderPass._postProcessTotalCount--;

            if(postProcessRenderPass._postProcessTotalCount == 0)
            {
                pipeLine.RemoveRenderPass(RenderPassID.RPID_POSTPROCESS);
                pipeLine.HasPostProcess = false;
            }

            // Runs on every Disable call, pairing with the render-to-texture enable made by each
            // Enable call.
            RenderToTextureRenderPass.DisableRTTRenderPassFor(camera);

            if (Application.isEditor)
            {
                Debug.Log("DisablePostProcessRenderPassFor : " + camera.name);
            }
        }

        public PostProcessRenderPass() : base()
        {
        }

        public bool AddPostEffects(PostProcessEffectID index, PostProcessEffect effect)
        {
            // A duplicate ID returns false without initializing the new effect.
            if (_postEffects.ContainsKey((int)index))
                return false;
            effect.Initialize();
            // The host camera is copied once, when the effect is added, and set only after
            // Initialize.
            effect.HostCamera = _HostCamera;
            _postEffects.Add((int)index, effect);
            return true;
        }

        public bool RemovePostEffects(PostProcessEffectID index)
        {
            if (!_postEffects.ContainsKey((int)index))
                return false;

            PostProcessEffect effect = _postEffects[(int)index];

            if (effect != null)
            {
                effect.UnInitialize();
            }

            _postEffects.Remove((int)index);

            if(_postEffects.Count==0)
            {
                // Removing the last effect gives up one enable request on this pass.
                DisablePostProcessRenderPassFor(_HostCamera);
            }

            return true;
        }

        public PostProcessEffect GetPostEffect(PostProcessEffectID index)
        {
            if (_postEffects.ContainsKey((int)index))
                return _postEffects[(int)index];
            return null;
        }

        public override bool PostRender(ref RenderTexture input)
        {
            if(!base.PostRender(ref input))
                return false;

            //RTInput
            _RTInput = input;
            _RTOutput = null;

            // With a single effect _RTOutput stays null, so that effect draws straight to the null
            // target; with several, one temporary texture serves as the ping-pong buffer, using
            // RGB565 when the device supports it.
            if(_postEffects.Count>1)
            {
                _RTOutput = RenderTexture.GetTemporary(input.width, input.height,0, SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.RGB565) ? RenderTextureFormat.RGB565 : RenderTextureFormat.Default);
                _RTOutput.filterMode = FilterMode.Bilinear;
            }

            RenderTexture rtFinal = _RTOutput;
            int nCount = 0;
            foreach (KeyValuePair<int, PostProcessEffect> effect in _postEffects)
            {
                nCount++;
                if (effect.Value == null)
                    continue;

                effect.Value.RTInput = _RTInput;
                effect.Value.RTOutput = _RTOutput;
                effect.Value.Draw();
                
                // For three effects A, B and C: A goes input→T, B goes T→input and C goes
                // input→null; for two, A goes input→T and B goes T→null.
                if(nCount < _postEffects.Count)
                {
                    _RTInput = effect.Value.RTOutput;
                    _RTOutput = (nCount == _postEffects.Count-1) ? null : effect.Value.RTInput;
                }
            }

            // rtFinal keeps the temporary texture because _RTOutput is reassigned in the loop, and
            // it is released only after every effect has drawn.
            if (rtFinal != null)
                RenderTexture.ReleaseTemporary(rtFinal);

            return true;
        }

        protected override bool CreateCameraRT()
        {
            return true;
        }

        protected override bool DestroyCameraRT()
        {
            return true;
        }
    }
}
