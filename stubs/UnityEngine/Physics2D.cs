// Stand-in for the Unity engine: Physics2D casts on 2D colliders' bounds, RaycastHit2D, Collision2D and the 2D message step.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit2D
    {
        internal Collider2D m_Collider;

        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }
        public Collider2D collider => m_Collider;
    }

    public struct ContactPoint2D
    {
        internal Collider2D m_Collider;
        public Vector2 normal { get; internal set; }
        public Collider2D collider => m_Collider;
    }

    public class Collision2D
    {
        internal Collider2D m_Collider;
        internal ContactPoint2D[] m_Contacts;

        /// <summary>The other object's collider.</summary>
        public Collider2D collider => m_Collider;
        public ContactPoint2D[] contacts => m_Contacts;
    }

    public static class Physics2D
    {
        const int DefaultRaycastLayers = ~(1 << 2);

        public static bool queriesHitTriggers { get; set; } = true;

        static List<Collider2D> Colliders(int layerMask, bool withTriggers)
        {
            var list = new List<Collider2D>();
            foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
                if (c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && (withTriggers || !c.isTrigger)) list.Add(c);
            return list;
        }

        // Sweeps a box of halfExtents along direction; colliders the box starts in are hit at distance 0
        // (Unity's queriesStartInColliders). Hits come nearest first.
        static List<RaycastHit2D> Cast(Vector2 origin, Vector2 halfExtents, Vector2 direction, float distance, int layerMask)
        {
            var hits = new List<RaycastHit2D>();
            Vector2 dir = direction.normalized;
            foreach (Collider2D c in Colliders(layerMask, queriesHitTriggers)) {
                Bounds b = c.bounds;
                Vector2 min = (Vector2)b.min - halfExtents, max = (Vector2)b.max + halfExtents;
                float tMin = 0f, tMax = distance;
                int axis = -1;
                bool miss = false;
                for (int i = 0; i < 2 && !miss; i++) {
                    if (Math.Abs(dir[i]) < 1E-9f) {
                        miss = origin[i] < min[i] || origin[i] > max[i];
                        continue;
                    }
                    float t1 = (min[i] - origin[i]) / dir[i], t2 = (max[i] - origin[i]) / dir[i];
                    if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
                    if (t1 > tMin) { tMin = t1; axis = i; }
                    tMax = Math.Min(tMax, t2);
                    miss = tMin > tMax;
                }
                if (miss) continue;
                Vector2 n = -dir;
                if (axis >= 0) { n = Vector2.zero; n[axis] = dir[axis] > 0f ? -1f : 1f; }
                Vector2 p = origin + dir * tMin;
                p = Vector2.Min(Vector2.Max(p, b.min), b.max);
                hits.Add(new RaycastHit2D { m_Collider = c, point = p, normal = n, distance = tMin });
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        static int Fill(List<RaycastHit2D> hits, RaycastHit2D[] results)
        {
            int count = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < count; i++) results[i] = hits[i];
            return count;
        }

        // the axis-aligned half size of a box turned by angle degrees
        static Vector2 HalfBox(Vector2 size, float angle)
        {
            float c = Math.Abs((float)Math.Cos(angle * Mathf.Deg2Rad)), s = Math.Abs((float)Math.Sin(angle * Mathf.Deg2Rad));
            return new Vector2(size.x * c + size.y * s, size.x * s + size.y * c) * 0.5f;
        }

        /// <summary>
        /// The box turned by angle is swept as the axis-aligned box that encloses it, against each
        /// collider's axis-aligned bounds, unlike Unity, which sweeps the turned box against the
        /// colliders' real shapes.
        /// </summary>
        public static int BoxCastNonAlloc(Vector2 origin, Vector2 size, float angle, Vector2 direction, RaycastHit2D[] results,
            float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
            => Fill(Cast(origin, HalfBox(size, angle), direction, distance, layerMask), results);

        /// <summary>
        /// The circle is swept as a square of half side radius against bounds, so a hit near a
        /// corner can come where Unity, sweeping a true circle against the real shape, finds none
        /// or a farther one.
        /// </summary>
        public static int CircleCastNonAlloc(Vector2 origin, float radius, Vector2 direction, RaycastHit2D[] results,
            float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
            => Fill(Cast(origin, new Vector2(radius, radius), direction, distance, layerMask), results);

        // ---- trigger and collision messages ----

        static Dictionary<long, Collider2D[]> s_Touching = new Dictionary<long, Collider2D[]>();

        // stand-in: called by Physics.Step each frame; OnTriggerEnter2D/Stay2D/Exit2D(Collider2D) when either
        // collider is a trigger, else OnCollisionEnter2D/Stay2D/Exit2D(Collision2D), to both objects
        internal static void Step()
        {
            List<Collider2D> cols = Colliders(~0, true);
            var bounds = new Bounds[cols.Count];
            for (int i = 0; i < cols.Count; i++) bounds[i] = cols[i].bounds;
            var now = new Dictionary<long, Collider2D[]>();
            for (int i = 0; i < cols.Count; i++)
                for (int j = i + 1; j < cols.Count; j++) {
                    Bounds a = bounds[i], b = bounds[j];
                    // Bounds that overlap or just meet count as touching, with no Rigidbody2D and
                    // no layer collision settings checked, unlike Unity, which sends these
                    // messages only where a Rigidbody2D takes part.
                    if (cols[i].gameObject == cols[j].gameObject || a.min.x > b.max.x || b.min.x > a.max.x || a.min.y > b.max.y || b.min.y > a.max.y) continue;
                    now[Physics.PairKey(cols[i].GetInstanceID(), cols[j].GetInstanceID())] = new[] { cols[i], cols[j] };
                }
            foreach (var pair in now)
                Send(pair.Value[0], pair.Value[1], s_Touching.ContainsKey(pair.Key) ? "Stay2D" : "Enter2D");
            foreach (var pair in s_Touching)
                if (!now.ContainsKey(pair.Key)) Send(pair.Value[0], pair.Value[1], "Exit2D");
            s_Touching = now;
        }

        static void Send(Collider2D a, Collider2D b, string phase)
        {
            if (!a || !b) return;
            bool trigger = a.isTrigger || b.isTrigger;
            if (a.gameObject.activeInHierarchy) a.gameObject.SendMessage(trigger ? "OnTrigger" + phase : "OnCollision" + phase, trigger ? (object)b : Collision(a, b));
            if (b.gameObject.activeInHierarchy) b.gameObject.SendMessage(trigger ? "OnTrigger" + phase : "OnCollision" + phase, trigger ? (object)a : Collision(b, a));
        }

        // what `self` is told about touching `other`: the contact normal points from other towards self
        static Collision2D Collision(Collider2D self, Collider2D other)
        {
            Bounds s = self.bounds, o = other.bounds;
            Vector2 min = Vector2.Max(s.min, o.min), max = Vector2.Min(s.max, o.max);
            Vector2 d = (Vector2)(s.center - o.center);
            Vector2 n = max.x - min.x < max.y - min.y ? new Vector2(d.x < 0f ? -1f : 1f, 0f) : new Vector2(0f, d.y < 0f ? -1f : 1f);
            var contact = new ContactPoint2D { m_Collider = other, normal = n };
            return new Collision2D { m_Collider = other, m_Contacts = new[] { contact } };
        }
    }
}
