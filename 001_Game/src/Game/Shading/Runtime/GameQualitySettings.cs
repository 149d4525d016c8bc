/*
 * Holds the game's current quality tier as static state and maps each tier to a fixed preset of
 * shader LOD, post-effect and shadow switches that other code can read. SetQuality is the entry
 * point. It runs a one-time engine setup and returns early when the tier is unchanged. Otherwise
 * it loads the tier's preset into the public fields and pushes the shader LOD and shadow distance
 * to the engine. The other feature flags are only stored here for readers.
 */
using UnityEngine;

namespace Game.Shading.Runtime
{
    public static class GameQualitySettings
    {
        public enum QUALITYLEVEL
        {
            QL_ULTRA = 0,
            QL_HIGH,
            QL_MEDIUM,
            QL_LOW,
        }

        /// <summary>
        /// Holds QL_ULTRA, the enum's zero value, until SetQuality assigns it.
        /// </summary>
        public static GameQualitySettings.QUALITYLEVEL Quality;

        public static int shaderLod = 300;
        public static bool bHasPostEffect = true;
        public static bool bHasBloom = true;
        public static bool bHasDof = true;
        public static int iColorGradingQuality = 0;
        public static bool bHasRadialBlur = true;
        public static bool bHasScreenDistortion = true;
        public static bool bShadow = true;
        public static bool bHasDistortEffect = true;

        private static bool bInitialized = false;

        public static void SetQuality(GameQualitySettings.QUALITYLEVEL lvl)
        {
            // Read before OnInitialize sets bInitialized, so the first call applies its preset
            // even when lvl equals the default. A start-up SetQuality(QL_ULTRA) still runs
            // OnQualitySetUltra.
            bool bFirstCall = !bInitialized;
            OnInitialize();

            if (Quality == lvl && !bFirstCall)
            {
                return;
            }

            Quality = lvl;

            switch (lvl)
            {
                case QUALITYLEVEL.QL_ULTRA:
                    {
                        OnQualitySetUltra();
                        break;
                    }

                case QUALITYLEVEL.QL_HIGH:
                    {
                        OnQualitySetHigh();
                        break;
                    }

                case QUALITYLEVEL.QL_MEDIUM:
                    {
                        OnQualitySetMedium();
                        break;
                    }

                case QUALITYLEVEL.QL_LOW:
                    {
                        OnQualitySetLow();
                        break;
                    }
            }

            // Runs after the preset, so it uses the tier's LOD, for example 150 for QL_LOW. A
            // shadow distance of 8 or 0 replaces the 20 set by OnInitialize.
            Shader.globalMaximumLOD = shaderLod;
            QualitySettings.shadowDistance = bShadow ? 8f : 0f;
        }

        private static void OnQualitySetUltra()
        {
            shaderLod = 300;
            bHasPostEffect = true;
            bHasBloom = true;
            bHasDof = true;
            iColorGradingQuality = 0;
            bHasRadialBlur = true;
            bHasScreenDistortion = true;
            bShadow = true;
            bHasDistortEffect = true;
        }

        private static void OnQualitySetHigh()
        {
            shaderLod = 250;
            bHasPostEffect = true;
            bHasBloom = true;
            bHasDof = true;
            iColorGradingQuality = 0;
            bHasRadialBlur = true;
            bHasScreenDistortion = true;
            bShadow = true;
            bHasDistortEffect = false;
        }

        private static void OnQualitySetMedium()
        {
            shaderLod = 200;
            bHasPostEffect = true;
            bHasBloom = true;
            bHasDof = false;
            // Medium and Low share color-grading level 1, while Ultra and High use 0.
            iColorGradingQuality = 1;
            bHasRadialBlur = true;
            bHasScreenDistortion = false;
            bShadow = false;
            bHasDistortEffect = false;
        }

        private static void OnQualitySetLow()
        {
            shaderLod = 150;
            bHasPostEffect = false;
            bHasBloom = false;
            bHasDof = false;
            iColorGradingQuality = 1;
            bHasRadialBlur = false;
            bHasScreenDistortion = false;
            bShadow = false;
            bHasDistortEffect = false;
        }

        /// <summary>
        /// The bInitialized guard means these engine overrides are written once, on the first
        /// SetQuality call. Later tier changes leave them as set.
        /// </summary>
        private static void OnInitialize()
        {
            if (bInitialized)
            { return; }

            QualitySettings.anisotropicFiltering = AnisotropicFiltering.Disable;
            QualitySettings.pixelLightCount = 0;
            QualitySettings.antiAliasing = 0;

            // override quality settings
            QualitySettings.shadowCascades = 0;
            QualitySettings.shadowProjection = ShadowProjection.StableFit;
            QualitySettings.shadowDistance = 20f;

            bInitialized = true;
        }
    }
}
