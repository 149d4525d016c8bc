/*
 * Adds a bloom, depth of field and colour grading effect to the post-process pass of this camera's
 * render pipeline when the component is enabled. It removes that effect again on disable. Each
 * frame it copies the inspector fields into the effect. Update does nothing until OnEnable has
 * stored the effect reference. CGQualityLevel decides whether grading uses the colour matrix,
 * saturation and colour-swap fields or the ColorChart2D texture.
 */
using UnityEngine;

namespace Game.Shading.Runtime
{
[DisallowMultipleComponent]
[RequireComponent (typeof(Camera))]
[AddComponentMenu ("Image Effects/MOGO2 Mobile Bloom Dof ColorGrading")]
public class MOGO2_MobileBloomDofColorGrading : MonoBehaviour {
	/// <summary>
	/// DOFPattern is cast to int when it is handed to the effect, so the effect receives these
	/// explicit values (1, -1, 0) and not the order of declaration.
	/// </summary>
	public enum DOFPATTERN
	{
		DOFP_DEPTH = 1,
		DOFP_HEIGHT = -1,
		DOFP_BOTH = 0
	}
    public MOGO2_ScreenDistortionEffect ScreenDistortion = null;
    public MOGO2_LightShaftEffect LightShaft = null;
    public Transform FocusTransform = null;
    public Texture2D ColorChart2D = null;

	/// <summary>
	/// Holds the effect that was found in or added to the post-process pass. It is null while the
	/// component is disabled or unsupported, and then applyParams returns at once.
	/// </summary>
	private PostProcessMobileBloomDofColorGrading bloomDofColorGrading;

    public int DownScale = 4;
	public DOFPATTERN DOFPattern = DOFPATTERN.DOFP_HEIGHT;
	public float DOFApature = 1.0f;
	public float BloomStrength = 0.45f;
	public float BloomCutoff = 0.4f;
    /// <summary>
    /// A value above zero sends the matrix, saturation and colour-swap fields. Zero or below sends
    /// ColorChart2D instead.
    /// </summary>
    public int CGQualityLevel = 1;

	//color gradient
	public Vector4 ColorMatrix0 = new Vector4(1.0f, 0.0f, 0.0f, 0.0f);
	/// <summary>
	/// ColorMatrix0 to ColorMatrix2 start as identity rows, so the matrix path leaves colours
	/// unchanged until they are edited.
	/// </summary>
	public Vector4 ColorMatrix1 = new Vector4(0.0f, 1.0f, 0.0f, 0.0f);
	public Vector4 ColorMatrix2 = new Vector4(0.0f, 0.0f, 1.0f, 0.0f);
	public float Saturation = 1.0f;

    public Color SelColor = Color.white;
    public Color TargetColor = Color.white;

	// Use this for initialization
	void Start () 
	{
        
	}

    private bool Supported()
    {
        return SystemInfo.supportsImageEffects && SystemInfo.supportsRenderTextures;
    }
	
	bool CheckSupport ()
    {
        if (!Supported())
        {
            enabled = false;
            return false;
        }

        return true;
	}

