/*
 * Simulates a point light without a real light, by adding its colour into the spherical-harmonic
 * data of nearby baked light probes each frame and, when FakePointLightSettings.bRealLight is set,
 * by driving a sphere-volume material in view space. Each Update runs LightProbesManager.PreFrame
 * to put the original probe data back. It then finds the light's probe indices once, refreshes
 * intensity, range and position in setParams, and adds one attenuated directional SH term per
 * probe. LightProbesManager.PostFrame in LateUpdate then publishes the summed coefficients. All
 * lights share the manager's static arrays, so every light's additions land in the same working
 * copy.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Rendering;


namespace Game.Shading.Runtime
{
    /// <summary>
    /// Global switches read by every FakePointLight: bRealLight enables the view-space material and
    /// stencil path, and lightProbeIntensityScale multiplies each light's intensity before it
    /// reaches the probes.
    /// </summary>
    public static class FakePointLightSettings
    {
        public static bool bRealLight = false;
        public static bool enableFakePointLight = true;
        public static float lightProbeIntensityScale = 4.0f;
    }
	public partial class FakePointLight : MonoBehaviour
	{
		#region public_params

        /// <summary>
        /// Sampled at Time.timeSinceLevelLoad in setParams; when null, _intensity keeps its last
        /// value, which starts at 0.
        /// </summary>
        public AnimationCurve intensityCurve;

        public Color color = Color.black;

        public Vector3 offset = Vector3.zero;
        /// <summary>
        /// A value above 0 is used as the radius; 0 or less falls back to half of localScale.x.
        /// </summary>
        public float range;
        /// <summary>
        /// Indices into LightProbesManager.probePositions, filled by collectLightProbes; being
        /// public and serialized, a list gathered in the editor can carry into play mode.
        /// </summary>
        public List<int> lightProbes;

		#endregion

		#region other_big
		#endregion

		#region extend_params
		/// <summary>
		/// Per-frame values derived by setParams and read by the properties, the shader upload and
		/// the probe update.
		/// </summary>
		protected Vector3 _position = Vector3.zero;
		protected float _intensity = 0.0f;
		protected float _range = 0.0f;
        #endregion

        #region Ext

        /// <summary>
        /// Last inside/outside result, so the stencil states are rewritten only when the camera
        /// crosses the sphere.
        /// </summary>
        bool isEyeInside = false;
        Camera camera;
        #endregion
        #region ctor_and_dtor
        #endregion

        #region properties

        public Vector3 Position
        {
            get { return _position; }
        }
        public float Range
        {
            get { return _range; }
        }
        public float Intensity
        {
            get { return _intensity; }
        }

        #endregion

        #region memberFuncs
        #endregion

        #region frameCalls


        /// <summary>
        /// Does nothing until the manager has started the level. In edit mode it queries again on
        /// every call, so a moved light picks up new probes. In play mode it queries only while the
        /// list is empty, so one result is kept for the rest of the level; an empty result is
        /// queried again next frame. setParams runs first so the query uses the current position
        /// and range.
        /// </summary>
        public void collectLightProbes()
        {
            if (!LightProbesManager.bLevelStart)
                return;

            if((Application.isEditor && !Application.isPlaying) || (lightProbes == null || lightProbes.Count == 0))
            {
                if (lightProbes == null)
                    lightProbes = new List<int>();

                lightProbes.Clear();
                setParams();
                LightProbesManager.CollectLightProbes(_position, _range, ref lightProbes);
            }
        }

        /// <summary>
        /// Empties the list, which makes the next collectLightProbes call query again.
        /// </summary>
        public void ClearLightProbes()
        {
            if (lightProbes == null)
                return;

            lightProbes.Clear();
        }

        void Start()
		{
		}

        private void OnEnable()
        {
            Collider collider = gameObject.GetComponent<Collider>();
            if (collider != null)
            {
                collider.enabled = false;
            }
        }

        /// <summary>
        /// Only the bRealLight path uses the main camera's normal/depth pass, so only that path
        /// asks to drop it.
        /// </summary>
        private void OnDisable()
        {
            if (FakePointLightSettings.bRealLight)
            {
                NormalDepthRenderPass.DisableNormalDepthRenderPassFor(Camera.main);
            }
        }
        void OnBecameVisible()
		{
			enabled = true;
		}

		void OnBecameInvisible()
		{
			enabled = false;
		}

		/// <summary>
		/// Order matters: PreFrame must restore the original probes before any light adds to them,
		/// and only the first light per frame actually restores, because bReset blocks the rest
		/// until PostFrame.
		/// </summary>
		void Update()
		{
            LightProbesManager.PreFrame();
            collectLightProbes();
            setParams();
            if (FakePointLightSettings.bRealLight)
            {
                CheckCameraInside();

                // The w component stores 1/range; for example, range 2 gives 0.5.
                var viewLightPos = Camera.main.worldToCameraMatrix.MultiplyPoint(_position);
                gameObject.GetComponent<Renderer>().material.SetVector("_LightColor", new Vector4(color.r, color.g, color.b, _intensity));
                gameObject.GetComponent<Renderer>().material.SetVector("_LightPosVS", new Vector4(viewLightPos.x, viewLightPos.y, viewLightPos.z, 1.0f / _range));
            }

            UpdateLightProbes();
        }

        private void LateUpdate()
        {
            LightProbesManager.PostFrame();
        }

        void setParams()
		{
			if (intensityCurve != null)
				_intensity = intensityCurve.Evaluate(Time.timeSinceLevelLoad);

			// For example, range 0 and localScale.x 4 give _range 2; the offset moves the centre
			// but not the radius.
			_range = range > 0.0f ? range : gameObject.transform.localScale.x * 0.5f;
			_position = gameObject.transform.position + offset;

		}

		/// <summary>
		/// The first call that finds a camera forces the stencil write even if the inside flag has
		/// not changed. The inside test uses half of localScale.x around the transform, ignoring
		/// range and offset.
		/// </summary>
		void CheckCameraInside()
		{
            bool firstProcess = false;
			if (camera == null)
			{
				camera = Camera.main != null ? Camera.main : Camera.current;
				if (camera == null)
					return;
                else
                {
                    firstProcess = true;
                }
			}
			
			float lightRadius = gameObject.transform.localScale.x * 0.5f;
            float sqrDist = (camera.transform.position - gameObject.transform.position).sqrMagnitude;
            bool inside = sqrDist < lightRadius * lightRadius;
			if (firstProcess || inside != isEyeInside)
			{
                // A material without these properties only logs a warning; the SetInt calls below
                // still run.
                if (!gameObject.GetComponent<Renderer>().material.HasProperty("_StencilCompFront") ||
                    !gameObject.GetComponent<Renderer>().material.HasProperty("_StencilPassFrontOp") ||
                    !gameObject.GetComponent<Renderer>().material.HasProperty("_StencilCompBack") ||
                    !gameObject.GetComponent<Renderer>().material.HasProperty("_StencilPassBackOp"))
                {
                    UnityEngine.Debug.LogWarning("There is no properties in the materail : " + gameObject.GetComponent<Renderer>().material.name);
                }
                
                
                isEyeInside = inside;
				// Inside the sphere, depth testing is switched to Always and the depth-fail ops
				// mark pixels, with front faces decrementing and back faces incrementing. Outside,
				// the pass ops do this, with front faces incrementing and back faces decrementing,
				// under LessEqual.
				if (isEyeInside)
				{
                    UnityEngine.Debug.LogWarning("is Inside");
                    gameObject.GetComponent<Renderer>().material.SetInt("_ZComp", (int)UnityEngine.Rendering.CompareFunction.Always);
                    gameObject.GetComponent<Renderer>().material.SetInt("_StencilCompFront", (int)UnityEngine.Rendering.CompareFunction.Always);
                    gameObject.GetComponent<Renderer>().material.SetInt("_StencilPassFrontOp", (int)UnityEngine.Rendering.StencilOp.Keep);
                    gameObject.GetComponent<Renderer>().material.SetInt("_StencilZFailFrontOp", (int)UnityEngine.Rendering.StencilOp.DecrementWrap);
                    gameObject.GetComponent<Renderer>().material.SetInt("_StencilCompBack", (int)UnityEngine.Rendering.CompareFunction.Always);
                    gameObject.GetComponent<Renderer>().material.SetInt("_StencilPassBackOp", (int)UnityEngine.Rendering.StencilOp.Keep);
                    gameObject.GetComponent<Renderer>().material.SetInt("_StencilZFailBackOp", (int)UnityEngine.Rendering.StencilOp.IncrementWrap);
                }
                else
                {
                    gameObject.GetComponent<Renderer>().material.SetInt("_StencilCompFront", (int)UnityEngine.Rendering.CompareFunction.Always);
                    gameObject.GetComponent<Renderer>().material.SetInt("_StencilPassFrontOp", (int)UnityEngine.Rendering.StencilOp.IncrementWrap);
                    gameObject.GetComponent<Renderer>().material.SetInt("_StencilZFailFrontOp", (int)UnityEngine.Rendering.StencilOp.Keep);
                    gameObject.GetComponent<Renderer>().material.SetInt("_StencilCompBack", (int)UnityEngine.Rendering.CompareFunction.Always);
                    gameObject.GetComponent<Renderer>().material.SetInt("_StencilPassBackOp", (int)UnityEngine.Rendering.StencilOp.DecrementWrap);
                    gameObject.GetComponent<Renderer>().material.SetInt("_StencilZFailBackOp", (int)UnityEngine.Rendering.StencilOp.Keep);
                    gameObject.GetComponent<Renderer>().material.SetInt("_ZComp", (int)UnityEngine.Rendering.CompareFunction.LessEqual);
                }
			}
			
		}

        /// <summary>
        /// Returns early when the level has not started or no list exists; otherwise it adds one
        /// contribution per collected probe.
        /// </summary>
        void UpdateLightProbes()
        {
            if (!LightProbesManager.bLevelStart)
                return;

            if (lightProbes == null)
                return;
            
            for (int i = 0; i < lightProbes.Count; ++i)
            {
                int lpIdx = lightProbes[i];
                // The index handed on is the probe index times 27; for example, probe 3 gives 81.
                AddSHPointLight(color, _position, _range, _intensity * FakePointLightSettings.lightProbeIntensityScale, lpIdx * 27, LightProbesManager.probePositions[lpIdx]);
            }
        }

        void AddSHPointLight(Color color, Vector3 position, float range, float intensity, int index, Vector3 probePosition)
        {
            // Attenuation is 1/(1 + d²/r²); for example, a probe 2 units away from a light with
            // range 2 gets 0.5, and one at the centre gets 1 with a zero direction.
            Vector3 diff = position - probePosition;
            float attenuation = 1.0f / (1.0f + diff.sqrMagnitude / (range * range));
            AddSHDirectionalLight(color, diff.normalized, intensity * attenuation, index);
        }

        // just for test
        void OnDrawGizmos()
        {
            Gizmos.color = new Color(0f, 1f, 0f, 0.25f);
            // Same radius rule as setParams, but drawn at the transform without the offset.
            Gizmos.DrawSphere(gameObject.transform.position, range > 0.0f ? range : gameObject.transform.localScale.x * 0.5f);
        }

        #endregion

    }
}
