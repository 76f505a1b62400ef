// Stand-in for UnityEngine.Collider, BoxCollider, Collider2D and EdgeCollider2D (headless): shapes with world bounds, no simulation.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        /// <summary>World-space axis-aligned bounds.</summary>
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        /// <summary>The box of center/size in local space, carried through the transform (position, rotation, scale).</summary>
        public override Bounds bounds
        {
            get
            {
                Vector3 lo = Vector3.zero, hi = Vector3.zero;
                for (int i = 0; i < 8; i++)
                {
                    var corner = new Vector3(center.x + ((i & 1) == 0 ? -0.5f : 0.5f) * size.x,
                                             center.y + ((i & 2) == 0 ? -0.5f : 0.5f) * size.y,
                                             center.z + ((i & 4) == 0 ? -0.5f : 0.5f) * size.z);
                    Vector3 w = transform.TransformPoint(corner);
                    if (i == 0) { lo = w; hi = w; continue; }
                    lo = new Vector3(Mathf.Min(lo.x, w.x), Mathf.Min(lo.y, w.y), Mathf.Min(lo.z, w.z));
                    hi = new Vector3(Mathf.Max(hi.x, w.x), Mathf.Max(hi.y, w.y), Mathf.Max(hi.z, w.z));
                }
                return new Bounds((lo + hi) * 0.5f, hi - lo);
            }
        }
    }

    /// <summary>
    /// Unlike Unity, where Collider2D derives from Behaviour, this one is a plain Component with
    /// its own enabled field, so setting it never goes through Behaviour.enabled.
    /// </summary>
    public class Collider2D : Component
    {
        public bool enabled = true;
        public bool isTrigger;
    }

    public class EdgeCollider2D : Collider2D
    {
        /// <summary>The edge's vertices in local space.</summary>
        public Vector2[] points = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };

        /// <summary>Nearest hit of the ray (origin, unit direction) within maxDistance, as a distance; infinity if none.</summary>
        internal float Cast(Vector2 origin, Vector2 dir, float maxDistance, out Vector2 point)
        {
            float best = float.PositiveInfinity;
            point = Vector2.zero;
            for (int i = 0; i + 1 < points.Length; i++)
            {
                Vector2 a = transform.TransformPoint(points[i]), b = transform.TransformPoint(points[i + 1]);
                Vector2 e = b - a, d = a - origin;
                float den = dir.x * e.y - dir.y * e.x;
                if (Math.Abs(den) < 1e-9f) continue;
                float t = (d.x * e.y - d.y * e.x) / den, u = (d.x * dir.y - d.y * dir.x) / den;
                if (t < 0f || t > maxDistance || u < 0f || u > 1f || t >= best) continue;
                best = t;
                point = origin + dir * t;
            }
            return best;
        }
    }
}
