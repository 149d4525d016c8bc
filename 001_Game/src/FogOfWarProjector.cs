/*
 * Builds a top-down orthographic projection over a rectangular map area between two corner
 * transforms and exposes it to shaders for fog of war. Start creates the fog textures and places
 * and rotates this object above the area's center. It then builds view and projection matrices
 * from that pose and publishes the combined GPU matrix, density, color, aspect and a fog texture,
 * naming the matrix and texture with the projector index. Each OnRenderObject converts the
 * viewer's position into the projection's 0..1 UV space and publishes it, together with the
 * visible radius as a fraction of the area's width. m_topRight and m_bottomLeft must be assigned
 * before Start.
 */
using UnityEngine;

public class FogOfWarProjector : MonoBehaviour {
	/// <summary>
	/// Index appended to the g_fogOfWarMatrix and g_fogOfWarTex global names, so projectors with
	/// different indices write separate globals.
	/// </summary>
	public int projector;
	public bool fogOfWarEnable = true;
	public Transform m_viewer;
	public Vector3 m_projecterEulerAngle = Vector3.right * 90;

	[Range(0f,20f)]
    public float m_visibleDistance = 8.0f;
	[Range(0f,1f)]
    public float m_edgeSmoothValue = 0.3f;
	[Range(0f,1f)]
	public float _fogDensity = 0.9f;
	
	public Texture _pngFogTex;
	
	RenderTexture _warFogTex; 
	 
	int m_fogOfWarTexSize = 256;

	private Matrix4x4 _viewMatrix = Matrix4x4.identity;
	private Matrix4x4 _projMatrix = Matrix4x4.identity;

	public Transform m_topRight;
	public Transform m_bottomLeft;
	public RenderTexture _warFogRTT;

	Vector3 m_viewerCenter = Vector3.zero;   

	private Vector4 _ViewCenterX;
	private Vector4 _ViewCenterY;
	private Vector4 _ViewCenterZ;

	public Color _color = new Color(0, 0, 0, 255);

	float _areaAspect = 1;
	Vector3[] vertices = new Vector3[] { Vector3.zero, Vector3.zero };

	void Start () {
		CreateWarFogRTT(m_fogOfWarTexSize, m_fogOfWarTexSize, 1);
		CreateCastProjecter();
		CreateFogOfWarProjecterMatrix();
	
		// GetGPUProjectionMatrix with true adapts the projection for rendering into a texture on
		// the current graphics API; the view matrix is applied first.
		var point = GL.GetGPUProjectionMatrix(_projMatrix, true ) * _viewMatrix;
		Shader.SetGlobalMatrix(string.Format("g_fogOfWarMatrix{0}", projector), point);
		Shader.SetGlobalFloat("g_fogEnable", 1);

		Shader.SetGlobalFloat("_BufferAspect", _areaAspect);
		Shader.SetGlobalFloat("_FogDensity", _fogDensity);
		Shader.SetGlobalColor("_FogColor", _color);
		// A supplied texture takes priority over the generated render texture.
		if (_pngFogTex != null)
		{
			Shader.SetGlobalTexture(string.Format("g_fogOfWarTex{0}", projector), _pngFogTex);
		}
		else
		{
			Shader.SetGlobalTexture(string.Format("g_fogOfWarTex{0}", projector), _warFogTex);
		}
	}

	void OnRenderObject()
	{
		Vector3 viewerCenter = m_viewerCenter;
		if (m_viewer != null)
		{
			viewerCenter = m_viewer.position;
		}
		// Without a viewer, m_viewerCenter is used, which starts at the origin.
		var VecCenterGlobalUV = TransformWorldCoordToUVCoord(viewerCenter);
		// Only the x extent is used. Worked: an area 40 units wide with m_visibleDistance 8 gives
		// 0.2.
		VecCenterGlobalUV.z = m_visibleDistance / Mathf.Abs(m_topRight.position.x - m_bottomLeft.position.x);
		VecCenterGlobalUV.w = m_edgeSmoothValue;

		_ViewCenterX.Set(VecCenterGlobalUV.x, 0, 0, 0);
		_ViewCenterY.Set(VecCenterGlobalUV.y, 0, 0, 0);
		_ViewCenterZ.Set(VecCenterGlobalUV.z , 0, 0, 0);

		Shader.SetGlobalVector("_ViewCenterX", _ViewCenterX);
		Shader.SetGlobalVector("_ViewCenterY", _ViewCenterY);
		Shader.SetGlobalVector("_ViewCenterZ", _ViewCenterZ);
	}

