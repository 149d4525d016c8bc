/*
 * Hides a parent object's renderer when the parent's bounds lie outside the camera frustum,
 * testing every Update from a child proxy object. The bounds are captured once as a segment along
 * one axis, swept by a rectangle spanned by the other two half-extents, and that shape is clipped
 * plane by plane. Frustum planes are static and shared by all instances: the first instance in a
 * frame computes them, and LateUpdate clears the flag for the next frame. Visibility callbacks on
 * the proxy's own renderer switch the component on and off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


namespace Game.Shading.Runtime
{
    [ExecuteInEditMode]
    public class FrustumCulling : MonoBehaviour
    {
        /// <summary>
        /// frustumDirty true means the planes are already computed for the current frame; it is
        /// cleared in LateUpdate.
        /// </summary>
        static Plane[] frustumPlanes = null;    // store all planes of the caching camrea view-frustum.
        static     bool         frustumDirty = false;

        private Camera    cullingCam;
        /// <summary>
        /// q1 and q2 are the ends of the segment through the bounds centre along the chosen axis;
        /// sExtent and tExtent are the half-extents along the other two axes.
        /// </summary>
        private Vector3   q1;
        private Vector3   q2;
        private Vector3   sExtent;
        private Vector3   tExtent;

        /// <summary>
        /// Set after the first prepareForCulling, so the parent's bounds are not sampled again if
        /// it later moves or changes size.
        /// </summary>
        private bool prepared = false;

        void Start()
        {
        }

        void Awake()
        {
        }

        IEnumerator startTest(float waitTime)
        {
            while (true)
            {
                doTestCulling();
                yield return new WaitForSeconds(waitTime);
            }
        }

        /// <summary>
        /// Without a parent that has a Renderer there is nothing to toggle, so the test is skipped.
        /// </summary>
        void doTestCulling()
        {
            if (transform.parent == null || transform.parent.gameObject.GetComponent<Renderer>() == null)
                return;

            prepareForCulling();

            if(!isOutSideFrustum())
            {
                transform.parent.gameObject.GetComponent<Renderer>().enabled = true;
            }
            else
            {
                transform.parent.gameObject.GetComponent<Renderer>().enabled = false;
            }
        }

        bool inDebugMode = false;
        
        void Update()
        {
            doTestCulling();
            drawDebug();
        }

        /// <summary>
        /// Runs after every Update, so the next frame's first instance recomputes the shared
        /// planes.
        /// </summary>
        void LateUpdate()
        {
            frustumDirty = false;
        }

        void OnBecameVisible()
        {
            enabled = true;
        }

        void OnBecameInvisible()
        {
            enabled = false;
        }

        public void prepareForCulling()
        {
            if (prepared)
                return;

            prepared = true;

            Bounds bounds = transform.parent.gameObject.GetComponent<Renderer>().bounds;
            Vector3 center = bounds.center;
            Vector3 extents = bounds.extents;

            // If x exceeds y, x is chosen when it also exceeds z, otherwise z; if x does not
            // exceed y, y is chosen. For example, extents (3,1,2) give 0, which is the x axis.
            int axisOrder = extents.x > extents.y ? (extents.x > extents.z ? 0 : extents.y > extents.z ? 1 : 2)
                                                  : 1;
            // The three axis vectors are a cyclic order of right, up and forward, so q1 always
            // runs along the chosen axis and s and t along the other two.
            Vector3 vecQ1 = (axisOrder == 0 ? Vector3.right   : (axisOrder == 1 ? Vector3.up      : Vector3.forward));
            Vector3 vecS  = (axisOrder == 0 ? Vector3.up      : (axisOrder == 1 ? Vector3.forward : Vector3.right));
            Vector3 vecT  = (axisOrder == 0 ? Vector3.forward : (axisOrder == 1 ? Vector3.right   : Vector3.up     ));
            q1 = center + new Vector3(vecQ1.x * extents.x, vecQ1.y * extents.y, vecQ1.z * extents.z);
            q2 = center - new Vector3(vecQ1.x * extents.x, vecQ1.y * extents.y, vecQ1.z * extents.z);
            sExtent = new Vector3(vecS.x * extents.x, vecS.y * extents.y, vecS.z * extents.z);
            tExtent = new Vector3(vecT.x * extents.x, vecT.y * extents.y, vecT.z * extents.z);
        }

        /// <summary>
        /// Camera.current is tried before Camera.main and the first one found is cached; with no
        /// camera or no planes, the object counts as outside.
        /// </summary>
        bool isOutSideFrustum()
        {
            if (cullingCam == null)
                cullingCam = Camera.current;
            
            if (cullingCam == null)
                cullingCam = Camera.main;
            
            if (cullingCam == null)
                return true;


            getFrustumPlane();

            if (frustumPlanes == null)
                return true;


            float r;
            float inTime;
            float outTime;
            float window;

            Vector3 start = q1;
            Vector3 end   = q2;

            // For each plane, r is the rectangle's reach along the normal, and inTime and outTime
            // are the signed distances of the segment ends. Both at or below -r means fully
            // outside and culled; both at or above -r means this plane passes. Otherwise the
            // segment is clipped to its inside part before the next plane, and a straddle on the
            // last plane counts as visible.
            for (int i = 0; i < 6; i++)
            {
                r = Mathf.Abs(Vector3.Dot(sExtent, frustumPlanes[i].normal)) + Mathf.Abs(Vector3.Dot(tExtent, frustumPlanes[i].normal));
                inTime = Vector3.Dot(frustumPlanes[i].normal, start) + frustumPlanes[i].distance;
                outTime = Vector3.Dot(frustumPlanes[i].normal, end) + frustumPlanes[i].distance;

                if (inTime <= -r && outTime <= -r)
                {
                    return true;
                }
                if (inTime >= -r && outTime >= -r)
                {
                    continue;
                }

                if (i == 5)
                    return false;

                // The clip parameter solves n·p + d = -r along start→end; for example, inTime -3,
                // outTime 1 and r 1 give window -4 and t 0.5, a point at distance -1.
                window = Vector3.Dot(frustumPlanes[i].normal, start - end);
                outTime = (r + inTime) / window;

                // Moves whichever end lies outside onto the boundary.
                if (inTime < -r)
                {
                    start = start + outTime * (end - start);
                }
                else
                {
                    end = start + outTime * (end - start);
                }
            }
            
            return false;
        }

        /// <summary>
        /// Editor play mode only; the B key toggles drawing of this object's own renderer bounds
        /// and of lines from the main camera to the far-plane corners.
        /// </summary>
        void drawDebug()
        {
            if (!Application.isEditor || !Application.isPlaying)
                return;

            if (Input.GetKeyDown(KeyCode.B))
            {
                inDebugMode = !inDebugMode;
            }

            if (!inDebugMode)
                return;

            

            Bounds bounds = gameObject.GetComponent<Renderer>().bounds;
            Vector3 center = bounds.center;
            Vector3 extents = bounds.extents;
            if (Application.isEditor)
            {
                Vector3[] vectexesBounds =
                {
                    center + new Vector3(-extents.x, -extents.y, -extents.z),
                    center + new Vector3(-extents.x, -extents.y,  extents.z),
                    center + new Vector3( extents.x, -extents.y,  extents.z),
                    center + new Vector3( extents.x, -extents.y, -extents.z),
                    center + new Vector3(-extents.x,  extents.y, -extents.z),
                    center + new Vector3(-extents.x,  extents.y,  extents.z),
                    center + new Vector3( extents.x,  extents.y,  extents.z),
                    center + new Vector3( extents.x,  extents.y, -extents.z),
                };

                // Draws the lower four corners as a ring, then the upper four, then the four
                // vertical edges joining them.
                for (int i = 0; i < 4; i++)
                {
                    int start = i;
                    int end = (i + 1) % 4;
                    Debug.DrawLine(vectexesBounds[start], vectexesBounds[end], Color.red);
                }
                for (int i = 0; i < 4; i++)
                {
                    int start = i + 4;
                    int end = (start + 1) % 4 + 4;
                    Debug.DrawLine(vectexesBounds[start], vectexesBounds[end], Color.red);
                }
                for (int i = 0; i < 4; i++)
                {
                    int start = i;
                    int end = start + 4;
                    Debug.DrawLine(vectexesBounds[start], vectexesBounds[end], Color.red);
                }

                Vector3 upperLeft  = Camera.main.ScreenToWorldPoint(new Vector3(0           , 0             , Camera.main.farClipPlane));
                Vector3 bottomLeft = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, 0             , Camera.main.farClipPlane));
                Vector3 upperRight = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height , Camera.main.farClipPlane));
                Vector3 bottomRight= Camera.main.ScreenToWorldPoint(new Vector3(0           , Screen.height , Camera.main.farClipPlane));
                Vector3 eyePos = Camera.main.transform.position;
                Debug.DrawLine(eyePos, upperLeft, Color.green);
                Debug.DrawLine(eyePos, bottomLeft, Color.green);
                Debug.DrawLine(eyePos, upperRight, Color.green);
                Debug.DrawLine(eyePos, bottomRight, Color.green);
                Debug.DrawLine(upperLeft, bottomLeft, Color.green);
                Debug.DrawLine(bottomLeft, upperRight, Color.green);
                Debug.DrawLine(upperRight, bottomRight, Color.green);
                Debug.DrawLine(bottomRight, upperLeft, Color.green);
            }
        }

        /// <summary>
        /// Only the first call after a LateUpdate computes the planes, using that instance's
        /// camera; later calls in the same frame reuse them.
        /// </summary>
        private void getFrustumPlane()
        {
            if (cullingCam && !frustumDirty)
            {
                frustumPlanes = GeometryUtility.CalculateFrustumPlanes(cullingCam);
                frustumDirty = true;
            }
        }


    }
}
