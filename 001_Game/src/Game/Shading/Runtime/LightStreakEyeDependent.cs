/*
 * Billboards a light streak toward the camera and scales it by how closely the view direction
 * follows a fixed light direction reflected off a surface facing down the parent's up axis. The
 * scale is factor³ of the scale taken at Start, and factors below 0.2 hide the streak. A global
 * switch turns off both the work and the visibility toggling.
 */
using UnityEngine;

namespace Game.Shading.Runtime
{
    public static class LightStreakEyeDependentSettings
    {
        public static bool enableStreakEyeDependent = true;
        
    }

    public class LightStreakEyeDependent : MonoBehaviour
    {
        Vector3 originalScale = Vector3.one;

        /// <summary>
        /// The three components are normalized together in LateUpdate; if all three are 0 the
        /// direction is zero, so the factor and scale become 0.
        /// </summary>
        [Range(-1.0f, 1.0f)]
        public float lightDirX = 0.0f;
        [Range(-1.0f, 1.0f)]
        public float lightDirY = 0.0f;
        [Range(-1.0f, 1.0f)]
        public float lightDirZ = 0.0f;

        Vector3 startScale = Vector3.one;
        /// <summary>
        /// The reflection normal is the negative of the parent's up axis; without a parent it stays
        /// zero, so the reflected light equals lightDir.
        /// </summary>
        Vector3 realNormal = Vector3.zero;
        Camera camera;
        // Use this for initialization
        void Start()
        {
            originalScale = startScale = gameObject.transform.localScale;
        }
        
        void OnBecameVisible()
        {
            if (!LightStreakEyeDependentSettings.enableStreakEyeDependent)
                return;

            enabled = true;
        }

        void OnBecameInvisible()
        {
            if (!LightStreakEyeDependentSettings.enableStreakEyeDependent)
                return;

            enabled = false;
        }
        void LateUpdate()
        {
            if (!LightStreakEyeDependentSettings.enableStreakEyeDependent)
                return;

            if (gameObject.transform.parent != null)
            {
                realNormal = -gameObject.transform.parent.up;
                realNormal.Normalize();
            }
            
            // Camera.main is preferred and the result is cached; with no camera nothing changes.
            if (camera == null)
            {
                camera = Camera.main;
                if (camera == null)
                    camera = Camera.current;
            }
            if (camera == null)
                return;


            Vector3 viewDir = (camera.transform.position - gameObject.transform.position);
            viewDir.Normalize();

            Vector3 lightDir= new Vector3(lightDirX, lightDirY, lightDirZ);
            lightDir.Normalize();

            //// 出射光线 = 入射光线 - 2 * N(平面法线) * dot(入射光线， 平面法线)
            Vector3 reflectLight = lightDir - 2.0f * realNormal * Mathf.Clamp01(Vector3.Dot(lightDir, realNormal));

            // Clamp01 means a light direction with a negative dot against the normal passes
            // unreflected. For example, a dot product of 0.5 gives 0.125 of the original scale,
            // while 0.19 gives zero.
            float factor = Vector3.Dot(viewDir, reflectLight);
            if (factor < 0.2f)
                factor = 0;

            gameObject.transform.localScale = factor* factor* factor * originalScale;
            // Points the streak's forward axis at the camera.
            gameObject.transform.forward = viewDir;

        }

        /// for Test
        void OnDrawGizmos()
        {
            Gizmos.color = new Color(0.2f, 0.3f, 3f, 0.35f);
            Gizmos.matrix = this.transform.localToWorldMatrix;
        }
    }
}
