/*
 * Runs a per-camera render pass that produces the global _DistortionTexture from the RTT pass
 * output. It also renders DistortionLayer objects through a hidden helper camera.
 * EnableDistortionRenderPassFor and DisableDistortionRenderPassFor keep a reference count. When
 * that count reaches zero, the pass is removed and the RTT pass stops culling DistortionLayer.
 * Update picks Version0 or Version1 from UseVersion. CreateCameraRT sets up the helper camera and,
 * for Version0, a background quad, and DestroyCameraRT tears them down.
 */
using UnityEngine;

namespace Game.Shading.Runtime
{
    //Settings
    public static class DistortionRenderPassSettings
    {
        /// <summary>
        /// When this is false, both static entry points return at once, so the count is left
        /// untouched.
        /// </summary>
        public static bool Enable = true;

        //允许绘制Distrotion的对象最大数量
        public static int AllowDistortionTotalCount = 0;

        /// <summary>
        /// 0 selects Version0 and 1 selects Version1. Any other value makes Update return true
        /// without rendering anything.
        /// </summary>
        public static int UseVersion = 0;
    }


    //DistortionRenderPass
    public class DistortionRenderPass : RenderPass
    {
        //记录Distortion总数
        public int _DistortionTotalCount;
        
        private int _distortionCullingMask;


        /// <summary>
        /// Cached on the first Update that finds the RTT pass in the host camera's pipeline.
        /// </summary>
        private RenderToTextureRenderPass _rttRenderPass;
        /// <summary>
        /// Background quad that is only created for Version0.
        /// </summary>
        private GameObject _distortGO = null;

        //methods: Constructor
        public DistortionRenderPass()
        {

        }


        //
        //说明：
        //1.第一步，创建对应camera的DistortionRenderPass(在此创建，常驻；和Distortion对象的游戏生命周期无关，只需要创建一次,
        //  只需要判断_HostCamera是否有对应的DistortionRenderPass即可
        //
        //如果Camera没有DistortionRenderPass
        //--如果Camera的RenderPipeline没有RTT pass，返回false
        //--如果RTT pass CullingMask不包含DistortionLayer，添加DistortionLayer
        public static bool EnableDistortionRenderPassFor(Camera camera)
        {
            //Disable Distortion feature
            if ( DistortionRenderPassSettings.Enable == false ) 
                return false;

            //null, just return
            if (null == camera)
                return false;
            
            // The distortion pass reads the RTT pass output, so the RTT pass has to be enabled and
            // found before this pass is added.
            RenderPassPipeline pipeline = RenderPassPipelineManager.GetPipeline(camera);
            if (pipeline == null)
                return false;

            //不存在RenderToTextrue render pass
            if(RenderToTextureRenderPass.EnableRTTRenderPassFor(camera) == false)
                return false;

            RenderToTextureRenderPass rttRenderPass = (RenderToTextureRenderPass)pipeline.GetRenderPass(RenderPassID.RPID_RTT);
            if (rttRenderPass == null)
                return false;

            //Enable culling layer of "DistortionLayer"
            rttRenderPass.EnableCullingLayer("DistortionLayer");


            //create DistortionRenderPass for current Camera
            DistortionRenderPass drp = (DistortionRenderPass)pipeline.GetRenderPass(RenderPassID.RPID_DISTORTION);
            // An existing pass is reused so that its count keeps accumulating across callers.
            if (drp == null)
            {
                drp = new DistortionRenderPass();
            }
            
            //Caution: 重复添加的话，内部做了保护
            pipeline.AddRenderPass(RenderPassID.RPID_DISTORTION, drp);
            // The count goes up even when the pass already existed. Every successful call
            // therefore needs exactly one matching DisableDistortionRenderPassFor.
            drp._DistortionTotalCount++;

            return true;
        }
        

        //
        //1.第三步，Caemra destroy后，如果没有对应的Distortion对象，则销毁RenderPass（防止资源泄漏）
        public static void DisableDistortionRenderPassFor(Camera camera)
        {
            //Disable Distortion feature
            if (DistortionRenderPassSettings.Enable == false)
                return;

            //null, just return
            if (null == camera)
                return;

            RenderPassPipeline pipeline = RenderPassPipelineManager.GetPipeline(camera);
            if (pipeline == null)
                return;

            //不存在Distortion renderpass
            DistortionRenderPass drp = (DistortionRenderPass)pipeline.GetRenderPass(RenderPassID.RPID_DISTORTION);
            // Returns without touching the RTT pass when this camera has no distortion pass.
            if (drp == null)
                return;

            //Caution:当所有prefab销毁后，需要销毁Renderpass
            drp._DistortionTotalCount--;

            //Caution:与EnableDistortionRenderPassFor对应
            if (drp._DistortionTotalCount == 0)
            {
                //移除DistortionRenderPass
                pipeline.RemoveRenderPass(RenderPassID.RPID_DISTORTION);

                //Disable culling layer of "DistortionLayer"
                RenderToTextureRenderPass rttRenderPass = (RenderToTextureRenderPass)pipeline.GetRenderPass(RenderPassID.RPID_RTT);
                if (rttRenderPass != null)
                    rttRenderPass.DisableCullingLayer("DistortionLayer");

            }//

            //如果RTT没有其它效果了，需要Disable
            RenderToTextureRenderPass.DisableRTTRenderPassFor(camera);

            return;
        }


