/*
 * Restarts a fire effect found by a recursive name search, replays the login_build animation with
 * the crack particles, and reveals child 20005 after a frame countdown. The fire transform is
 * looked up once and then cached.
 */
using UnityEngine;

public class CtrlNPC_2005 : MonoBehaviour {
	
	private Transform fireTransform;
	private bool _visible = false;
	/// <summary>
	/// Update takes one from this each frame, so the child appears on the 31st Update, when the
	/// count goes from 0 to -1.
	/// </summary>
	private int _spaceTime = 30;

	public void penhuo(int ActionId) {
		// 开火点
		if (fireTransform == null) {
			// The search repeats only while nothing has been found yet. After that the cached
			// transform is reused.
			fireTransform = GetChild(transform, "longpenhuo1");
		}
		// 特效控制
		if (fireTransform != null) {
			// Switching the object off and then on again restarts an effect that is already
			// playing.
			fireTransform.gameObject.SetActive(false);
			fireTransform.gameObject.SetActive(true);                            
		}
	}

	public void down(int ActionId) {
		GameObject build = GameObject.Find("login_build");
		if (build != null && build.GetComponent<Animation>() != null) {
			build.GetComponent<Animation>().Stop();
			build.GetComponent<Animation>().Play();
		}
		Transform effect = transform.parent.Find("fx_scene_denglu_1/particle_cracks");
		if (effect != null) {
			effect.gameObject.SetActive(false);
			effect.gameObject.SetActive(true);
		}
	}
	
	/**
	 * 获取骨骼上的子物体
	 * transform 场景transform
	 * boneName 子物体名称
	 */
	public Transform GetChild(Transform transform, string boneName) {
		// 根据名称获取子物体
		Transform node = transform.Find(boneName);
		// 遍历所有子物体
		if (node == null) {
			// Each level checks its direct children with Find first, then searches each child's
			// subtree in turn. The first match returned wins.
			foreach(Transform child in transform) {
				node = GetChild(child, boneName);
				if (node != null) return node;
			}
		}
		return node;
	}
	
	void Update () {
		if (_visible) {
			return;
		}
		_spaceTime--;
		if (_spaceTime < 0) {
			// Setting this makes Update return early from now on, so the reveal runs only once.
			_visible = true;
			Transform npc = transform.Find("20005");
			npc.gameObject.SetActive(_visible);
		}
	}
}