	// Called when we enter the play mode
	void OnEnable ()
    {
        if (!CheckSupport())
            return;

        // The post-process pass is enabled for this camera before the pipeline lookup, so the
        // lookup below can find it.
        PostProcessRenderPass.EnablePostProcessRenderPassFor(GetComponent<Camera>());
        RenderPassPipeline pipeline = RenderPassPipelineManager.GetPipeline(GetComponent<Camera>());
        if (pipeline == null)
            return;
        PostProcessRenderPass postProcessRenderPass = (PostProcessRenderPass)pipeline.GetRenderPass(RenderPassID.RPID_POSTPROCESS);
        if (postProcessRenderPass == null)
            return;
        //PC最高画质
        
        bloomDofColorGrading = (PostProcessMobileBloomDofColorGrading)postProcessRenderPass.GetPostEffect(PostProcessEffectID.PPEID_BLOOMDOFCG);
        // If an effect with this ID is already in the pass, it is re-initialised and reused. In
        // that case the RTT format check below is skipped.
        if(bloomDofColorGrading != null)
        {
            bloomDofColorGrading.Initialize();
            return;
        }

        

        bloomDofColorGrading = new PostProcessMobileBloomDofColorGrading();
        if(bloomDofColorGrading != null)
            postProcessRenderPass.AddPostEffects(PostProcessEffectID.PPEID_BLOOMDOFCG, bloomDofColorGrading);

        // After a new effect is added, the RTT output must be ARGB32. A target in any other format
        // is destroyed and replaced with a camera-sized ARGB32 texture with a 16-bit depth buffer
        // and point filtering; for example, a 1280x720 camera gets a 1280x720 texture.
        RenderToTextureRenderPass rttRenderPass = (RenderToTextureRenderPass)pipeline.GetRenderPass(RenderPassID.RPID_RTT);
        if(rttRenderPass != null && rttRenderPass.RTOutput != null
            && rttRenderPass.RTOutput.format != RenderTextureFormat.ARGB32)
        {
            GameObject.Destroy(rttRenderPass.RTOutput);
            rttRenderPass.RTOutput = new RenderTexture(GetComponent<Camera>().pixelWidth, GetComponent<Camera>().pixelHeight, 16, RenderTextureFormat.ARGB32);
            rttRenderPass.RTOutput.filterMode = FilterMode.Point;
        }
        
	}

	void OnDisable()
    {
        RenderPassPipeline pipeline = RenderPassPipelineManager.GetPipeline(GetComponent<Camera>());
        if (pipeline == null)
            return;

        PostProcessRenderPass postProcessRenderPass = (PostProcessRenderPass)pipeline.GetRenderPass(RenderPassID.RPID_POSTPROCESS);
        if (postProcessRenderPass == null)
            return;

        //remove PC highest
        PostProcessMobileBloomDofColorGrading bdCGHighest = (PostProcessMobileBloomDofColorGrading)postProcessRenderPass.GetPostEffect(PostProcessEffectID.PPEID_BLOOMDOFCG);
        // Nothing is removed when the pass holds no effect with this ID.
        if (bdCGHighest == null)
            return;

        postProcessRenderPass.RemovePostEffects(PostProcessEffectID.PPEID_BLOOMDOFCG);
        // Clearing the reference stops Update from writing parameters into an effect that is no
        // longer in the pass.
        bloomDofColorGrading = null;
	}
	
	// Update is called once per frame
	void Update () {

        // Parameters are pushed every frame, so inspector edits take effect on the next frame.
        applyParams();
	}

    void applyParams()
    {
        if (bloomDofColorGrading == null)
            return;

        bloomDofColorGrading.ScreenDistortion = ScreenDistortion;
        bloomDofColorGrading.LightShaft = LightShaft;

		bloomDofColorGrading.DOFPattern = (int)DOFPattern;
        bloomDofColorGrading.DownScale = DownScale;
        bloomDofColorGrading.FocusTransform = FocusTransform;
        bloomDofColorGrading.DOFApature = DOFApature;
		bloomDofColorGrading.BloomStrength = BloomStrength;
		bloomDofColorGrading.BloomCutoff = BloomCutoff;
        bloomDofColorGrading.QualityLevel = CGQualityLevel;

        // Only one grading source is written each frame. Whatever the other path set earlier stays
        // in the effect.
        if (CGQualityLevel > 0)
        {
            bloomDofColorGrading.ColorMatrix0 = ColorMatrix0;
            bloomDofColorGrading.ColorMatrix1 = ColorMatrix1;
            bloomDofColorGrading.ColorMatrix2 = ColorMatrix2;
            bloomDofColorGrading.SelColor = SelColor;
            bloomDofColorGrading.TargetColor = TargetColor;
            bloomDofColorGrading.Saturation = Saturation;
        }
        else
        {
            bloomDofColorGrading.ColorChart = ColorChart2D;
        }
    }
}

}
