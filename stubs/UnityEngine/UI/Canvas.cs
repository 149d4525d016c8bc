// Stand-in for Unity's Canvas, CanvasRenderer, TextAnchor and RectTransformUtility (UnityEngine.dll,
// UI module): canvas nesting (root canvas), the renderer's tint colour, and the mapping between
// screen points and points in a RectTransform's plane.
namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8
    }

    public sealed class Canvas : Behaviour
    {
        // True when no Canvas sits on any ancestor of this one.
        public bool isRootCanvas
        {
            get { return rootCanvas == this; }
        }

        // The Canvas closest to the root of the hierarchy, this one when there is no other.
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    Canvas canvas = t.GetComponent<Canvas>();
                    if (canvas != null)
                    {
                        root = canvas;
                    }
                }
                return root;
            }
        }
    }

    public sealed class CanvasRenderer : Component
    {
        // The colour a Selectable's ColorTint transition multiplies its target graphic by.
        internal Color m_Color = Color.white;
    }

    public static class RectTransformUtility
    {
        // A null camera means a Screen Space - Overlay canvas: world x/y are screen pixels.
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null)
            {
                return new Vector2(worldPoint.x, worldPoint.y);
            }
            return cam.WorldToScreenPoint(worldPoint);
        }

        // Casts a ray through the screen point (from the camera, or straight along +z for a null
        // camera) onto the rectangle's plane; localPoint is the hit in the rectangle's local space.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Vector3 origin;
            Vector3 direction;
            if (cam == null)
            {
                origin = new Vector3(screenPoint.x, screenPoint.y, 0f);
                direction = Vector3.forward;
            }
            else
            {
                // Points one and two units deep under the pixel; the line through them passes the
                // camera's position (perspective) or its near plane (orthographic) at depth 0.
                Vector3 near = cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 1f));
                Vector3 far = cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 2f));
                direction = far - near;
                origin = near - direction;
            }
            Vector3 normal = rect.rotation * Vector3.forward;
            float facing = Vector3.Dot(normal, direction);
            if (Mathf.Abs(facing) < 1e-6f)
            {
                return false;
            }
            float distance = Vector3.Dot(normal, rect.position - origin) / facing;
            if (cam != null && distance < 0f)
            {
                return false;
            }
            Vector3 world = origin + direction * distance;
            localPoint = rect.worldToLocalMatrix.MultiplyPoint3x4(world);
            return true;
        }
    }
}
