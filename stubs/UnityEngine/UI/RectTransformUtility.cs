// Stand-in for Unity's UnityEngine.RectTransformUtility: only the members this game calls.
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        // With no camera (a screen-space overlay canvas) world space is screen space.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Vector3 world;
            // Keeps the rectangle's z, while Unity casts onto its plane, so the results differ
            // once the rectangle is tilted.
            if (cam == null) world = new Vector3(screenPoint.x, screenPoint.y, rect.position.z);
            else
            {
                Ray ray = cam.ScreenPointToRay(screenPoint);
                float enter;
                if (!new Plane(rect.rotation * -Vector3.forward, rect.position).Raycast(ray, out enter)) return false;
                world = ray.GetPoint(enter);
            }
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }

        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            return cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            Vector2 local;
            return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out local) && rect.rect.Contains(local);
        }
    }
}
