/*
 * Grades _RTInput into _RTOutput by drawing a full-screen quad with its material. Below quality
 * level 1 it uses shader pass 0 with a lookup texture and a scale-bias vector derived from the
 * texture's height; otherwise it uses pass 1 with three color-matrix rows. CreateResources loads
 * the shader and builds the material once, and Draw relies on both.
 */
using UnityEngine;

namespace Game.Shading.Runtime
{
    public class PostProcessColorGrading:PostProcessEffect
    {
        public Texture2D colorChart2D;
        public Texture2D ColorChart
        {
            get { return colorChart2D; }
            set
            {
                if(colorChart2D!=value)
                {
                    colorChart2D = value;
                }
            }
        }

        /// <summary>
        /// The defaults are the identity rows used by the matrix path at quality level 1 and above.
        /// </summary>
        public Vector4 ColorMatrix0=new Vector4(1,0,0,0);
        public Vector4 ColorMatrix1 = new Vector4(0,1,0,0);
        public Vector4 ColorMatrix2 = new Vector4(0, 0, 1, 0);

        protected override bool CreateResources()
        {
            if (!base.CreateResources())
                return false;

            if (_ApplyShader == null)
            {
                _ApplyShader = ShaderUtils.ShaderRuntime.loader.Find("MOGO2/PostProcess/MOGO2_ColorGrading");
            }

           
            // A false result here makes Initialize leave the effect uninitialized, so the base
            // Draw returns false from then on.
            if (!IsShaderSupported())
                return false;

            if (_ApplyMateral == null)
            {
                _ApplyMateral = new Material(_ApplyShader);
                _ApplyMateral.hideFlags = HideFlags.DontSave;
            }
        
            return true;
        }

        public override bool Draw()
        {
            if (!base.Draw())
                return false;

            RenderTexture.active = _RTOutput;

            _ApplyMateral.SetTexture("_MainTex", _RTInput);

            if (_QualityLevel < 1)
            {
                _ApplyMateral.SetTexture("_ClutTex", colorChart2D);

                // The lookup dimension is taken from the chart's height; a height of 16 gives an
                // inverse of 0.0625, a half-texel offset of 0.03125 and a scale of 15/16 = 0.9375,
                // packed as (0.9375, 0.03125, 16, 0.0625).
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
            }

            // The pass index matches the branch above: 0 for the lookup texture, 1 for the
            // matrices.
            _ApplyMateral.SetPass(_QualityLevel<1?0:1);

            GL.PushMatrix();
            // The orthographic 0..1 projection makes DrawQuad's unit square cover the whole active
            // target.
            GL.LoadOrtho();
            DrawQuad();
            GL.PopMatrix();

            RenderTexture.active = null;

            return true;
        }
    }
}
