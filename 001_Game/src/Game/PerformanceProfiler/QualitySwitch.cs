/*
 * Runs an on-screen test harness that switches rendering features at runtime while a GameProfiler
 * measures frame rate, and memory if enabled, for the loaded scene. Start caches the scene's
 * terrain, particles, animators, skinned meshes and tagged test objects. It then pushes each
 * feature's starting state into the engine, computes the screen-to-design ratios and starts the
 * profiler. In OnGUI, each button press advances a counter or flips a flag and reapplies just that
 * feature through its Enable method. Update forwards to the profiler every frame, and OnDestroy
 * ends it and logs the results gathered by the nested FPSStatistics and MemoryStatistics classes.
 */
using UnityEngine;
using UnityEngine.Profiling;
using System.Text;
using Game.Shading.Runtime;

namespace Game.PerformanceProfiler 
{
	public class QualitySwitch : MonoBehaviour 
	{
		public int Quality = (int)GameQualitySettings.QUALITYLEVEL.QL_LOW;
		public bool FPSProfile = true;
		public bool MemoryProfile = false;

		/// <summary>
		/// Filled once in Start from active objects tagged TestObject, so tagged objects created
		/// later are not toggled.
		/// </summary>
		GameObject[] testObjects = null;
		
		private string sceneName = string.Empty;
		private bool shaderEnable = true;
		/// <summary>
		/// These ints are counters, not flags. Each one steps through a fixed range in OnGUI and
		/// wraps to 0: shadow 0–3, terrain 0–3, character 0–5, animation 0–2, texture 0–3, bloom
		/// 0–2.
		/// </summary>
		private int terrainEnable = 1;
		private int characterEnable = 1;
		private bool alphaTestEnable = true;
		private bool alphaBlendEnable = true;
		private int shadowEnable = 0;
		private int animationEnable = 0;
		private int textureQuality = 0;
		/// <summary>
		/// Starts at 12, but it only reaches QualitySettings when the ShadowDist button is pressed.
		/// </summary>
		private float shadowDistance = 12.0f;
		private bool particleEnable = true;
		private int bloomEnable = 0;
		private bool testObjectEnable = true;
		private bool desaturateEnable = false;
		private bool distortionEnable = false;
		private bool showUI = true;
		
		/// <summary>
		/// The button layout is authored for this resolution, and ratio_width and ratio_height
		/// scale it to the real screen.
		/// </summary>
		public float design_width = 1920f;
		public float design_height = 1080f;
		private float ratio_width = 1f;
		private float ratio_height = 1f;

		/// <summary>
		/// Cached once in Start. The character, animation and particle toggles act only on these
		/// arrays, while the shadow and alpha toggles search the scene again on each call.
		/// </summary>
		SkinnedMeshRenderer[] smrs = null;
		Animator[] animators = null;
		ParticleRenderer[] prs = null;
		ParticleSystem[] particleSystems = null;
		GameObject terrain = null;
		GameProfiler gp = null;

