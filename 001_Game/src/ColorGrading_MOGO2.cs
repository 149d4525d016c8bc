/*
 * Full-screen color-grading image effect for a camera. OnEnable loads the shader by name through
 * ShaderRuntime.loader, disables the component if image effects, render textures, the shader or
 * the lut texture are unavailable, and otherwise creates a material once. Each rendered frame,
 * OnRenderImage uses shader pass 0 with the lut when quality is 1, or pass 1 with a three-row
 * color matrix for any other value.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
[AddComponentMenu("Image Effects/ColorGrading_MOGO2")]

public class ColorGrading_MOGO2 : MonoBehaviour
{
    public Texture2D lut;
    public int Quality = 1;
    public Vector4 colorMatrix0 = new Vector4(1, 0, 0, 0);
    public Vector4 colorMatrix1 = new Vector4(0, 1, 0, 0);
    public Vector4 colorMatrix2 = new Vector4(0, 0, 1, 0);

    int quality = 1;
    private Shader colorGradingShader;

    private Material apply = null;

    void Start()
    {

    }

    void FindShaders()
    {
        if (!colorGradingShader)
            colorGradingShader = ShaderUtils.ShaderRuntime.loader.Find("MOGO2/PostProcess/ColorCorrection2DLut");

        ApplyQuality();
    }

    void CreateMaterials()
    {
        if (!apply)
        {
            apply = new Material(colorGradingShader);
            // DontSave keeps this runtime material out of saved scenes, which is why OnDestroy
            // destroys it explicitly.
            apply.hideFlags = HideFlags.DontSave;
        }
    }

    bool Supported()
    {
        // A null lut counts as unsupported, since pass 0 reads its height; CheckSupport then
        // disables the component.
        return SystemInfo.supportsImageEffects && SystemInfo.supportsRenderTextures && colorGradingShader.isSupported && lut != null;
    }

    bool CheckSupport()
    {
        if (!Supported())
        {
            enabled = false;
            return false;
        }

        return true;
    }

    void CheckQuality()
    {
        if (Quality == quality)
            return;

        ApplyQuality();
    }

    void ApplyQuality()
    {
        quality = Quality;
    }

    void OnEnable()
    {
        FindShaders();

        if (!CheckSupport())
        {
            return;
        }

        CreateMaterials();
    }

    void OnDestroy()
    {
        if (apply)
        {
            DestroyImmediate(apply);
            apply = null;
        }
    }

    // Called by camera to apply image effect
    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        CheckQuality();
        if (quality == 1)
        {
            float textureSize = lut.height;
            // Worked: a lut 16 texels tall gives scale 15/16 = 0.9375 and offset 0.5/16 = 0.03125,
            // mapping 0..1 onto texel centers rather than edges.
            float textureScale = (textureSize - 1.0f) / textureSize;
            float textureOffset = 0.5f / textureSize;
            Vector4 scaleBias = new Vector4(textureScale, textureOffset, textureOffset, textureSize);
            apply.SetVector("_ScaleBias", scaleBias);

            apply.SetTexture("_ClutTex", lut);
        }
        else
        {
            apply.SetVector("_ColorMatrix0", colorMatrix0);
            apply.SetVector("_ColorMatrix1", colorMatrix1);
            apply.SetVector("_ColorMatrix2", colorMatrix2);
        }
        // Pass 0 for quality 1, pass 1 otherwise, matching which uniforms were set above.
        Graphics.Blit(source, destination, apply, quality == 1 ? 0 : 1);
    }
}
