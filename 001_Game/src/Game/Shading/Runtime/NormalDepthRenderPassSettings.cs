/*
 * Global static settings for a normal-and-depth pass: an enable switch, an object limit, a camera
 * clip range and a render texture scale.
 */
using UnityEngine;



namespace Game.Shading.Runtime
{
    //
    // Settings
public static class NormalDepthRenderPassSettings
{
    public static bool Enable = true;

    //允许绘制Normal&Depth的对象最大数量
    public static int AllowNormalDepthTotalCount = 100;

    //Camera clip plane
    public static float CameraNearClip = 0.3f;
    public static float CameraFarClip = 18.0f;

    //RT Scale
    public static int RTScale = 4;
}

}
