// Stand-in for Unity's GeometryUtility (UnityEngine.dll): a camera's six frustum planes (left, right, bottom, top,
// near, far; normals pointing inward) and the plane/box visibility test.
using System;

namespace UnityEngine
{
    public static class GeometryUtility
    {
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            return CalculateFrustumPlanes(camera.projectionMatrix * camera.worldToCameraMatrix);
        }

        // Gribb-Hartmann: each plane is the last row of the world-to-clip matrix plus or minus one of the others.
        public static Plane[] CalculateFrustumPlanes(Matrix4x4 worldToProjectionMatrix)
        {
            Vector4 r0 = worldToProjectionMatrix.GetRow(0);
            Vector4 r1 = worldToProjectionMatrix.GetRow(1);
            Vector4 r2 = worldToProjectionMatrix.GetRow(2);
            Vector4 r3 = worldToProjectionMatrix.GetRow(3);
            return new Plane[]
            {
                PlaneFrom(r3 + r0),
                PlaneFrom(r3 - r0),
                PlaneFrom(r3 + r1),
                PlaneFrom(r3 - r1),
                PlaneFrom(r3 + r2),
                PlaneFrom(r3 - r2),
            };
        }

        static Plane PlaneFrom(Vector4 p)
        {
            Vector3 n = new Vector3(p.x, p.y, p.z);
            float length = n.magnitude;
            return new Plane(n, p.w / length);
        }

        // False only when the box lies wholly on the negative side of some plane.
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            Vector3 c = bounds.center;
            Vector3 e = bounds.extents;
            for (int i = 0; i < planes.Length; i++)
            {
                Vector3 n = planes[i].normal;
                float reach = Math.Abs(n.x) * e.x + Math.Abs(n.y) * e.y + Math.Abs(n.z) * e.z;
                if (Vector3.Dot(n, c) + planes[i].distance + reach < 0f)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