		private void Start()
		{
			QualitySettings.pixelLightCount = 0;
			// The null-conditional leaves terrain null in a scene without a Terrain, and
			// EnableTerrain then does nothing.
			terrain = FindObjectOfType<Terrain>()?.gameObject;
			prs = FindObjectsOfType<ParticleRenderer>();
			particleSystems = FindObjectsOfType<ParticleSystem>();
			animators = FindObjectsOfType<Animator>();
			smrs = FindObjectsOfType<SkinnedMeshRenderer>();
            testObjects = GameObject.FindGameObjectsWithTag("TestObject");

			// Applies each feature's starting value so the scene matches the fields before the
			// first press. EnableAlphaTest is not called here, so alpha-tested renderers keep
			// their scene state until that button is used.
			EnableShadow();
			EnableShader();
			EnableTerrain();
			EnableCharacter();
			EnableAnimation();
			EnableTexQuality();
			EnableParticles();
			EnableAlphaBlend();
			EnableTestObject();
			EnableBloom();
			EnableDesaturate();
			EnableDistortion();

			StringBuilder sb = new StringBuilder(string.Empty,256);
			for(int i = 0; i < 257; i++)
			{
                sb.Append(i);
            }

            // On a 1280×720 screen both ratios are about 0.667, so a button authored at x = 1000
            // is drawn near 667. The ratios must be set before FPSStatistics is built, because its
            // constructor stores them.
            ratio_width = Screen.width / design_width;
            ratio_height = Screen.height / design_height;

			sceneName = Application.loadedLevelName;
			gp = new GameProfiler(sceneName);

			IProfilerStatistics fpsStatistics = new FPSStatistics(ratio_width, ratio_height);
			IProfilerStatistics memStatistics = new MemoryStatistics();

			// Both collectors are always built, but only those whose inspector flag is set are
			// registered and receive calls.
			if(FPSProfile)
			{
				gp.RegisterStatistics(fpsStatistics);
			}

			if(MemoryProfile)
			{
				gp.RegisterStatistics(memStatistics);
			}

			gp.Start();
		}
		
		private void OnGUI()
		{
			GUIStyle style = new GUIStyle();
			// Font size scales with width only: 50 × 0.667 gives 33 at 1280 pixels wide.
			style.fontSize = (int)(50.0f * ratio_width);
			style.fontStyle = FontStyle.Bold;

			// ShowUI is drawn before the early return, so it stays on screen and can bring the
			// other buttons back.
			if(GUI.Button(new Rect(1000 * ratio_width, 560 * ratio_height, 200 * ratio_width, 60 * ratio_height), "ShowUI", style))
			{
				showUI = !showUI;
			}

			if(!showUI)
			{
				return;
			}

			if(GUI.Button(new Rect(100 * ratio_width, 200 * ratio_height, 200 * ratio_width, 60 * ratio_height), "Shadow", style))
			{
				// Cycles 0→1→2→3→0. In EnableShadow, 0 and 2 give hard shadows and 1 and 3 give
				// none.
				shadowEnable++;
				if(shadowEnable == 4)
				{
					shadowEnable = 0;
				}
				EnableShadow();
			}
			if(GUI.Button(new Rect(100 * ratio_width, 320 * ratio_height, 200 * ratio_width, 60 * ratio_height), "Bloom", style))
			{
				bloomEnable++;
				if(bloomEnable == 3)
				{
					bloomEnable = 0;
				}
				EnableBloom();
			}
			if(GUI.Button(new Rect(100 * ratio_width, 440 * ratio_height, 200 * ratio_width, 60 * ratio_height), "Shader", style))
			{
				shaderEnable = !shaderEnable;
				EnableShader();
			}
			if(GUI.Button(new Rect(100 * ratio_width, 560 * ratio_height, 200 * ratio_width, 60 * ratio_height), "Terrain", style))
			{
				// Starting from 1 it cycles 2→3→0→1. Only 0 and 1 change the terrain, so at 2 and
				// 3 it stays active as 1 left it.
				terrainEnable++;
				if(terrainEnable == 4)
				{
					terrainEnable = 0;
				}
				EnableTerrain();
			}
			if(GUI.Button(new Rect(100 * ratio_width, 680 * ratio_height, 200 * ratio_width, 60 * ratio_height), "Character", style))
			{
				// Only the value 0 hides the skinned meshes; from the starting value 1 that is the
				// fifth press.
				characterEnable++;
				if(characterEnable == 6)
				{
					characterEnable = 0;
				}
				EnableCharacter();
			}
			if(GUI.Button(new Rect(400 * ratio_width, 200 * ratio_height, 200 * ratio_width, 60 * ratio_height), "Animation", style))
			{
				// 0 runs animators with root motion, 1 turns root motion off, and 2 disables the
				// animators.
				animationEnable++;
				if(animationEnable == 3)
				{
					animationEnable = 0;
				}
				EnableAnimation();
			}
			if(GUI.Button(new Rect(400 * ratio_width, 320 * ratio_height, 200 * ratio_width, 60 * ratio_height), "AlphaTest", style))
			{
				alphaTestEnable = !alphaTestEnable;
				EnableAlphaTest();
			}
			if(GUI.Button(new Rect(400 * ratio_width, 440 * ratio_height, 200 * ratio_width, 60 * ratio_height), "TexQuality", style))
			{
				textureQuality++;
				if(textureQuality == 4)
				{
					textureQuality = 0;
				}
				EnableTexQuality();
			}
			if(GUI.Button(new Rect(400 * ratio_width, 560 * ratio_height, 200 * ratio_width, 60 * ratio_height), "Desaturate", style))
			{
				desaturateEnable = !desaturateEnable;
				EnableDesaturate();
			}
			if(GUI.Button(new Rect(400 * ratio_width, 680 * ratio_height, 200 * ratio_width, 60 * ratio_height), "ShadowDist", style))
			{
				// Steps down by 2 and wraps at 2, so presses from 12 give 10, 8, 6, 4, then 12.
				// The exact float comparison matches because every value is a whole number reached
				// by exact subtraction.
				shadowDistance -= 2.0f;
				if(shadowDistance == 2.0f)
				{
					shadowDistance = 12.0f;
				}
				QualitySettings.shadowDistance = shadowDistance;
			}
			if(GUI.Button(new Rect(700 * ratio_width, 200 * ratio_height, 200 * ratio_width, 60 * ratio_height), "Particles", style))
			{
				particleEnable = !particleEnable;
				EnableParticles();
			}
			if(GUI.Button(new Rect(700 * ratio_width, 320 * ratio_height, 200 * ratio_width, 60 * ratio_height), "Distortion", style))
			{
				distortionEnable = !distortionEnable;
				EnableDistortion();
			}
			if(GUI.Button(new Rect(700 * ratio_width, 440 * ratio_height, 200 * ratio_width, 60 * ratio_height), "Alpha Blend", style))
			{
				alphaBlendEnable = !alphaBlendEnable;
				EnableAlphaBlend();
			}
			if(GUI.Button(new Rect(700 * ratio_width, 560 * ratio_height, 200 * ratio_width, 60 * ratio_height), "Test Objects", style))
			{
				testObjectEnable = !testObjectEnable;
				EnableTestObject();
			}

		}
		
