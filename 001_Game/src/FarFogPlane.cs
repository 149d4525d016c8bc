/*
 * Drives a fog plane and its global fog shader values. ResetFog publishes the fog settings as
 * global shader properties and shows or hides the renderer. Start calls ResetFog once and turns
 * off shadows; in the editor, Update calls it every frame so inspector edits show at once. Each
 * frame, Update also moves the plane 20 units in front of the main or current camera and gives its
 * shared material the inverse view-projection matrix.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FarFogPlane : MonoBehaviour
{
	//修改雾的类型
	//开启雾
	public bool fogEnable = true;
	//雾层法线方向
	public Vector3 fogSectionNormal = new Vector3(1,0,0);
	//雾层位移（沿雾层法线方向）
	public float fogSectionDistance = 33.7f;
	//界限区域大小
	public float fogTransition = 12.5f;
	//近处雾的颜色
	public Color fogColor1= new Color(0, 0, 1);
	//远处雾的颜色
	public Color fogColor2= new Color(1, 0, 0);
	//雾开始距离
	public float fogStart = 10.0f;
	//雾后期距离
	public float fogEnd = 50.0f;
	//雾强度
	public float fogIntensity = 1.0f;
	// Use this for initialization
	void Start () {
		GetComponent<MeshRenderer>().castShadows = false;
		GetComponent<MeshRenderer>().receiveShadows = false;
        ResetFog();
	}
	
	// Update is called once per frame
	void Update () {
        if (Application.isEditor)
        {
            ResetFog();
        }
		//将平面放到摄像机视野中
        Camera cam = null;
        if (Camera.main == null)
        {
			cam = Camera.current;
        }
        else
        {
			cam = Camera.main;
        }
        if (cam == null)
        {
            return;
        }

		// Camera space looks down negative z, so z = -20 lies 20 units ahead of the camera.
		transform.position = cam.cameraToWorldMatrix * new Vector4(0f,0f,-20f,1f);
        
		//计算vp的逆矩阵
		var matrix = cam.projectionMatrix * cam.worldToCameraMatrix;
		matrix = matrix.inverse;
		if(GetComponent<Renderer>().sharedMaterial != null)
		{
			GetComponent<Renderer>().sharedMaterial.SetMatrix("_vpInverse",matrix);
		}
	}

    public void ResetFog()
    {
        fogSectionNormal.Normalize();
        Shader.SetGlobalVector("g_fogSectionNormal", fogSectionNormal);
        Shader.SetGlobalFloat("g_fogSectionDistance", fogSectionDistance);
        // Sent as a reciprocal, so fogTransition must be nonzero.
        Shader.SetGlobalFloat("g_fogTransition", 1.0f / fogTransition);

        Shader.SetGlobalColor("g_fogColor1", fogColor1);
        Shader.SetGlobalColor("g_fogColor2", fogColor2);

        Shader.SetGlobalFloat("g_fogStart", fogStart);
        //g_fogRange
        if (fogEnable)
            Shader.SetGlobalFloat("g_fogRange", fogIntensity / (fogEnd - fogStart));
        else
            Shader.SetGlobalFloat("g_fogRange", 0f);

        // 开启或关闭fogplane
        GetComponent<Renderer>().enabled = fogEnable;
    }
}
