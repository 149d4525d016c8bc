/*
 * Resets its local rotation, shares the pre-generated mesh of the parent RainsplashManager and
 * starts disabled. Renderer visibility callbacks then switch the component on and off. In the
 * editor, a gizmo outlines the manager's splash area.
 */
using UnityEngine;

public class RainsplashBox : MonoBehaviour
{
	
	private MeshFilter mf;
	private RainsplashManager manager;
	
	public void Start()
	{
        transform.localRotation = Quaternion.identity;
		// Start assumes the parent carries a RainsplashManager; there is no null check here,
		// unlike OnDrawGizmos.
		manager = transform.parent.GetComponent<RainsplashManager>();
		mf = GetComponent<MeshFilter>();
		mf.sharedMesh = manager.GetPreGennedMesh();
		// Starts disabled; OnBecameVisible turns it back on once a camera sees the renderer.
		enabled = false;
	}
	
	private void OnBecameVisible()
	{
		enabled = true;
	}
	
	private void OnBecameInvisible()
	{
		enabled = false;
	}
	
	private void OnDrawGizmos()
	{
		if(transform.parent)
		{
			manager = transform.parent.GetComponent<RainsplashManager>();
			
			Gizmos.color = new Color(0.5f , 0.5f , 0.65f , 0.5f);
			if(manager)
			{
				// The box is centered half of areaHeight along transform.up, so its base sits at
				// the transform's position.
				Gizmos.DrawWireCube(transform.position + transform.up * (manager.areaHeight * 0.5f), new Vector3(manager.areaSize, manager.areaHeight, manager.areaSize));
			}
		}
	}
	
	
	
	
}
