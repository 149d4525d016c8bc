// Stand-in for Unity's Collider, MeshCollider, Physics and RaycastHit (UnityEngine.dll): rays and
// swept spheres are tested against the world bounding boxes of the enabled colliders on the masked
// layers of active GameObjects.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        // The renderer's bounds when there is one, else the world box of the MeshFilter's mesh,
        // else a unit box at the position.
        internal Bounds bounds
        {
            get
            {
                // Unity's Collider.bounds is public and comes from the collider's own shape; this
                // stub takes the renderer's bounds first, so a collider is sized like what it
                // draws.
                Renderer renderer = GetComponent<Renderer>();
                if (renderer != null)
                {
                    return renderer.bounds;
                }
                MeshFilter filter = GetComponent<MeshFilter>();
                if (filter != null && filter.sharedMesh != null)
                {
                    return Renderer.WorldBounds(filter.sharedMesh.bounds, transform.localToWorldMatrix);
                }
                return new Bounds(transform.position, Vector3.one);
            }
        }
    }

    public class MeshCollider : Collider
    {
    }

    /// <summary>
    /// An empty struct in this stub, unlike Unity's RaycastHit, which carries the collider, point,
    /// normal and distance of a hit, so RaycastAll and SphereCastAll only tell how many colliders
    /// were hit.
    /// </summary>
    public struct RaycastHit
    {
    }

    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            return Cast(origin, direction, 0f, maxDistance, layerMask).Count > 0;
        }

        public static bool Raycast(Ray ray, float maxDistance, int layerMask)
        {
            return Cast(ray.origin, ray.direction, 0f, maxDistance, layerMask).Count > 0;
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
        {
            return Cast(ray.origin, ray.direction, 0f, maxDistance, layerMask).ToArray();
        }

        public static bool SphereCast(Ray ray, float radius, float maxDistance, int layerMask)
        {
            return Cast(ray.origin, ray.direction, radius, maxDistance, layerMask).Count > 0;
        }

        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance, int layerMask)
        {
            return Cast(ray.origin, ray.direction, radius, maxDistance, layerMask).ToArray();
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            List<Collider> result = new List<Collider>();
            foreach (Collider collider in Candidates(layerMask))
            {
                Bounds b = collider.bounds;
                if (SqrDistanceToBox(position, b.center - b.extents, b.center + b.extents) <= radius * radius)
                {
                    result.Add(collider);
                }
            }
            return result.ToArray();
        }

        private static IEnumerable<Collider> Candidates(int layerMask)
        {
            foreach (Collider collider in Object.FindObjectsOfType<Collider>())
            {
                GameObject go = collider.gameObject;
                if (collider.enabled && go.activeInHierarchy && (layerMask & (1 << go.layer)) != 0)
                {
                    yield return collider;
                }
            }
        }

        // Sweeps a sphere of the radius (0: a ray) from origin along direction up to maxDistance. As in
        // Unity, colliders that the start already touches (the ray's origin inside, or the sphere
        // overlapping) are not hit.
        private static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            if (direction.sqrMagnitude == 0f)
            {
                return hits;
            }
            Vector3 dir = direction.normalized;
            foreach (Collider collider in Candidates(layerMask))
            {
                Bounds b = collider.bounds;
                Vector3 min = b.center - b.extents;
                Vector3 max = b.center + b.extents;
                if (SqrDistanceToBox(origin, min, max) <= radius * radius)
                {
                    continue;
                }
                Vector3 grow = new Vector3(radius, radius, radius);
                if (!RayBox(origin, dir, min - grow, max + grow, maxDistance))
                {
                    continue;
                }
                hits.Add(new RaycastHit());
            }
            return hits;
        }

        // Slab test: whether the ray along dir (unit length) enters the box within maxDistance.
        private static bool RayBox(Vector3 origin, Vector3 dir, Vector3 min, Vector3 max, float maxDistance)
        {
            float[] o = { origin.x, origin.y, origin.z };
            float[] d = { dir.x, dir.y, dir.z };
            float[] lo = { min.x, min.y, min.z };
            float[] hi = { max.x, max.y, max.z };
            float tMin = 0f;
            float tMax = maxDistance;
            for (int axis = 0; axis < 3; axis++)
            {
                if (d[axis] == 0f)
                {
                    if (o[axis] < lo[axis] || o[axis] > hi[axis])
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (lo[axis] - o[axis]) / d[axis];
                float t2 = (hi[axis] - o[axis]) / d[axis];
                if (t1 > t2)
                {
                    float swap = t1;
                    t1 = t2;
                    t2 = swap;
                }
                tMin = Mathf.Max(tMin, t1);
                tMax = Mathf.Min(tMax, t2);
                if (tMin > tMax)
                {
                    return false;
                }
            }
            return true;
        }

        private static Vector3 ClosestPointOnBox(Vector3 p, Vector3 min, Vector3 max)
        {
            return new Vector3(Mathf.Clamp(p.x, min.x, max.x), Mathf.Clamp(p.y, min.y, max.y), Mathf.Clamp(p.z, min.z, max.z));
        }

        private static float SqrDistanceToBox(Vector3 p, Vector3 min, Vector3 max)
        {
            return (p - ClosestPointOnBox(p, min, max)).sqrMagnitude;
        }
    }
}
