// Stand-in for Unity's QualitySettings and RenderSettings (UnityEngine.dll): the quality and fog
// settings a script writes, kept and readable back; ResetState restores Unity's defaults.
namespace UnityEngine
{
    public enum AnisotropicFiltering
    {
        Disable = 0,
        Enable = 1,
        ForceEnable = 2
    }

    public enum ShadowProjection
    {
        CloseFit = 0,
        StableFit = 1
    }

    public enum BlendWeights
    {
        OneBone = 1,
        TwoBones = 2,
        FourBones = 4
    }

    public enum FogMode
    {
        Linear = 1,
        Exponential = 2,
        ExponentialSquared = 3
    }

    public static class QualitySettings
    {
        static QualitySettings()
        {
            ResetState();
        }

        public static int pixelLightCount { get; set; }

        public static float shadowDistance { get; set; }

        public static int masterTextureLimit { get; set; }

        public static AnisotropicFiltering anisotropicFiltering { get; set; }

        public static int antiAliasing { get; set; }

        public static int shadowCascades { get; set; }

        public static ShadowProjection shadowProjection { get; set; }

        public static int vSyncCount { get; set; }

        public static BlendWeights blendWeights { get; set; }

        // The values of the default desktop quality level of a new Unity project.
        internal static void ResetState()
        {
            pixelLightCount = 4;
            shadowDistance = 150f;
            masterTextureLimit = 0;
            anisotropicFiltering = AnisotropicFiltering.ForceEnable;
            antiAliasing = 2;
            shadowCascades = 4;
            shadowProjection = ShadowProjection.StableFit;
            vSyncCount = 1;
            blendWeights = BlendWeights.FourBones;
        }
    }

    public static class RenderSettings
    {
        static RenderSettings()
        {
            ResetState();
        }

        public static bool fog { get; set; }

        public static FogMode fogMode { get; set; }

        public static float fogStartDistance { get; set; }

        public static float fogEndDistance { get; set; }

        // Unity's defaults for a new scene: fog off, exponential squared, linear range 0..300.
        internal static void ResetState()
        {
            fog = false;
            fogMode = FogMode.ExponentialSquared;
            fogStartDistance = 0f;
            fogEndDistance = 300f;
        }
    }
}
