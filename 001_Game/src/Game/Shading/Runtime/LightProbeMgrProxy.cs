/*
 * Scene entry point for the light probe manager: in play mode Start hands the serialized partition
 * to LightProbesManager.OnLevelStart, and GenerateData does the same on demand. OnDestroy puts the
 * original baked probe data back, and Update draws the partition when debugDrawPartition is set.
 */
using UnityEngine;

namespace Game.Shading.Runtime
{
    
	[DisallowMultipleComponent]
	[ExecuteInEditMode]
	public class LightProbeMgrProxy : MonoBehaviour
	{
		public LightProbesSPVoxel sp;
        public bool debugDrawPartition = false;
        // Use this for initialization
		void Start()
		{
			if (Application.isEditor && !Application.isPlaying)
				return;
			UnityEngine.Debug.Log("LightProbeMgrProxy : Start");
			_generateProbeData();
		}

		void Awake()
		{
        }

		void OnDestroy()
		{
			UnityEngine.Debug.Log("LightProbeMgrProxy : OnDestroy");
			_resetLightProbe();
		}
		
		void Update()
		{
			if (sp != null && debugDrawPartition)
				sp.DebugDraw();
		}
		
		public void GenerateData()
		{
			UnityEngine.Debug.Log("LightProbeMgrProxy : GenerateData");
			_generateProbeData();
		}

		void _generateProbeData()
		{
			// sp is passed by ref, so a partition the manager creates when the field is null is
			// stored back into this component.
			LightProbesManager.OnLevelStart(ref sp);
		}

		void _resetLightProbe()
		{
            LightProbesManager.ResetLightProbe();
        }
    }
}
