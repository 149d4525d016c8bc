/*
 * Full-screen radial blur image effect for a camera. OnEnable loads "Hidden/RadialBlur" through
 * ShaderRuntime.loader, disables the component when image effects, render textures or the shader
 * are unsupported, and otherwise creates one material; OnDestroy frees it. Each rendered frame,
 * OnRenderImage sends the blur radii and focus point and blits the source through the material.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
[AddComponentMenu("Image Effects/RadialBlur_MOGO2")]

public class RadialBlur_MOGO2 : MonoBehaviour
{
    #region Variables

    private Shader radialBlurShader;
    private Material apply = null;

    [Range(0f, 20f)]
    public float BlurRadiusX = 5f;
    [Range(0f, 20f)]
    public float BlurRadiusY = 5f;

    [Range(0f, 1f)]
    public float FocusPositionX = 0.5f;
    [Range(0f, 1f)]
    public float FocusPositionY = 0.5f;



    #endregion

    void Start()
    {

    }

    void FindShaders()
    {
        if (!radialBlurShader)
            radialBlurShader = ShaderUtils.ShaderRuntime.loader.Find("Hidden/RadialBlur");
    }

    void CreateMaterials()
    {
        if (!apply)
        {
            apply = new Material(radialBlurShader);
            // DontSave keeps this runtime material out of saved scenes, which is why OnDestroy
            // destroys it explicitly.
            apply.hideFlags = HideFlags.DontSave;
        }
    }

    bool Supported()
    {
        return SystemInfo.supportsImageEffects && SystemInfo.supportsRenderTextures && radialBlurShader.isSupported;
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
        // Radii are in pixels and are converted to UV units; worked: radius 5 on a 1000-pixel-wide
        // source gives 0.005. The focus point stays in 0..1 screen UV.
        apply.SetVector("_BlurRadius4", new Vector4(BlurRadiusX * 1f / source.width, BlurRadiusY * 1f / source.height, 0.0f, 0.0f));
        apply.SetVector("_FocusPosition", new Vector4(FocusPositionX, FocusPositionY, 0.0f, 0.0f));


        Graphics.Blit(source, destination, apply);
    }
}
