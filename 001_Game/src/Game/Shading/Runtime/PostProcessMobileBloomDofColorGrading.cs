/*
 * Combined effect that sets bloom and depth-of-field globals and color-grading inputs, builds
 * blurred copies of the input at reduced size, and composes bloom into a texture. An optional
 * light-shaft step runs on the blurred copies, and a final material pass writes input to output,
 * through the screen distortion when it is enabled. The three temporary textures are taken and
 * released within each Draw. Draw reads FocusTransform every time, and reads colorChart2D below
 * quality level 1.
 */
using UnityEngine;

namespace Game.Shading.Runtime
{
    public class PostProcessMobileBloomDofColorGrading:PostProcessEffect
    {
        public MOGO2_ScreenDistortionEffect ScreenDistortion;
        public MOGO2_LightShaftEffect LightShaft;

        public int DOFPattern;
        public Transform FocusTransform;
        /// <summary>
        /// Divisor for the working texture size; Draw clamps it to at least 1.
        /// </summary>
        public int DownScale = 4;
        public float DOFApature = 1.0f;
        public float BloomStrength = 0.45f;
        public float BloomCutoff = 0.4f;

        public Texture2D colorChart2D;
        public Texture2D ColorChart
        {
            get { return colorChart2D; }
            set
            {
                if (colorChart2D != value)
                {
                    colorChart2D = value;
                }
            }
        }

        public Vector4 ColorMatrix0 = new Vector4(1, 0, 0, 0);
        public Vector4 ColorMatrix1 = new Vector4(0, 1, 0, 0);
        public Vector4 ColorMatrix2 = new Vector4(0, 0, 1, 0);

        public float Saturation = 1.0f;
        public Vector4 SelColor = new Vector4(1.0f,1.0f,1.0f,1.0f);
        public Vector4 TargetColor = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);

        private Camera _cam;
        private Transform _transform;

        protected override bool CreateResources()
        {
            if (!base.CreateResources())
                return false;

            if (_ApplyShader == null)
            {
                _ApplyShader = ShaderUtils.ShaderRuntime.loader.Find("MOGO2/PostProcess/MOGO2_MobileBloomDofColorGrading");
            }


            if (!IsShaderSupported())
                return false;

            if (_ApplyMateral == null)
            {
                _ApplyMateral = new Material(_ApplyShader);
                _ApplyMateral.hideFlags = HideFlags.DontSave;
            }

            // Sets _RTFormat, which Draw passes when requesting its temporary textures.
            _RTFormat = RenderTextureFormat.ARGB32;
        
            return true;
        }