		private void EnableShadow()
		{
			// Lights are searched on each call rather than cached, so lights added after Start are
			// included.
			Object[] lightObj = FindObjectsOfType(typeof(Light));
			// This pass turns every directional light off, and each branch below turns them back
			// on with its shadow mode. Non-directional lights are never touched.
			if(lightObj.Length > 0)for(int i = 0; i < lightObj.Length; i ++)
			{
				Light light = (Light)lightObj[i];
				if( light )
				{			
					if(light.type == LightType.Directional)
					{
						light.enabled = false;
					}
				}
			}

			if(shadowEnable == 0)
			{
				if(lightObj.Length > 0){for(int i = 0; i < lightObj.Length; i ++)
				{
					Light light = (Light)lightObj[i];
					if( light )
					{			
						if(light.type == LightType.Directional)
						{
							light.enabled = true;
							light.shadows = LightShadows.Hard;
						}
					}
				}}
			}
			else if(shadowEnable == 1)
			{
				if(lightObj.Length > 0){for(int i = 0; i < lightObj.Length; i ++)
				{
					Light light = (Light)lightObj[i];
					if( light )
					{			
						if(light.type == LightType.Directional)
						{
							light.enabled = true;
							light.shadows = LightShadows.None;
						}
					}
				}}
			}
			else if(shadowEnable == 2)
			{
				if(lightObj.Length > 0){for(int i = 0; i < lightObj.Length; i ++)
				{
					Light light = (Light)lightObj[i];
					if( light )
					{			
						if(light.type == LightType.Directional)
						{
							light.enabled = true;
							light.shadows = LightShadows.Hard;
						}
					}
				}}
			}
			else if(shadowEnable == 3)
			{
				if(lightObj.Length > 0){for(int i = 0; i < lightObj.Length; i ++)
				{
					Light light = (Light)lightObj[i];
					if( light )
					{			
						if(light.type == LightType.Directional)
						{
							light.enabled = true;
							light.shadows = LightShadows.None;
						}
					}
				}}
			}
		}
		
