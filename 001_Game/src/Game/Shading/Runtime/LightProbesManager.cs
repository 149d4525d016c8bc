/*
 * Holds static state shared by all fake point lights: a working copy and an untouched copy of the
 * baked SH probes, their positions and a space partition for finding them. OnLevelStart snapshots
 * the scene's probes. Each frame, PreFrame reassigns the untouched coefficients to the scene and
 * resets the working copy. Lights then add into the working copy, and PostFrame assigns it back.
 * The bReset flag makes restore and publish happen once per frame however many lights call them.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace Game.Shading.Runtime
{
	public static class LightProbesManager
	{
		#region varis

		/// <summary>
		/// coefficients is the working copy that lights add into; coefficientsOrg keeps the baked
		/// values used to reset it.
		/// </summary>
		public static SphericalHarmonicsL2[] coefficients = new SphericalHarmonicsL2[0];
        public static SphericalHarmonicsL2[] coefficientsOrg = new SphericalHarmonicsL2[0];
		/// <summary>
		/// Same order as the baked probes, so an index works in both coefficient arrays.
		/// </summary>
		public static List<Vector3> probePositions = null;

		public static float[] dirFactors = new float[9];

		public static LightProbesSpacePartition lightprobesSP = null;

		public static bool bLevelStart = false;
		public static bool bInitialized = false;
        public static bool bReset = false;
		
		#endregion

		#region funcs
		/// <summary>
		/// Asks every FakePointLight in the scene to gather its probes; it returns early before
		/// setup finishes or when the scene has no probes.
		/// </summary>
		public static void CollectProbesForFLs()
        {
            if (!bInitialized || !bLevelStart)
                return;

            if (LightmapSettings.lightProbes == null)
                return;

            FakePointLight[] fakepls = GameObject.FindObjectsOfType<FakePointLight>();
            if (fakepls == null || fakepls.Length == 0)
                return;

            if(Application.isEditor)
                UnityEngine.Debug.Log("CollectProbesForFLs : " + fakepls.Length);
            for (int i = 0; i < fakepls.Length; ++i)
            {
                fakepls[i].collectLightProbes();
            }

        }
        /// <summary>
        /// Creates the position list once and returns true on later calls.
        /// </summary>
        public static bool Initialize()
		{
			if (bInitialized)
				return true;

			if (probePositions == null)
				probePositions = new List<Vector3>();
			
			if (probePositions == null)
				return false;

			bInitialized = true;
			UnityEngine.Debug.Log("LightProbesManager : Initialized ");
			return true;
		}

		/// <summary>
		/// bLevelStart is cleared first, so an early return leaves every light inactive. The
		/// partition is built only when none is supplied. Both coefficient arrays are resized to
		/// the baked probe count and filled from it, and the positions list is refilled.
		/// </summary>
		public static bool OnLevelStart(ref LightProbesSPVoxel sp)
		{
			if (!Initialize())
				return false;
			
			bLevelStart = false;

			if (LightmapSettings.lightProbes == null)
			{
				UnityEngine.Debug.Log("LightProbesManager : OnLevelStart : failed cos the lightprobes not exist");
                return false;
			}
			if (sp == null)
			{
					sp = new LightProbesSPVoxel();
					if (sp == null)
					{
						UnityEngine.Debug.Log("LightProbesManager : OnLevelStart : Create LightProbesSPVoxel failed");
						return false;
					}
					sp.GenerateSP();
			}
			lightprobesSP = sp;

            Array.Resize<SphericalHarmonicsL2>(ref coefficients, LightmapSettings.lightProbes.bakedProbes.Length);
            Array.Copy(LightmapSettings.lightProbes.bakedProbes, coefficients, LightmapSettings.lightProbes.bakedProbes.Length);

            Array.Resize<SphericalHarmonicsL2>(ref coefficientsOrg, LightmapSettings.lightProbes.bakedProbes.Length);
            Array.Copy(LightmapSettings.lightProbes.bakedProbes, coefficientsOrg, LightmapSettings.lightProbes.bakedProbes.Length);

            probePositions.Clear();
			probePositions.AddRange(LightmapSettings.lightProbes.positions);

            // Makes the next PreFrame perform a restore.
            bReset = false;

            bLevelStart = true;

            // In edit mode no lights run their play-time flow, so probes are gathered for them
            // here.
            if (Application.isEditor && !Application.isPlaying)
            {
                CollectProbesForFLs();
            }

            UnityEngine.Debug.Log("LightProbesManager : OnLevelLoaded");
			return true;
		}

        /// <summary>
        /// For example, with three lights, the first call restores and sets bReset, and the other
        /// two return until PostFrame clears it.
        /// </summary>
        public static void PreFrame()
        {
            if (!bLevelStart )
                return;
            if (bReset)
                return;

            if (LightmapSettings.lightProbes == null)
                return;

            LightmapSettings.lightProbes.bakedProbes = coefficientsOrg;
            Array.Copy(coefficientsOrg, coefficients, coefficientsOrg.Length);
            bReset = true;
        }

        /// <summary>
        /// Publishes only when PreFrame restored this frame, then clears bReset for the next frame.
        /// </summary>
        public static void PostFrame()
        {
            if (!bLevelStart )
                return;
            if (LightmapSettings.lightProbes == null)
                return;
            if (bReset == false)
                return;

            LightmapSettings.lightProbes.bakedProbes = coefficients;
            bReset = false;
        }

        /// <summary>
        /// Puts the baked values back into the scene; bLevelStart stays as it is.
        /// </summary>
        public static void ResetLightProbe()
        {
            if (LightmapSettings.lightProbes)
            {
                if (coefficientsOrg != null)
                {
                    LightmapSettings.lightProbes.bakedProbes = coefficientsOrg;
                }
            }
        }

		/// <summary>
		/// Relies on OnLevelStart having set lightprobesSP; FakePointLight checks bLevelStart
		/// before calling.
		/// </summary>
		public static bool CollectLightProbes(Vector3 center, float radius, ref List<int> result)
		{
			return lightprobesSP.GetLightProbes(center, radius, ref result);
		}
		#endregion
	}
}