        //Update for DistortionRenderPass
        //最后输出到一张RT
        //
        //参数
        //frameId：从RTT pass传递过来的frame id
        //result：RT作为RTT的输入
        public override bool Update(uint frameId, ref RenderTexture result)
        {
            // Nothing is done when the base update refuses this frame.
            if (!base.Update(frameId, ref result))
                return false;

            //Bind Camera target texture
            if (_rttRenderPass == null)
            {
                RenderPassPipeline pipeline = RenderPassPipelineManager.GetPipeline(_HostCamera);
                if (pipeline == null)
                    return false;

                _rttRenderPass = (RenderToTextureRenderPass)pipeline.GetRenderPass(RenderPassID.RPID_RTT);
            }
            if (_rttRenderPass == null)
                return false;

            if (DistortionRenderPassSettings.UseVersion == 0)
                Version0(frameId, ref result);
            else if (DistortionRenderPassSettings.UseVersion == 1)
                Version1(ref result);

            return true;
        }

        void Version0(uint frameId, ref RenderTexture result)
        {
            //Allocate _RTOutput
            if (_RTOutput == null || _RTOutput.width != _rttRenderPass.RTOutput.width || _RTOutput.height != _rttRenderPass.RTOutput.height)
            {
                if (_RTOutput != null)
                    GameObject.DestroyImmediate(_RTOutput);

                int _width = _rttRenderPass.RTOutput.width;
                int _height = _rttRenderPass.RTOutput.height;
                _RTOutput = new RenderTexture(_width, _height, 0, _rttRenderPass.RTOutput.format);
                _RTOutput.filterMode = FilterMode.Point;
            }
            // When the RTT pass double-buffers, even frame ids publish _RTOutput_Other and odd
            // frame ids publish RTOutput; for example, frame 4 publishes _RTOutput_Other and frame
            // 5 publishes RTOutput. Otherwise RTOutput is always published.
            Shader.SetGlobalTexture("_DistortionTexture",
                        _rttRenderPass._DoubleRT == true ? (frameId % 2 == 0 ? _rttRenderPass._RTOutput_Other : _rttRenderPass.RTOutput) : _rttRenderPass.RTOutput); //save



            //async call of Camera::Render
            _RTCamera.transform.position = _HostCamera.transform.position;
            _RTCamera.transform.rotation = _HostCamera.transform.rotation;

            
            _RTCamera.targetTexture = _RTOutput;

            //Note:只可以开关摄像机，Prefab的Active要一直为true否则：摄像机Render的值为Clear flags: Solid Color, background RGBA(0,0,0,0), Culling none, Layer mask
            _RTCamera.Render(); //关键，提交渲染命令，生产DistortionTexture的rt数据

            // The pipeline receives this pass's own texture, which holds only what the helper
            // camera drew.
            result = _RTOutput;
        }//Version0

        //Create RT to capture screen
        //_RTOutput：专门用于特效的RT，为了效果流畅（不要出现一帧有效果一帧没有效果），分割绘制的。
        void Version1(ref RenderTexture result)
        {
            // Downscaling runs first, so _DistortionTexture is taken from the RTT output before
            // the helper camera draws onto it.
            DistortDownScale();

            _RTCamera.transform.position = _HostCamera.transform.position;
            _RTCamera.transform.rotation = _HostCamera.transform.rotation;


            // The target is assigned only once. From then on the helper camera draws straight over
            // the RTT output.
            if (_RTCamera.targetTexture == null)
                _RTCamera.targetTexture = _rttRenderPass.RTOutput; //这个用不裂声。也不会花屏


            // The helper camera does not clear and draws over existing content. Marking the
            // restore as expected tells Unity that keeping the previous contents is intended.
            _rttRenderPass.RTOutput.MarkRestoreExpected();
            _RTCamera.Render(); //关键，提交渲染命令，生产DistortionTexture的rt数据

            result = _rttRenderPass.RTOutput;
        }//Version1

