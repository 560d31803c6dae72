// Stand-in for the Unity engine (Collider, CapsuleCollider, Physics): rays against the colliders' bounds.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        /// <summary>
        /// A plain Collider has a zero-size box at its position, unlike Unity, which uses the
        /// collider's real shape.
        /// </summary>
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            float d;
            hitInfo = new RaycastHit();
            if (!enabled || !Physics.Hit(ray, bounds, out d) || d > maxDistance) return false;
            hitInfo = new RaycastHit { collider = this, point = ray.GetPoint(d), distance = d };
            return true;
        }
    }

    public sealed class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
        public override Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.z));
                Vector3 size = new Vector3(r * 2f, r * 2f, r * 2f);
                float h = Mathf.Max(height * Mathf.Abs(s.y), r * 2f);
                if (direction == 0) size.x = h; else if (direction == 1) size.y = h; else size.z = h;
                return new Bounds(transform.TransformPoint(center), size);
            }
        }
    }

    public static class Physics
    {
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Object o in Engine.FindAll(typeof(Collider)))
            {
                Collider c = (Collider)o;
                float d;
                if (!c.enabled || ((1 << c.gameObject.layer) & layerMask) == 0 || !Hit(ray, c.bounds, out d) || d > maxDistance) continue;
                hits.Add(new RaycastHit { collider = c, point = ray.GetPoint(d), distance = d });
            }
            return hits.ToArray();
        }

        /// <summary>
        /// Tests the ray against an axis-aligned box, not the collider's shape. A ray that starts
        /// inside the box hits at distance 0, whereas Unity misses colliders that contain the ray's
        /// origin.
        /// </summary>
        internal static bool Hit(Ray ray, Bounds b, out float dist)
        {
            float tmin = 0f, tmax = float.PositiveInfinity;
            Vector3 o = ray.origin, d = ray.direction, mn = b.min, mx = b.max;
            dist = 0f;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-8f) { if (o[i] < mn[i] || o[i] > mx[i]) return false; continue; }
                float t1 = (mn[i] - o[i]) / d[i], t2 = (mx[i] - o[i]) / d[i];
                if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
                tmin = Mathf.Max(tmin, t1); tmax = Mathf.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            dist = tmin;
            return true;
        }
    }
}
