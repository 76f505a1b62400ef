// Stand-in for UnityEngine.Physics, Physics2D, RaycastHit2D, Rigidbody and LayerMask (headless): velocities, trigger enters, 2D rays.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public Vector3 velocity;
    }

    public static class Physics
    {
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        /// <summary>
        /// Once a frame (frame loop, after LateUpdate): every Rigidbody on an active object moves by velocity * Time.deltaTime;
        /// then every pair of enabled colliders on active objects, at least one a trigger, whose world bounds start to overlap
        /// this frame gets OnTriggerEnter(other) sent to both objects. A pair that stops overlapping can enter again later.
        /// </summary>
        internal static void Step()
        {
            foreach (Rigidbody r in Object.FindObjectsOfType(typeof(Rigidbody)))
                r.transform.position += r.velocity * Time.deltaTime;

            var live = new List<Collider>();
            var boxes = new List<Bounds>();
            foreach (Collider c in Object.FindObjectsOfType(typeof(Collider)))
                if (c.enabled) { live.Add(c); boxes.Add(c.bounds); }

            var now = new HashSet<(Collider, Collider)>();
            var entered = new List<(Collider, Collider)>();
            for (int i = 0; i < live.Count; i++)
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider a = live[i], b = live[j];
                    if (a.gameObject == b.gameObject || !(a.isTrigger || b.isTrigger) || !boxes[i].Intersects(boxes[j])) continue;
                    now.Add((a, b));
                    if (!touching.Contains((a, b)) && !touching.Contains((b, a))) entered.Add((a, b));
                }
            touching = now;
            foreach (var (a, b) in entered)
            {
                if (a) a.gameObject.SendMessage("OnTriggerEnter", b, SendMessageOptions.DontRequireReceiver);
                if (b) b.gameObject.SendMessage("OnTriggerEnter", a, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Vector2 point;
        public float distance;

        /// <summary>True when something was hit.</summary>
        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }

    public static class Physics2D
    {
        /// <summary>The nearest enabled EdgeCollider2D on an active object that the ray crosses within distance.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity)
        {
            var hit = new RaycastHit2D { distance = float.PositiveInfinity };
            Vector2 dir = direction.normalized;
            foreach (EdgeCollider2D e in Object.FindObjectsOfType(typeof(EdgeCollider2D)))
            {
                if (!e.enabled) continue;
                float d = e.Cast(origin, dir, distance, out Vector2 p);
                if (d < hit.distance) hit = new RaycastHit2D { collider = e, point = p, distance = d };
            }
            if (hit.collider == null) hit.distance = 0f;
            return hit;
        }
    }

    public struct LayerMask
    {
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "PlayerBullet" };

        /// <summary>Index of a layer name (Unity's built-in layers, then the game's "PlayerBullet" as user layer 8); -1 if unknown.</summary>
        public static int NameToLayer(string layerName)
        {
            return string.IsNullOrEmpty(layerName) ? -1 : System.Array.IndexOf(names, layerName);
        }
    }
}
