using ShaderUtils;
using UnityEngine;

/// <summary>
/// 径向模糊
/// </summary>

[ExecuteInEditMode, RequireComponent(typeof(Camera))]
public class RadicalBlur : MonoBehaviour
{
    // center position between 0 ~ 1
    public Vector2 _Center;

    // 模糊起始
    public float _Start = 0.15f;
    // 模糊结束
    public float _End = 0.4f;
    // 径向模糊范围扩大
    public float _WidthScale = 1f;
    // 径向模糊步长
    public float _Step = 0.005f;

    // 缩小4倍
    Material _DownsampleMax4x = null;

    // radical blur  和material
    Material _RadicalBlur = null;

    // Combine Shader 和material
    Material _Combine = null;

    // Use this for initialization
    void Start()
    {
        _DownsampleMax4x = new Material(ShaderRuntime.loader.Find("MOGO2/PostProcess/DownsampleMax4x"));
        _DownsampleMax4x.hideFlags = HideFlags.HideAndDontSave;

        _RadicalBlur = new Material(ShaderRuntime.loader.Find("MOGO2/PostProcess/RadicalBlur"));
        _RadicalBlur.hideFlags = HideFlags.HideAndDontSave;

        _Combine = new Material(ShaderRuntime.loader.Find("MOGO2/PostProcess/RadicalCombine"));
        _Combine.hideFlags = HideFlags.HideAndDontSave;
    }

    // The materials are hidden and unsaved, so nothing else destroys them.
    void OnDestroy()
    {
        if (_DownsampleMax4x)
            DestroyImmediate(_DownsampleMax4x);
        if (_RadicalBlur)
            DestroyImmediate(_RadicalBlur);
        if (_Combine)
            DestroyImmediate(_Combine);
    }

    // detect if the system supports all necessary assets and settings
    public bool IsSupported()
    {
        return SystemInfo.supportsImageEffects && SystemInfo.supportsRenderTextures &&
          _DownsampleMax4x.shader.isSupported && _RadicalBlur.shader.isSupported && _Combine.shader.isSupported;
    }

    // 渲染径向模糊效果
    // 具体流程 src-> 1/4 resolution -> radical blur -> combine  
    void OnRenderImage(RenderTexture src, RenderTexture dest)
    {
        // w/4
        int w4 = src.width / 4;
        // h / 4
        int h4 = src.height / 4;
        // 扩大范围
        float widthScale = (float)src.width / src.height / _WidthScale;
        // RenderTexture , 1/4 width and 1/4 height
        RenderTexture buff1 = RenderTexture.GetTemporary(w4, h4, 0);
        // RenderTexture, 1/4 width and 1/4 width
        RenderTexture buff3 = RenderTexture.GetTemporary(w4, w4, 0);

        // Prepare down sample of 4x
        src.filterMode = FilterMode.Bilinear;
        src.wrapMode = TextureWrapMode.Clamp;

        _DownsampleMax4x.SetVector("_Offset", new Vector2(1f / (w4 * 4f), 1f / (h4 * 4f)));

        // Downsample image
        buff1.DiscardContents();
        Graphics.Blit(src, buff1, _DownsampleMax4x);

        buff1.filterMode = FilterMode.Bilinear;
        buff1.wrapMode = TextureWrapMode.Clamp;

        _RadicalBlur.SetVector("_Center", _Center);
        _RadicalBlur.SetFloat("_Step", _Step);
        _RadicalBlur.SetFloat("_WidthScale", widthScale);

        // to blur texture
        buff3.DiscardContents();
        Graphics.Blit(buff1, buff3, _RadicalBlur);

        src.filterMode = FilterMode.Point;
        src.wrapMode = TextureWrapMode.Clamp;

        buff3.filterMode = FilterMode.Bilinear;
        buff3.wrapMode = TextureWrapMode.Clamp;

        // combine blur and origin texture
        _Combine.SetTexture("_Blur", buff3);
        _Combine.SetVector("_Center", _Center);
        _Combine.SetFloat("_WidthScale", widthScale);
        _Combine.SetVector("_Vary", new Vector2(1f / (_End - _Start), -_Start / (_End - _Start)));
        Graphics.Blit(src, dest, _Combine);

        // release render texture
        RenderTexture.ReleaseTemporary(buff1);
        RenderTexture.ReleaseTemporary(buff3);
    }
}