		private void EnableShader()
		{
			Shader.globalMaximumLOD = shaderEnable ? 300 : 100;
		}
		
		private void EnableTerrain()
		{
			if(terrain)
			{
				if(terrainEnable == 0)
				{
					terrain.SetActive(false);
				}
				else if(terrainEnable == 1)
				{
					terrain.SetActive(true);
				}
			}
		}
		
		private void EnableCharacter()
		{
			if(smrs == null) { return; }
			
			for(int i = 0; i < smrs.Length; i++)
			{
				smrs[i].enabled = characterEnable > 0 ? true : false;
			}
		}
		
		private void EnableAnimation()
		{
			if(animators == null) { return; }
			
			for(int i = 0; i < animators.Length; i++)
			{
				// Root motion is off only at 1 and the Animator is off only at 2, so 0 leaves both
				// on.
				animators[i].applyRootMotion = animationEnable == 1 ? false : true;
				animators[i].enabled = animationEnable == 2 ? false : true;
			}
		}
		
		private void EnableAlphaTest()
		{
			Renderer[] renderers = FindObjectsOfType<Renderer>();
			for(int i = 0; i < renderers.Length; i++)
			{
				// Selects renderers whose first shared material sits in render queues 2450 to
				// 2999, the alpha-test band below the transparent queue at 3000. Renderers with no
				// material are skipped.
				if(renderers[i].sharedMaterial && renderers[i].sharedMaterial.renderQueue >= 2450 && renderers[i].sharedMaterial.renderQueue < 3000)
				{
					renderers[i].enabled = alphaTestEnable;
				}
			}
		}

		private void EnableAlphaBlend()
		{
			Renderer[] renderers = FindObjectsOfType<Renderer>();
			for(int i = 0; i < renderers.Length; i++)
			{
				// Matches any queue of 3000 or above, so overlay queues are toggled too.
				if(renderers[i].sharedMaterial && renderers[i].sharedMaterial.renderQueue >= 3000)
				{
					renderers[i].enabled = alphaBlendEnable;
				}
			}
		}
		
		private void EnableTexQuality()
		{
			// A limit of 3 skips the top three mip levels, so a 1024 texture is sampled at 128.
			// Levels 0 to 2 keep full resolution.
			QualitySettings.masterTextureLimit = textureQuality == 3 ? 3 : 0;

            // Level 3 has no branch here, so anisotropic filtering stays at ForceEnable from level
            // 2.
            if (textureQuality == 0)
            {
                QualitySettings.anisotropicFiltering = AnisotropicFiltering.Disable;
            }
            else if (textureQuality == 1)
            {
                QualitySettings.anisotropicFiltering = AnisotropicFiltering.Enable;
            }
            else if (textureQuality == 2)
            {
                QualitySettings.anisotropicFiltering = AnisotropicFiltering.ForceEnable;
            }
		}
		
		private void EnableParticles()
		{
			if(particleSystems == null && prs == null) { return; }
			
			for(int i = 0; i < prs.Length; i++)
			{
				// Legacy ParticleRenderer objects are deactivated outright, while ParticleSystems
				// only stop emitting, so live particles finish their lifetime.
				prs[i].gameObject.SetActive(particleEnable);
			}
			
			for(int i = 0; i < particleSystems.Length; i++)
			{
				particleSystems[i].enableEmission = particleEnable;
			}
		}

		private  void EnableTestObject()
		{
			if(testObjects == null) {return; }
			for(int i = 0; i < testObjects.Length; i++)
			{
				// Deactivated objects stay in the cached array, so they can be reactivated even
				// though a tag search would no longer return them.
				testObjects[i].SetActive(testObjectEnable);
			}
		}
		
