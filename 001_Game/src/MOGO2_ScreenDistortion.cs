/*
 * Renders the scene through a child helper camera into a texture the size of the screen. The
 * helper camera leaves out the "Distortion" layer. That texture is published as the global
 * _RefractionTex only while this camera renders, and is cleared afterwards. The helper camera is
 * enabled and disabled along with this component and is destroyed with it, as is the texture.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
public class MOGO2_ScreenDistortion : MonoBehaviour
{
    public Camera m_camera;   //　折射贴图的场景摄像机
    public RenderTexture m_tex;                                                       // 渲染输出纹理

    Camera _camera;

    void Awake()
    {
        // 查看是否已指定折射场景摄像机
        if (m_camera == null)
            m_camera = new GameObject("Distortion Camera").AddComponent<Camera>();
        //设置渲染输出纹理的尺寸大小
        m_tex = new RenderTexture(Screen.width, Screen.height, 24);
        m_tex.filterMode = FilterMode.Bilinear;

        // 配置折射场景摄像机参数
        m_camera.transform.parent = transform;  // 使场景摄像机为搭载的游戏对象的子物体
        // CopyFrom runs before the target texture and culling mask are set, because copying would
        // overwrite both.
        m_camera.CopyFrom(GetComponent<Camera>());  // 复制搭载折射效果脚本的游戏对象上的摄像机的参数
        m_camera.targetTexture = m_tex;  // 使场景摄像机的渲染结果输出到渲染纹理m_tex上
        m_camera.cullingMask -= 1 << LayerMask.NameToLayer("Distortion"); // 使场景摄像机忽略掉折射效果的物体 
    }



    public void OnPreCull()
    {
        // The texture is set before this camera culls and is cleared in OnPostRender, so other
        // cameras rendering later see null.
        Shader.SetGlobalTexture("_RefractionTex", m_tex);//传入渲染纹理到Shader中
    }
    public void OnPostRender()
    {
        Shader.SetGlobalTexture("_RefractionTex", null);
    }
    void OnEnable()
    {
        if (m_camera != null)
        {
            m_camera.enabled = true;
        }
    }

    void OnDisable()
    {
        if (m_camera != null)
        {
            m_camera.enabled = false;
        }
    }

    void OnDestroy()
    {
        if (m_camera != null)
        {
            DestroyImmediate(m_camera.gameObject);
        }
        if (m_tex != null)
        {
            DestroyImmediate(m_tex);
            m_tex = null;
        }
    }
}
