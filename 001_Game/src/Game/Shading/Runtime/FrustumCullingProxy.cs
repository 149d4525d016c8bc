/*
 * Adds a child object whose one-triangle mesh carries bounds the size of this object's renderer
 * bounds. A MeshRenderer and a FrustumCulling component sit on that child, so the child's
 * visibility callbacks drive culling of this object's renderer. The generated mesh is owned here
 * and destroyed with this component.
 */
using UnityEngine;


namespace Game.Shading.Runtime
{
    public class FrustumCullingProxy : MonoBehaviour
    {
        private GameObject proxyGO;
        private Mesh proxyMesh;

        void Start()
        {
            createProxyGO();
        }

        void Awake()
        {
        }

        void OnDestroy()
        {
            // Only the mesh is destroyed explicitly; the child object goes with its parent.
            proxyGO = null;
            if (proxyMesh != null)
                Destroy(proxyMesh);
        }

        // just for render bounds at runtime in different platform(Editor, windows, android...)
        private void createProxyGO()
        {
            // Guards against building a second proxy if this method is called again.
            if (proxyGO == null)
            {
                Vector3[] vertices = { Vector3.right, Vector3.up, Vector3.forward };
                int[] index = { 0, 1, 2 };
                Mesh mesh = proxyMesh = new Mesh();
                mesh.vertices = vertices;
                mesh.triangles = index;
                Bounds bounds = gameObject.GetComponent<Renderer>().bounds;
                // Bounds are centred on the proxy's origin with the renderer's world size; the
                // proxy is placed at this transform with identity rotation, so any offset of the
                // bounds centre from the transform is not kept.
                mesh.bounds = new Bounds(Vector3.zero, bounds.size);

                proxyGO = new GameObject(name + "_FCProxy");
                Debug.Log(proxyGO.name + "is generated!");

                proxyGO.transform.parent = gameObject.transform;
                proxyGO.AddComponent<MeshFilter>();
                proxyGO.GetComponent<MeshFilter>().sharedMesh = mesh;
                proxyGO.AddComponent<MeshRenderer>();
                proxyGO.transform.position = gameObject.transform.position;
                proxyGO.transform.rotation = Quaternion.identity;
                proxyGO.AddComponent<FrustumCulling>();
            }
        }
    }
}
