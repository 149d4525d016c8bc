using UnityEngine;

namespace DevTools
{
	/// <summary>
	/// 同步SceneView
	/// </summary>
	public class SceneViewSync : MonoBehaviour
	{}
}