	void OnDestroy()
	{
		Shader.SetGlobalFloat(string.Format("g_fogEnable{0}", projector), 0);

		if (_warFogRTT != null)
		{
			Object.Destroy (_warFogRTT);
			_warFogRTT = null;
		}

		if (_warFogTex != null)
		{
			Object.Destroy (_warFogTex);
			_warFogTex = null;
		}
	}

	private Vector4 TransformWorldCoordToUVCoord(Vector3 v3PosInWorld)
	{
		Vector4 uvCoord = Vector4.zero;
		var point = GL.GetGPUProjectionMatrix(_projMatrix, true ) * _viewMatrix;
		Vector3 uv = point.MultiplyPoint(v3PosInWorld);
		// Maps clip-space -1..1 to UV 0..1, so x = -1 becomes 0 and x = 0 becomes 0.5; for this
		// orthographic matrix, w is 1, so MultiplyPoint's divide changes nothing.
		uvCoord = new Vector4(uv.x * 0.5f + 0.5f, uv.y * 0.5f + 0.5f, 0.0f, 0.0f);

		return uvCoord;
	}

	private void CreateWarFogRTT(int w, int h, int antiAliasing)
	{
		int _w = 0;
		int _h = 0;
		if (_pngFogTex == null)
		{
			// Without a supplied texture, a 256-square ARGB32 texture is created and cleared to
			// white with zero alpha; the previously active target is restored afterwards.
			_warFogTex = new RenderTexture(w, h, 0, RenderTextureFormat.ARGB32);
			_warFogTex.wrapMode = TextureWrapMode.Clamp;
			_warFogTex.name = "Fog Of War Tex";
			_warFogTex.antiAliasing = antiAliasing;
			RenderTexture backup = RenderTexture.active;
			RenderTexture.active = _warFogTex;
			GL.Clear(true, true, new Color(1.0f, 1.0f, 1.0f, 0f), 1.0f);
			RenderTexture.active = backup;

			_w = w;
			_h = h;
		}
		else
		{
			_w = _pngFogTex.width;
			_h = _pngFogTex.height;
		}

		// Sized from whichever texture is in use, and created only if none exists yet.
		if (_warFogRTT == null)
		{
			_warFogRTT = new RenderTexture(_w, _h, 0, RenderTextureFormat.ARGB32);
			_warFogRTT.wrapMode = TextureWrapMode.Clamp;
			_warFogRTT.name = "Fog Of War RTT";			
			_warFogRTT.antiAliasing = antiAliasing;
		}
	}

	private void CreateCastProjecter()
	{
		// The local pose is reset before rotating by m_projecterEulerAngle in world space; with
		// the default 90 degrees about x, the forward axis points straight down. The object is
		// then moved to the midpoint of the two corners.
		gameObject.transform.localPosition = new Vector3(100.0f, 0.0f, 100.0f);
		gameObject.transform.localRotation = new Quaternion(0.0f, 0.0f, 0.0f, 1.0f);
		gameObject.transform.localScale = Vector3.one;
		gameObject.transform.Rotate(m_projecterEulerAngle, Space.World);
		gameObject.transform.position = (m_topRight.position +  m_bottomLeft.position) / 2.0f;
	}