		private void EnableBloom()
		{
		}
		
		private void EnableDesaturate()
		{
		}
		
		private void EnableDistortion()
		{
		}

		private void Update()
		{
			// gp stays null until Start has run, and in that case profiling is skipped.
			if(gp != null)
			{
				gp.Update();
			}
		}

		private void OnDestroy()
		{
			if(gp != null)
			{
				// End runs before Print, so the FPS counter object is gone before the results are
				// logged from the stored figures.
				gp.End();
				gp.Print();
			}
		}

		/// <summary>
		/// Measures frame rate in windows of updateInterval seconds of real time. It keeps the min,
		/// max and running sums across windows and shows the latest window on a hidden GUIText.
		/// </summary>
		public class FPSStatistics : IProfilerStatistics
		{
			/// <summary>
			/// Minimums start at 1000000 so the first window replaces them; maximums start at 0.
			/// </summary>
			private float MS_MIN = 1000000.0f, MS,  MS_MAX;
			private float FPS_MIN = 1000000.0f, FPS, FPS_MAX;
            private float ratio_width = 1f;
            private float ratio_height = 1f;
			private float lastInterval;
			private int frames = 0;
			private float updateInterval = 1;
			private float FPS_SUM, MS_SUM;
			private int intervals = 0;

			private GUIText gui;
			private StringBuilder sb;

            public FPSStatistics(float ratioW, float ratioH)
            {
                ratio_width = ratioW;
                ratio_height = ratioH;
            }
			public void Start()
			{
				Debug.Log("+++++++++++++++++ FPS Statistics Start +++++++++++++++++++");

				lastInterval = Time.realtimeSinceStartup;
				frames = 0;
				
				// Update writes this value back whenever it differs, so the measurement is not
				// held to a lower frame cap set elsewhere.
				Application.targetFrameRate = 300;

                if (sb == null)
                {
                    sb = new StringBuilder();
                }
			}

			public void Update()
			{
				if(Application.targetFrameRate != 300)
				{
					Application.targetFrameRate = 300;
				}
				
				++frames;

				float timeNow = Time.realtimeSinceStartup;
				// With the 1-second interval, 62 frames over 1.03 s of real time give FPS of about
				// 60.2 and MS of about 16.6. realtimeSinceStartup keeps the windows independent of
				// Time.timeScale.
				if(timeNow > lastInterval + updateInterval)
				{
					// The counter object is created on the first completed window and hidden from
					// the hierarchy and scene saving; End destroys it.
					if(!gui)
					{
						GameObject go = new GameObject("FPSCounter");
						go.AddComponent<GUIText>();
						go.hideFlags = HideFlags.HideAndDontSave;
						go.transform.position = Vector3.zero;
						
						gui = go.GetComponent<GUIText>();
						gui.fontSize = 20;
						gui.pixelOffset = new Vector2(1000 * ratio_width, 700 * ratio_height);
					}

					FPS = frames / (timeNow - lastInterval);
					FPS_MIN = Mathf.Min(FPS, FPS_MIN);
					FPS_MAX = Mathf.Max(FPS, FPS_MAX);

					// The 0.00001 floor keeps the division finite if a window reports zero FPS.
					MS = 1000.0f / Mathf.Max(FPS, 0.00001f);
					MS_MIN = Mathf.Min(MS, MS_MIN);
					MS_MAX = Mathf.Max(MS, MS_MAX);

					FPS_SUM += FPS;
					MS_SUM += MS;
					++intervals;

                    // The builder is reused across windows, so Start must have run first or sb is
                    // null.
                    sb.Remove(0, sb.Length);
                    sb.Append(" MS : ");
                    sb.Append(MS);
                    sb.Append(" FPS : ");
                    sb.Append(FPS);

					gui.text = sb.ToString();

					frames = 0;
					lastInterval = timeNow;
				}
			}

