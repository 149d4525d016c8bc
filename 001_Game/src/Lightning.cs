/*
 * Animates a global lightning color and direction for shaders. The first Update after enabling
 * turns on the LIGHTNING_ON keyword on every scene MeshRenderer's shared material. Every Update
 * then samples the intensity curve at Time.time / durationScale, scales the value, clamps it at
 * zero, and publishes color times that value together with the normalized direction. OnDisable
 * zeroes both globals, disables the keyword again and clears the flag, so the next enable rescans
 * the scene.
 */
using UnityEngine;

public class Lightning : MonoBehaviour
{
	public AnimationCurve intensity;
	public Color color = Color.white;
	[Range(-1f, 1f)]
	public float lightningDirX = 0.0f;

	[Range(-1f, 1f)]
	public float lightningDirZ = 0.0f;

	public float durationScale = 1.0f;
	public float intensityScale = 1.0f;

	[Range(-1f, 1f)]
	public float lightningDirY = 1.0f;
	Texture2D lightmapOrginal;
	float intervalNext;
	float currentT;
	float lightningDuration;
	// Use this for initialization
	void Start()
	{   
	}

	void OnEnable()
	{
	}

	void OnDisable()
	{
		Shader.SetGlobalVector("g_lightningColor", new Vector4(0, 0, 0, 0));
		Shader.SetGlobalVector("g_lightningDir", Vector3.zero);
		enableLightningForAll = false;

		MeshRenderer[] meshRenders = FindObjectsOfType<MeshRenderer>();

		if (meshRenders != null && meshRenders.Length > 0)
		{
			for (int i = 0; i < meshRenders.Length; i++)
			{
				if (meshRenders[i] != null && meshRenders[i].sharedMaterial != null)
				{
					meshRenders[i].sharedMaterial.DisableKeyword("LIGHTNING_ON");
				}
			}
		}
	}

	// Update is called once per frame
	void Update()
	{
		EnableLightningForAll();

		// Worked: durationScale 2 at Time.time 3 samples the curve at 1.5; a curve value of 0.5
		// with intensityScale 2 gives 1. Negative values become 0.
		float val = intensity.Evaluate(Time.time / durationScale) * intensityScale;
		val = Mathf.Max(0, val);
		Vector3 vecLightningDir = new Vector3(lightningDirX, lightningDirY, lightningDirZ);
		vecLightningDir.Normalize();
		Color color_ = color * val;
		Shader.SetGlobalVector("g_lightningColor", new Vector4(color_.r, color_.g, color_.b, color_.a));
		Shader.SetGlobalVector("g_lightningDir", vecLightningDir);
	}

	/// <summary>
	/// The scan runs once per enable, so renderers created afterwards do not get the keyword;
	/// because it is set on shared materials, other renderers using those materials get it too.
	/// </summary>
	bool enableLightningForAll = false;
	void EnableLightningForAll()
	{
		if (enableLightningForAll)
		{
			return;
		}

		MeshRenderer[] meshRenders = FindObjectsOfType<MeshRenderer>();

		if (meshRenders != null && meshRenders.Length > 0)
		{
			for (int i = 0; i < meshRenders.Length; i++)
			{
				if (meshRenders[i] != null && meshRenders[i].sharedMaterial != null)
				{
					meshRenders[i].sharedMaterial.EnableKeyword("LIGHTNING_ON");
				}
			}
		}

		enableLightningForAll = true;
	}
}