	private void CreateFogOfWarProjecterMatrix()
	{
		Vector3 look = transform.rotation * new Vector3(0, 0, -1);
		Vector3 up = transform.rotation * new Vector3(0, 1, 0);
		Vector3 right = Vector3.Cross(look, up);

		CreateViewMatrix(ref _viewMatrix, look, up, right, transform.position);
		vertices[0] = m_topRight.position;
		// Corners are flattened to y = 0 before their view-space bounds are taken.
		vertices[0].y = 0;
		vertices[1] = m_bottomLeft.position;
		vertices[1].y = 0;

		// Min and max start at ±500000, so the first corner replaces them for any coordinates
		// inside that range.
		Vector3 vecMaxInViewSpace = -Vector3.one * 500000.0f;
		Vector3 vecMinInViewSpace = Vector3.one * 500000.0f;
		for (int i = 0; i < 2; i++)
		{
			Vector3 v = _viewMatrix.MultiplyPoint3x4(vertices[i]);

			if (v.x> vecMaxInViewSpace.x)
				vecMaxInViewSpace.x = v.x;
			if (v.y> vecMaxInViewSpace.y)
				vecMaxInViewSpace.y = v.y;
			if (v.z> vecMaxInViewSpace.z)
				vecMaxInViewSpace.z = v.z;

			if (v.x < vecMinInViewSpace.x)
				vecMinInViewSpace.x = v.x;
			if (v.y < vecMinInViewSpace.y)
				vecMinInViewSpace.y = v.y;
			if (v.z < vecMinInViewSpace.z)
				vecMinInViewSpace.z = v.z;
		}

		CreateOrthogonalProjectMatrix(ref _projMatrix, vecMaxInViewSpace, vecMinInViewSpace);
		// Width-to-height ratio in view space; worked: 40 by 20 gives 2.
		_areaAspect = (vecMaxInViewSpace.x - vecMinInViewSpace.x) / (vecMaxInViewSpace.y - vecMinInViewSpace.y);
	}

	private void CreateOrthogonalProjectMatrix(ref Matrix4x4 projectMatrix, Vector3 v3MaxInViewSpace, Vector3 v3MinInViewSpace)
	{
		// x and y map the box onto -1..1, and z maps min..max onto 0..1. Worked: x from -20 to 20
		// gives rl = 0.05 and tx = 0.
		float rl = 2.0f / (v3MaxInViewSpace.x - v3MinInViewSpace.x);
		float tb = 2.0f / (v3MaxInViewSpace.y - v3MinInViewSpace.y);
		float fn;
		float tx = -0.5f * (v3MaxInViewSpace.x + v3MinInViewSpace.x) * rl;
		float ty = -0.5f * (v3MaxInViewSpace.y + v3MinInViewSpace.y) * tb;
		fn = 1.0f / ( v3MaxInViewSpace.z - v3MinInViewSpace.z );
		float tz = -v3MinInViewSpace.z * fn;

		projectMatrix.m00 = rl;
		projectMatrix.m01 = 0.0f;
		projectMatrix.m02 = 0.0f;
		projectMatrix.m03 = tx;

		projectMatrix.m10 = 0.0f;
		projectMatrix.m11 = tb;
		projectMatrix.m12 = 0.0f;
		projectMatrix.m13 = ty;

		projectMatrix.m20 = 0.0f;
		projectMatrix.m21 = 0.0f;
		projectMatrix.m22 = fn;
		projectMatrix.m23 = tz;

		projectMatrix.m30 = 0.0f;
		projectMatrix.m31 = 0.0f;
		projectMatrix.m32 = 0.0f;
		projectMatrix.m33 = 1.0f; 
	}

	private void CreateViewMatrix( ref Matrix4x4 viewMatrix, Vector3 look, Vector3 up, Vector3 right, Vector3 pos)
	{
		look.Normalize();
		up.Normalize();
		right.Normalize();

		// Rows are right, up and look; each translation is minus that axis dotted with the
		// position, so the projector's position maps to the view-space origin.
		float tx = -Vector3.Dot(right, pos);
		float ty = -Vector3.Dot(up, pos);
		float tz = -Vector3.Dot(look, pos);

		viewMatrix.m00 = right.x;
		viewMatrix.m10 = up.x;
		viewMatrix.m20 = look.x;
		viewMatrix.m30 = 0.0f;

		viewMatrix.m01 = right.y;
		viewMatrix.m11 = up.y;
		viewMatrix.m21 = look.y;
		viewMatrix.m31 = 0.0f;

		viewMatrix.m02 = right.z;
		viewMatrix.m12 = up.z;
		viewMatrix.m22 = look.z;
		viewMatrix.m32 = 0.0f;

		viewMatrix.m03 = tx;
		viewMatrix.m13 = ty;
		viewMatrix.m23 = tz;
		viewMatrix.m33 = 1.0f;
	}
}