        public override bool Draw()
        {
            if (!base.Draw())
                return false;

            Shader.SetGlobalFloat("_BloomCutoff",BloomCutoff);
            Shader.SetGlobalFloat("_BloomStrength",BloomStrength);
            Shader.SetGlobalFloat("_DOFApature",DOFApature);

            if (_QualityLevel < 1)
            {
                _ApplyMateral.SetTexture("_ClutTex", colorChart2D);

                // With a chart height of 32 this gives (0.96875, 0.015625, 32, 0.03125).
                float lookupDim = colorChart2D.height;
                float invLookupDim = 1.0f / lookupDim;
                float offsetX = 0.5f * invLookupDim;
                float scale = (lookupDim - 1.0f) / lookupDim;
                Vector4 scaleBias = new Vector4(scale, offsetX, lookupDim, invLookupDim);
                _ApplyMateral.SetVector("_ScaleBias", scaleBias);
            }
            else
            {
                _ApplyMateral.SetVector("_ColorMatrix0", ColorMatrix0);
                _ApplyMateral.SetVector("_ColorMatrix1", ColorMatrix1);
                _ApplyMateral.SetVector("_ColorMatrix2", ColorMatrix2);
                _ApplyMateral.SetFloat("_Saturation", Saturation);
                _ApplyMateral.SetVector("_SelColor", SelColor);
                _ApplyMateral.SetVector("_TargetColor", TargetColor);
            }

            
            // A 1280x720 camera with DownScale 4 gives 320x180 for rt1 and rt2, and rt3 is half
            // that, 160x90.
            int nRTWidth = _HostCamera.pixelWidth / Mathf.Max(DownScale,1);
            int nRTheight = _HostCamera.pixelHeight / Mathf.Max(DownScale, 1);

            RenderTexture rt1 = RenderTexture.GetTemporary(nRTWidth, nRTheight,(int)_RTFormat);
            rt1.filterMode = FilterMode.Bilinear;
            rt1.useMipMap = false;
            rt1.wrapMode = TextureWrapMode.Clamp;

            RenderTexture rt2 = RenderTexture.GetTemporary(nRTWidth, nRTheight, (int)_RTFormat);
            rt2.filterMode = FilterMode.Bilinear;
            rt2.useMipMap = false;
            rt2.wrapMode = TextureWrapMode.Clamp;

            RenderTexture rt3 = RenderTexture.GetTemporary(nRTWidth/2, nRTheight/2, (int)_RTFormat);
            rt3.filterMode = FilterMode.Bilinear;
            rt3.useMipMap = false;
            rt3.wrapMode = TextureWrapMode.Clamp;

            //DOF
            float cameraDist = _HostCamera.transform.position.y - FocusTransform.position.y;
            float dot = Vector3.Dot(FocusTransform.position - _HostCamera.transform.position, _HostCamera.transform.forward);
            // DOFPattern 0 gives (1/cameraDist, 1/dot), 1 gives (0, 1/dot) and -1 gives
            // (1/cameraDist, 0), because each term is clamped to 0..1.
            Shader.SetGlobalVector("_DepthFar", new Vector4(Mathf.Clamp01(1-DOFPattern) / cameraDist, Mathf.Clamp01(1+DOFPattern) / dot, 0, 0));
            
            //Downscale
            rt1.DiscardContents();
            Graphics.Blit(_RTInput, rt1);

            rt2.DiscardContents();
            // Material pass 1 runs twice, first at the same size into rt2 and then into the
            // half-size rt3.
            Graphics.Blit(rt1, rt2, _ApplyMateral, 1);
            rt3.DiscardContents();
            Graphics.Blit(rt2, rt3, _ApplyMateral, 1);

            // With light shafts, LightShaft reads rt2 and writes rt1, so rt1 holds the first blur
            // and rt2 is free; without them rt2 holds the first blur and rt1 is free.
            bool bLS=LightShaft != null&&LightShaft.enabled;
            if (bLS)
            {
                rt1.DiscardContents();
                LightShaft.Draw(rt2, rt1);
                rt2.DiscardContents();
            }
            else
            {
                //clear rt
                rt1.DiscardContents();
            }

            //bloom
            _ApplyMateral.SetTexture("_BlurTexA", bLS ? rt1 : rt2);
            _ApplyMateral.SetTexture("_BlurTexB", rt3);

            // Pass 0 draws into whichever texture is free, and that result is bound as _BlurTexD
            // for the final pass.
            Graphics.Blit(null, bLS?rt2:rt1, _ApplyMateral, 0);
            _ApplyMateral.SetTexture("_BlurTexD", bLS?rt2:rt1);

            //outColor
            if (_RTOutput != null)
            {
                _RTOutput.DiscardContents();
            }

            // The final pass index depends on both choices: 6 or 5 through the distortion, 4 or 3
            // otherwise, with the higher index below quality level 1.
            if (ScreenDistortion!=null&&ScreenDistortion.enabled)
                ScreenDistortion.Draw(_RTInput, _RTOutput, _ApplyMateral, _QualityLevel < 1 ? 6 : 5);
            else
                Graphics.Blit(_RTInput, _RTOutput, _ApplyMateral, _QualityLevel < 1 ? 4 : 3);

            // Released only after the final pass, which samples the blur textures bound to the
            // material.
            RenderTexture.ReleaseTemporary(rt1);
            RenderTexture.ReleaseTemporary(rt2);
            RenderTexture.ReleaseTemporary(rt3);

            RenderTexture.active = null;

            return true;
        }
    }
}
