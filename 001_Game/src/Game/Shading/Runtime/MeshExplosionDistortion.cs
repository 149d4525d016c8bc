/*
 * Animates a distortion material on this object's renderer over a one-second cycle, taking its
 * strength and alpha from two animation curves. While the component is enabled, it asks
 * DistortionRenderPass to turn the distortion pass on for the main camera. Visibility callbacks
 * enable and disable the component, so the pass follows whether the mesh is on screen.
 */
using UnityEngine;

namespace Game.Shading.Runtime
{
    [DisallowMultipleComponent]
    public class MeshExplosionDistortion : MonoBehaviour
    {
        public bool Distortion;
        private float LifeTime = 1f;
        private bool IsLoop = true;
        public AnimationCurve DistortionStrength;
        public AnimationCurve DistortionAlpha;
        private float distortTime;
        private Renderer renderer;

        // Use this for initialization
        private void Start()
        {
            renderer = this.gameObject.GetComponent<Renderer>();
        }

        private void OnEnable()
        {
            DistortionRenderPass.EnableDistortionRenderPassFor(Camera.main);
        }

        private void OnDisable()
        {
            if (Distortion)
            {
                // Resetting only here makes the curves restart from 0 each time the object comes
                // back into view.
                distortTime = 0f;
            }
            DistortionRenderPass.DisableDistortionRenderPassFor(Camera.main);
        }

        private void OnBecameVisible()
        {
            this.enabled = true;
        }

        private void OnBecameInvisible()
        {
            this.enabled = false;
        }

        private void LateUpdate()
        {
            Distort();
        }

        private void Distort()
        {
            if (!Distortion)
            {
                return;
            }
            distortTime += Time.deltaTime;

            // LifeTime is 1 and IsLoop is true, so time wraps to 0 every second. Without looping,
            // t would hold at 1.
            if (distortTime >= LifeTime)
            {
                if (IsLoop)
                {
                    distortTime = 0f;
                }
                else
                {
                    distortTime = LifeTime;
                }
            }

            if (distortTime < 0f)
            {
                distortTime = 0f;
            }

            float t = distortTime / LifeTime;
            // Strength is clamped to ±5 before scaling, so the shader gets at most ±5000; a curve
            // value of 0.3 becomes 300.
            float strength = Mathf.Clamp(DistortionStrength.Evaluate(t), -5f, 5f) * 1000f;
            float alpha = Mathf.Clamp(DistortionAlpha.Evaluate(t), 0f, 1f);

            // Reading material gives this renderer its own material instance, so these writes
            // affect only this object.
            Color c = this.gameObject.GetComponent<Renderer>().material.GetColor("_baseColor");
            c.a = alpha;
            renderer.material.SetFloat("_strength", strength);
            renderer.material.SetColor("_baseColor", c);
            // Passes the reciprocal of the screen size, for example 1/1920, about 0.00052, and is
            // refreshed each frame so a resize is picked up.
            renderer.material.SetVector("_screenParam", new Vector4(1.0f / Screen.width, 1.0f / Screen.height, 0f, 0f));
        }
    }
}