        void DistortDownScale()
        {
            // Integer division by four, so a 1280x720 output gives a 320x180 texture.
            int _width = _rttRenderPass.RTOutput.width / 4;
            int _height = _rttRenderPass.RTOutput.height / 4;
            // The texture published last frame goes back to the pool only now that a new one replaces it.
            if (_RTOutput != null)
                RenderTexture.ReleaseTemporary(_RTOutput);
            _RTOutput = RenderTexture.GetTemporary(_width, _height, 0, _rttRenderPass.RTOutput.format);
            _RTOutput.filterMode = FilterMode.Bilinear;

            int pass = 0;
            Graphics.Blit(_rttRenderPass.RTOutput, _RTOutput, g_BlitMaterial, pass);

            //Save global variable
            Shader.SetGlobalTexture("_DistortionTexture", _RTOutput);

        }//DistortDownScale

        //create camera for rt
        protected override bool CreateCameraRT()
        {
            // Recomputed on every call. It is applied to the helper camera only when that camera
            // is newly created.
            _distortionCullingMask = 1 << LayerMask.NameToLayer("DistortionLayer");

            //create distort render camera
            if (_RTCamera == null)
            {
                if (_HostCamera == null)
                    return false;

                // An existing object named DistortCamera is reused as it is, without applying the
                // mask, clear flags or clip planes.
                GameObject go = GameObject.Find("DistortCamera");
                if (go == null)
                {
                    go = new GameObject("DistortCamera", typeof(Camera));
                    _RTCamera = go.GetComponent<Camera>();
                    // The camera stays disabled so that it renders only through the explicit
                    // Render calls in Update.
                    _RTCamera.enabled = false;
                    _RTCamera.cullingMask = _distortionCullingMask;
                    _RTCamera.clearFlags = CameraClearFlags.Nothing;
                    _RTCamera.nearClipPlane = _HostCamera.nearClipPlane;
                    _RTCamera.farClipPlane = _HostCamera.farClipPlane;
                }
                else
                {
                    _RTCamera = go.GetComponent<Camera>();
                }
            }
            _RTCamera.gameObject.SetActive(true);

            //Version0, create camera resource
            if (DistortionRenderPassSettings.UseVersion == 0)
            {
                // background plane.
                if (_distortGO == null)
                {
                    _distortGO = GameObject.Find("DistortionBg");
                    if (_distortGO == null)
                    {
                        _distortGO = new GameObject("DistortionBg");
                        _distortGO.hideFlags = HideFlags.DontSave;
                        _distortGO.layer = LayerMask.NameToLayer("DistortionLayer");

                        Mesh bigQuad = PostProcessEffect.CreateScreenMesh(2, 2);
                        // Effectively unbounded bounds keep the quad from ever being
                        // frustum-culled.
                        bigQuad.bounds = new Bounds(Vector3.zero, Vector3.one * float.MaxValue);

                        //mesh filter
                        MeshFilter mf = _distortGO.AddComponent<MeshFilter>();
                        if (mf != null)
                            mf.sharedMesh = bigQuad;
                        //mesh renderer
                        MeshRenderer renderer = _distortGO.AddComponent<MeshRenderer>();
                        if (renderer != null)
                            renderer.sharedMaterial = new Material(ShaderUtils.ShaderRuntime.loader.Find("MOGO2/Misc/DistortionBackGround"));
                    }
                }
            }//Version 0

            return true;
        }

        protected override bool DestroyCameraRT()
        {
            // The helper camera is only deactivated, and _RTCamera keeps pointing to it. The next
            // CreateCameraRT therefore reuses it.
            if (_RTCamera != null)
                _RTCamera.gameObject.SetActive(false);

            if (_distortGO != null)
            {
                GameObject.DestroyImmediate(_distortGO.GetComponent<MeshFilter>().sharedMesh);
                GameObject.DestroyImmediate(_distortGO.GetComponent<MeshRenderer>().sharedMaterial);
                GameObject.DestroyImmediate(_distortGO);
            }

            // Clearing the reference makes Version0 allocate a fresh texture the next time it
            // runs. Version1's texture is a temporary one and goes back to the pool.
            if (_RTOutput != null)
            {
                if (DistortionRenderPassSettings.UseVersion == 1)
                    RenderTexture.ReleaseTemporary(_RTOutput);
                else
                    GameObject.DestroyImmediate(_RTOutput);
                _RTOutput = null;
            }

            return true;
        }



    }//class DistortionRenderPass

}
