/*
 * Disables its renderer while a scaled-down copy of its bounds lies outside the main or current
 * camera's frustum, and enables it again once the copy is back inside. The check runs every
 * _CheckTime seconds rather than every frame; _PassTime starts equal to _CheckTime, so the first
 * check runs on the first frame with nonzero delta time.
 */
using UnityEngine;

public class InvisibleHide : MonoBehaviour
{
    public Vector3 _BoundsScale = new Vector3(0.5f, 0.05f, 0.5f);
    public float _CheckTime = 0.2f;
    float _PassTime = 0.2f;
    
	// Update is called once per frame
	void Update () 
    {
        _PassTime += Time.deltaTime;

        if (_PassTime > _CheckTime)
        {
            _PassTime = 0f;

            Camera cam;
            if (Camera.main != null)
            {
                cam = Camera.main;
            }
            else if (Camera.current != null)
            {
                cam = Camera.current;
            }
            else
            {
                return;
            }

            Plane[] planes = GeometryUtility.CalculateFrustumPlanes(cam);
            Vector3 boundsSize = this.GetComponent<Renderer>().bounds.size;
            // Worked: the default scale keeps half the width and depth and 5% of the height, so a
            // 2×4×2 box is tested as 1×0.2×1 around the same center.
            boundsSize.x *= _BoundsScale.x;
            boundsSize.y *= _BoundsScale.y;
            boundsSize.z *= _BoundsScale.z;

            Bounds bounds = new Bounds(this.GetComponent<Renderer>().bounds.center, boundsSize);
            bool rst = GeometryUtility.TestPlanesAABB(planes, bounds);
            if (rst != this.GetComponent<Renderer>().enabled)
            {

                this.GetComponent<Renderer>().enabled = rst;
            }
        }
		
	}
}
