/*
 * Applies a full-screen radial blur in OnRenderImage, using a shader looked up by name; it also
 * runs in edit mode. OnEnable first finds the shader, then checks support, and disables the
 * component if the shader or the platform is unsupported. Only when the check passes does it
 * create the material that OnRenderImage draws with. OnDestroy releases the material.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
[AddComponentMenu("Image Effects/RadialBlur_MOGO2")]
public class MOGO2_RadialBlur : MonoBehaviour
{

    [Range(0.0f, 20.0f)]
    public float BlurRadiusX = 5.0f;
    [Range(0.0f, 20.0f)]
    public float BlurRadiusY = 5.0f;
    [Range(0.0f, 1.0f)]
    public float FocusPositionX = 0.5f;
    [Range(0.0f, 1.0f)]
    public float FocusPositionY = 0.5f;
    private Shader radialBlurShader;
    private Material apply;


    // Use this for initialization
    void Start()
    { 
	}

    void FindShaders()
    {
        if (!radialBlurShader)
        {
            radialBlurShader = ShaderUtils.ShaderRuntime.loader.Find("Hidden/RadialBlur");

        }
    }

    void CreateMaterials()
    {
        if (!apply)
        {
            apply = new Material(radialBlurShader);
            // DontSave keeps the material out of the scene and out of automatic unloading, so
            // OnDestroy has to destroy it explicitly.
            apply.hideFlags = HideFlags.DontSave;
        }
    }

    bool Supported()
    {
        // This reads radialBlurShader.isSupported, so FindShaders must already have run, as it
        // does at the start of OnEnable.
        return (SystemInfo.supportsImageEffects &&
            SystemInfo.supportsRenderTextures &&
            radialBlurShader.isSupported);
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

    // Called when we enter the play mode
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

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        // The radius is given in pixels and is turned into UV offsets by dividing by the source
        // size. For example, BlurRadiusX 5 on a 1000-pixel-wide source gives 0.005.
        apply.SetVector("_BlurRadius4", new Vector4(BlurRadiusX * 1.0f / source.width, BlurRadiusY * 1.0f / source.height, 0.0f, 0.0f));
        // Focus is in normalised screen coordinates, where 0.5, 0.5 is the centre of the screen.
        apply.SetVector("_FocusPosition", new Vector4(FocusPositionX, FocusPositionY, 0.0f, 0.0f));
        Graphics.Blit(source, destination, apply);
    }
}
