// Stand-in for the Unity engine: Physics queries on colliders' world bounds, RaycastHit, and the trigger step.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public struct RaycastHit
    {
        internal Collider m_Collider;

        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider => m_Collider;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2); // all but Ignore Raycast
        public const int AllLayers = ~0;

        // enabled colliders on active objects whose layer is in the mask
        internal static List<Collider> Colliders(int layerMask, bool withTriggers)
        {
            var list = new List<Collider>();
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
                if (c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && (withTriggers || !c.isTrigger)) list.Add(c);
            return list;
        }

        // Sweeps a box of halfExtents (zero for a ray) along direction; colliders it starts inside are skipped,
        // as Unity does. Hits come nearest first.
        static List<RaycastHit> Cast(Vector3 origin, Vector3 halfExtents, Vector3 direction, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            Ray ray = new Ray(origin, direction);
            foreach (Collider c in Colliders(layerMask, true)) {
                // Each collider is tested by its axis-aligned world bounds, where Unity tests the
                // collider's own shape, so a sphere or a rotated box is hit at its bounding box.
                Bounds shape = c.bounds, swept = shape;
                swept.extents += halfExtents;
                float d;
                if (swept.Contains(origin) || !swept.IntersectRay(ray, out d) || d > maxDistance) continue;
                Vector3 p = ray.GetPoint(d), rel = p - swept.center, ext = swept.extents;
                int axis = 0;
                float best = -1f;
                for (int i = 0; i < 3; i++) {
                    float f = ext[i] > 0f ? Math.Abs(rel[i]) / ext[i] : 0f;
                    if (f > best) { best = f; axis = i; }
                }
                Vector3 n = Vector3.zero;
                n[axis] = rel[axis] < 0f ? -1f : 1f;
                hits.Add(new RaycastHit { m_Collider = c, point = shape.ClosestPoint(p), normal = n, distance = d });
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        static bool First(List<RaycastHit> hits, out RaycastHit hitInfo)
        {
            hitInfo = hits.Count > 0 ? hits[0] : default(RaycastHit);
            return hits.Count > 0;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
            => First(Cast(ray.origin, Vector3.zero, ray.direction, maxDistance, layerMask), out hitInfo);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
            => First(Cast(origin, Vector3.zero, direction, maxDistance, layerMask), out hitInfo);

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers)
            => First(Cast(start, Vector3.zero, end - start, (end - start).magnitude, layerMask), out hitInfo);

        public static bool BoxCast(Vector3 center, Vector3 halfExtents, Vector3 direction, out RaycastHit hitInfo, Quaternion orientation,
            float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            // the axis-aligned box around the oriented one
            Vector3 e = Vector3.zero;
            // Unity sweeps the box at its given orientation; here the axis-aligned box that
            // encloses it is swept, which can hit colliders the oriented box would pass by.
            for (int i = 0; i < 3; i++) {
                Vector3 axis = Vector3.zero;
                axis[i] = halfExtents[i];
                Vector3 w = orientation * axis;
                e += new Vector3(Math.Abs(w.x), Math.Abs(w.y), Math.Abs(w.z));
            }
            return First(Cast(center, e, direction, maxDistance, layerMask), out hitInfo);
        }

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers)
        {
            int count = 0;
            foreach (Collider c in Colliders(layerMask, true)) {
                if (count >= results.Length) break;
                // The distance is taken to the collider's bounds, not to its shape as in Unity.
                if ((c.bounds.ClosestPoint(position) - position).sqrMagnitude <= radius * radius) results[count++] = c;
            }
            return count;
        }

        // ---- trigger messages ----

        static Dictionary<long, Collider[]> s_Touching = new Dictionary<long, Collider[]>();

        // stand-in: hooks Step into the frame loop when the engine assembly loads
#pragma warning disable CA2255
        [ModuleInitializer]
        internal static void Hook() { PlayerLoop.onPhysics += Step; }
#pragma warning restore CA2255

        // stand-in: each frame, OnTriggerEnter/Stay/Exit(Collider) to both objects of each pair whose bounds
        // start, go on or stop overlapping, when either collider is a trigger; then the 2D step
        internal static void Step()
        {
            // Unlike Unity, neither object needs a Rigidbody for these trigger messages to be
            // sent.
            List<Collider> cols = Colliders(AllLayers, true);
            var now = new Dictionary<long, Collider[]>();
            foreach (Collider a in cols) {
                if (!a.isTrigger) continue;
                Bounds ab = a.bounds;
                foreach (Collider b in cols) {
                    // a pair of triggers is taken once, from the one with the lower id
                    if ((b.isTrigger && b.GetInstanceID() <= a.GetInstanceID()) || ReferenceEquals(a.gameObject, b.gameObject) || !ab.Intersects(b.bounds)) continue;
                    now[PairKey(a.GetInstanceID(), b.GetInstanceID())] = new[] { a, b };
                }
            }
            foreach (var pair in now)
                Send(pair.Value[0], pair.Value[1], s_Touching.ContainsKey(pair.Key) ? "OnTriggerStay" : "OnTriggerEnter");
            foreach (var pair in s_Touching)
                if (!now.ContainsKey(pair.Key)) Send(pair.Value[0], pair.Value[1], "OnTriggerExit");
            s_Touching = now;
            Physics2D.Step();
        }

        internal static long PairKey(int a, int b) => a < b ? ((long)a << 32) | (uint)b : ((long)b << 32) | (uint)a;

        static void Send(Collider a, Collider b, string message)
        {
            if (a && b && a.gameObject.activeInHierarchy) a.gameObject.SendMessage(message, b);
            if (a && b && b.gameObject.activeInHierarchy) b.gameObject.SendMessage(message, a);
        }
    }
}