			public void End()
			{
				if(gui)
				{
					GameObject.DestroyImmediate(gui.gameObject);
				}

				Debug.Log("+++++++++++++++++ FPS Statistics End +++++++++++++++++++");
			}
			
			public void Print()
			{
				Debug.Log("------------------ FPS Statistics Result ------------------");
				
				// Averages are taken per window, not per frame. If no window completed, the sums
				// and count are all zero and the averages print as NaN.
				Debug.Log("FPS : min : " + FPS_MIN + " max : " + FPS_MAX + " avg : " + (FPS_SUM / intervals));
				Debug.Log("MS : min : " + MS_MIN + " max : " + this.MS_MAX + " avg : " + (MS_SUM / intervals)); 
			}
		}

		/// <summary>
		/// Keeps the lowest and highest of three heap readings across every Update, while the three
		/// total-memory figures hold only the reading from the last Update.
		/// </summary>
		public class MemoryStatistics : IProfilerStatistics
		{
			/// <summary>
			/// Minimums start at 1000000000 bytes, so any lower reading replaces them.
			/// </summary>
			private uint uUsedHeapSizeMin = 1000000000, uUsedHeapSizeMax = 0;
			private uint uMonoHeapSizeMin = 1000000000, uMonoHeapSizeMax = 0;
			private uint uMonoUsedSizeMin = 1000000000, uMonoUsedSizeMax = 0;

			private uint uTotalAllocatedMem = 0;
			private uint uTotalReservedMem = 0;
			private uint uTotalUnusedReservedMem = 0;
			
			public void Start()
			{
				Debug.Log("+++++++++++++++++ Memory Statistics Start +++++++++++++++++++");
			}
			
			public void Update()
			{
				uUsedHeapSizeMax = (uint)Mathf.Max(uUsedHeapSizeMax, Profiler.usedHeapSize);
				uUsedHeapSizeMin = (uint)Mathf.Min(uUsedHeapSizeMin, Profiler.usedHeapSize);
				
				uMonoUsedSizeMax = (uint)Mathf.Max(uMonoUsedSizeMax, Profiler.GetMonoUsedSize());
				uMonoUsedSizeMin = (uint)Mathf.Min(uMonoUsedSizeMin, Profiler.GetMonoUsedSize());			
				
				uMonoHeapSizeMax = (uint)Mathf.Max(uMonoHeapSizeMax, Profiler.GetMonoHeapSize());
				uMonoHeapSizeMin = (uint)Mathf.Min(uMonoHeapSizeMin, Profiler.GetMonoHeapSize());
				
				uTotalAllocatedMem = Profiler.GetTotalAllocatedMemory();
				uTotalReservedMem = Profiler.GetTotalReservedMemory();
				uTotalUnusedReservedMem = Profiler.GetTotalUnusedReservedMemory();
			}
			
			public void End()
			{
				Debug.Log("+++++++++++++++++ Memory Statistics End +++++++++++++++++++");
			}
			
			public void Print()
			{
				Debug.Log("------------------ Memory Statistics Result ------------------");
				Debug.Log("Total Allocated Memory : " + uTotalAllocatedMem + " Bytes");
				Debug.Log("Total Reserved Memory : " + uTotalReservedMem + " Bytes");
				Debug.Log("Total Unused Reserved Memory : " + uTotalUnusedReservedMem + " Bytes");
				
				Debug.Log("Used Heap Size [Applicaiton]: min : " + uUsedHeapSizeMin + " Bytes max : " + uUsedHeapSizeMax + " Bytes");
				Debug.Log("Mono Heap Size [Mono]: min : " + uMonoHeapSizeMin + " Bytes max : " + uMonoHeapSizeMax + " Bytes"); 
				Debug.Log("Mono Used Size [Mono]: min : " + uMonoUsedSizeMin + " Bytes max : " + uMonoUsedSizeMax + " Bytes"); 
			}
		}
		
	}
}
