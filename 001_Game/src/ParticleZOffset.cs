/*
 * Pushes a particle effect along the camera's depth axis by ZOffset. With UseShaderZOffset,
 * OnEnable and every Update send ZOffset as _ZOffset to each child particle renderer's instance
 * material. Otherwise, Update finds the main camera, falling back to an object named "Main
 * Camera". It converts the stored origin to camera space, adds ZOffset to z and moves the object
 * there. In static mode, the origin is captured on the first such frame; in Dynamic mode, it is
 * refreshed whenever something else has moved the object.
 */
using UnityEngine;

public class ParticleZOffset : MonoBehaviour
{
    public bool UseShaderZOffset = false;
    public bool Dynamic = false;
    [SerializeField]
    public float ZOffset = 0f;

    ParticleSystem[] pss = null;
    Camera CameraMain = null;
    Transform tm = null;
    /// <summary>
    /// -100000 on every axis marks a position that has not been captured yet.
    /// </summary>
    Vector3 org_pos = new Vector3(-100000f, -100000f, -100000f);
    Vector3 dynamic_pos = new Vector3(-100000f, -100000f, -100000f);
    // Use this for initialization
    void OnEnable()
    {
        SetZOffset();
    }

    void SetZOffset()
    {
        if (UseShaderZOffset)
        {
            if (pss == null)
            {
                pss = this.gameObject.GetComponentsInChildren<ParticleSystem>();
            }
            if (pss == null)
                return;

            for (int i = 0; i < pss.Length; ++i)
            {
                pss[i].GetComponent<Renderer>().material.SetFloat("_ZOffset", ZOffset);
            }
            return;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (UseShaderZOffset)
        {
            SetZOffset();
            return;
        }

        if (CameraMain == null)
        {
            CameraMain = Camera.main;
            if (CameraMain == null)
            {
                GameObject cameraObject = GameObject.Find("Main Camera");
                if (cameraObject != null)
                    CameraMain = cameraObject.GetComponent<Camera>();
            }
            if (CameraMain == null)
            {
                Debug.LogError("Can't find the Camera Object");
                return;
            }
        }
        if (tm == null)
        {
            tm = this.gameObject.transform;
        }

        if (!Dynamic)
        {
            if (org_pos.Equals(new Vector3(-100000f, -100000f, -100000f)))
            {
                org_pos = tm.position;

            }
            Vector3 p = CameraMain.worldToCameraMatrix.MultiplyPoint(org_pos);
            // Camera space looks down negative z, so a positive ZOffset moves the object toward
            // the camera. Worked: a point 10 units ahead has z = -10, and ZOffset 2 gives -8.
            p.z += ZOffset;
            tm.position = CameraMain.cameraToWorldMatrix.MultiplyPoint(p);
        }
        else
        {
            // Only a position set elsewhere since the last frame is taken as the new origin, so the offset is not added twice.
            if (tm.position != dynamic_pos)
                org_pos = tm.position;
            Vector3 p = CameraMain.worldToCameraMatrix.MultiplyPoint(org_pos);
            p.z += ZOffset;
            tm.position = dynamic_pos = CameraMain.cameraToWorldMatrix.MultiplyPoint(p);
        }
    }
}
