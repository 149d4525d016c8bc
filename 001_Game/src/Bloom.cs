using ShaderUtils;
using UnityEngine;

/// <summary>
/// Bloom effect.
/// </summary>

[ExecuteInEditMode, RequireComponent(typeof(Camera))]
public class Bloom : MonoBehaviour
{
    // 判断是否是高亮部分的系数
    public Color _BrightThreshhold = new Color(155f / 255f, 155f / 255f, 155f / 255f);
    // 模糊范围
    public float _SpreadRange = 1f * 0.04f;
    // 泛光强度
    public float _BloomIntensity = 2.5f; //2.5是基准亮度

    // 缩小4倍
    Material _DownsampleMax4x = null;

    // 获取高亮部分，需要high threshold shader 和material
    Material _GetBright = null;

    // 高斯公共模糊，需要GaussBlur shader 和material
    Material _GaussBlur = null;

    // Combine bloom shader 和material
    Material _CombineBloom = null;

    // Use this for initialization
    void Start()
    {
        _DownsampleMax4x = new Material(ShaderRuntime.loader.Find("MOGO2/PostProcess/DownsampleMax4x"));
        _DownsampleMax4x.hideFlags = HideFlags.HideAndDontSave;

        _GetBright = new Material(ShaderRuntime.loader.Find("MOGO2/PostProcess/GetBright"));
        _GetBright.hideFlags = HideFlags.HideAndDontSave;

        _GaussBlur = new Material(ShaderRuntime.loader.Find("MOGO2/PostProcess/GaussBlur7"));
        _GaussBlur.hideFlags = HideFlags.HideAndDontSave;

        _CombineBloom = new Material(ShaderRuntime.loader.Find("MOGO2/PostProcess/CombineBloom"));
        _CombineBloom.hideFlags = HideFlags.HideAndDontSave;

        // disable the image effect if it is not supported on the device
        if (!IsSupported())
        {
            enabled = false;
        }
    }

    // The materials are hidden and unsaved, so nothing else destroys them.
    void OnDestroy()
    {
        if (_DownsampleMax4x)
            DestroyImmediate(_DownsampleMax4x);
        if (_GetBright)
            DestroyImmediate(_GetBright);
        if (_GaussBlur)
            DestroyImmediate(_GaussBlur);
        if (_CombineBloom)
            DestroyImmediate(_CombineBloom);
    }

    // detect if the system supports all necessary assets and settings
    public bool IsSupported()
    {
        return SystemInfo.supportsImageEffects && SystemInfo.supportsRenderTextures &&
          _DownsampleMax4x.shader.isSupported &&
          _GetBright.shader.isSupported && _GaussBlur.shader.isSupported && _CombineBloom.shader.isSupported;
    }

    // 渲染bloom效果
    // 具体流程 src-> 1/4 resolution -> gauss blur *2(横+竖) -> combine  
    void OnRenderImage(RenderTexture src, RenderTexture dest)
    {
        // w/4
        int w4 = src.width / 4;
        // h / 4
        int h4 = src.height / 4;
        // RenderTexture , 1/4 width and 1/4 height
        RenderTexture buff1 = RenderTexture.GetTemporary(w4, h4, 0);
        // RenderTexture, 1/4 width and 1/4 width
        RenderTexture buff3 = RenderTexture.GetTemporary(w4, w4, 0);

        // Prepare down sample of 4x
        src.filterMode = FilterMode.Bilinear;
        src.wrapMode = TextureWrapMode.Clamp;

        // 缩放4倍
        _DownsampleMax4x.SetVector("_Offset", new Vector2(1f / (w4 * 4f), 1f / (h4 * 4f)));

        // Downsample image
        buff1.DiscardContents();
        Graphics.Blit(src, buff1, _DownsampleMax4x);

        buff1.filterMode = FilterMode.Point;
        buff1.wrapMode = TextureWrapMode.Clamp;
        // 设置选取颜色的阈值
        _GetBright.SetColor("_BrightThreshhold", _BrightThreshhold);
        // 获取高亮部分
        buff3.DiscardContents();
        Graphics.Blit(buff1, buff3, _GetBright);
        buff3.filterMode = FilterMode.Bilinear;
        buff3.wrapMode = TextureWrapMode.Clamp;

        // 横向模糊
        _GaussBlur.SetVector("_Offset", new Vector2(0, _SpreadRange / 7f));
        buff1.DiscardContents();
        Graphics.Blit(buff3, buff1, _GaussBlur);

        buff1.filterMode = FilterMode.Bilinear;
        buff1.wrapMode = TextureWrapMode.Clamp;
        // 纵向模糊
        _GaussBlur.SetVector("_Offset", new Vector2(1f * _SpreadRange / 7f / src.width * src.height, 0f));
        buff3.DiscardContents();
        Graphics.Blit(buff1, buff3, _GaussBlur);

        src.filterMode = FilterMode.Point;
        src.wrapMode = TextureWrapMode.Clamp;

        buff3.filterMode = FilterMode.Bilinear;
        buff3.wrapMode = TextureWrapMode.Clamp;

        // combine
        _CombineBloom.SetTexture("_Bloom", buff3);
        _CombineBloom.SetFloat("_BloomIntensity", _BloomIntensity);
        Graphics.Blit(src, dest, _CombineBloom);

        // release render texture
        RenderTexture.ReleaseTemporary(buff1);
        RenderTexture.ReleaseTemporary(buff3);
    }

}
