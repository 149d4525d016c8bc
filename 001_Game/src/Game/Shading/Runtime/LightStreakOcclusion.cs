/*
 * Fades a camera-facing light streak out when its position is off-screen or a ray toward the main
 * camera hits the occluder layer, and fades it back in when clear. While visible, a coroutine runs
 * the test every rayTestIntervalTime seconds and only records state changes. LateUpdate billboards
 * the streak and lerps its scale over fadeTime toward the target chosen by the last change.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Shading.Runtime
{
    public static class LightStreakSettings
    {
        public static bool enableStreak = true;
        public static float rayTestIntervalTime = 0.1f;
        /// <summary>
        /// The layer is looked up by name once, when this class is first used.
        /// </summary>
        public static int lightStreakOccluderMask = 1 << LayerMask.NameToLayer("LightStreakOccluder");
    }

    [ExecuteInEditMode]
    public class LightStreakOcclusion : MonoBehaviour
    {
        public static bool enableStreak = true;

        Vector3 originalScale = Vector3.one;
        Vector3 startScale = Vector3.one;
        Vector3 targetScale = Vector3.zero;
        float fadingT = 0.0f;
        public float fadeTime = 0.5f;
        /// <summary>
        /// state 0 is the initial shown state, -1 is fading out or hidden, and 1 is fading in or
        /// shown; fadingT is the elapsed time of the current fade.
        /// </summary>
        int state = 0;
        bool visible = false;
        // Use this for initialization
        void Start()
        {
            originalScale = startScale = gameObject.transform.localScale;
        }

        
        void OnBecameVisible()
        {
            if (!LightStreakSettings.enableStreak)
                return;

            enabled = true;
            // Started by name so that StopCoroutine with the same string can end it when the
            // streak leaves view.
            StartCoroutine("startTestOcclusion", LightStreakSettings.rayTestIntervalTime);
        }

        void OnBecameInvisible()
        {
            if (!LightStreakSettings.enableStreak)
                return;

            enabled = false;
            StopCoroutine("startTestOcclusion");
        }

        IEnumerator startTestOcclusion(float waitTime)
        {
            while (true)
            {
                doTestOcclusion();
                yield return new WaitForSeconds(waitTime);
            }
        }

        void doTestOcclusion()
        {
            if (!LightStreakSettings.enableStreak)
            {
                // With streaks turned off globally the component disables itself.
                enabled = false;
                return;
            }

            if (Camera.main == null)
                return;

            bool inShadow = false;
            Vector3 point = Camera.main.WorldToScreenPoint(gameObject.transform.position);
            // Off-screen counts the same as blocked, so the raycast is skipped.
            inShadow = (point.x < 0 || point.x > Camera.main.pixelWidth || point.y < 0 || point.y > Camera.main.pixelHeight);

            if (!inShadow)
            {
                // Casts from the streak toward the camera for at most 500 units, hitting only the
                // occluder layer.
                inShadow = Physics.Raycast(gameObject.transform.position, (Camera.main.transform.position - gameObject.transform.position), 500, LightStreakSettings.lightStreakOccluderMask);
            }
            

            if (inShadow)
            {
                // A fade begins only on a transition, starting from the current scale, so
                // reversing mid-fade continues smoothly; the initial state 0 also fades out.
                if (state >= 0)
                {
                    state = -1;
                    fadingT = 0.0f;
                    startScale = gameObject.transform.localScale;
                    targetScale = Vector3.zero;
                }
            }
            else
            {
                if (state < 0)
                {
                    state = 1;
                    fadingT = 0.0f;
                    startScale = gameObject.transform.localScale;
                    targetScale = originalScale;
                }
            }
        }

        void LateUpdate()
        {
            if (Camera.main == null)
                return;
            
            // Billboarding runs even when streaks are turned off globally.
            Vector3 viewDir = (Camera.main.transform.position - gameObject.transform.position);
            viewDir.Normalize();
            gameObject.transform.forward = viewDir;

            if (!LightStreakSettings.enableStreak)
                return;

            // Once fadingT reaches fadeTime the scale is left alone until the next transition
            // resets fadingT.
            if (fadingT < fadeTime)
            {
                if (state == -1 || state == 1)
                {
                    fadingT += Time.deltaTime;
                    // For example, fadeTime 0.5 and a 0.1 second frame give alpha 0.2, moving the
                    // scale a fifth of the way to the target; alpha is clamped at 1 on the last
                    // step.
                    float alpha = fadingT / fadeTime;
                    if (alpha > 1.0f)
                    {
                        fadingT = fadeTime;
                        alpha = 1.0f;
                    }

                    gameObject.transform.localScale = (targetScale - startScale) * alpha + startScale;
                }
            }
        }

        // just for test
        void OnDrawGizmos()
        {
            Gizmos.color = new Color(0.2f, 0.3f, 3f, 0.35f);
            Gizmos.matrix = this.transform.localToWorldMatrix;
        }
    }
}
