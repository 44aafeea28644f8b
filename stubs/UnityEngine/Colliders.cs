// Stand-in for the Unity engine: colliders and rigidbodies (3D and 2D); shapes give world bounds, no forces.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        /// <summary>
        /// Nothing here reads this flag for the bounds property, so a disabled collider still
        /// reports its shape's box; Unity reports an empty box for a disabled collider or one on an
        /// inactive object.
        /// </summary>
        internal override bool IsEnabled => m_Enabled;
        public bool isTrigger { get; set; }

        /// <summary>World-space axis-aligned box around the shape.</summary>
        public Bounds bounds => WorldBounds();

        // stand-in: a shape not written here is a unit box
        internal virtual Bounds WorldBounds() => BoxBounds(Vector3.zero, Vector3.one);

        internal Bounds BoxBounds(Vector3 center, Vector3 size)
        {
            Transform t = transform;
            Bounds b = new Bounds(t.TransformPoint(center), Vector3.zero);
            for (int i = 0; i < 8; i++)
                b.Encapsulate(t.TransformPoint(center + Vector3.Scale(size * 0.5f,
                    new Vector3((i & 1) == 0 ? -1f : 1f, (i & 2) == 0 ? -1f : 1f, (i & 4) == 0 ? -1f : 1f))));
            return b;
        }

        // a capsule along the local axis `direction` (0 x, 1 y, 2 z); a sphere when height <= 2 * radius
        internal Bounds CapsuleBounds(Vector3 center, float radius, float height, int direction)
        {
            Transform t = transform;
            Vector3 s = t.lossyScale;
            s = new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z));
            Vector3 axis = Vector3.zero;
            axis[direction] = 1f;
            float r = radius * Math.Max(Math.Max(direction == 0 ? 0f : s.x, direction == 1 ? 0f : s.y), direction == 2 ? 0f : s.z);
            float half = Math.Max(0f, height * 0.5f * s[direction] - r);
            Vector3 c = t.TransformPoint(center), a = t.rotation * axis * half;
            Bounds b = new Bounds();
            b.SetMinMax(Vector3.Min(c - a, c + a) - Vector3.one * r, Vector3.Max(c - a, c + a) + Vector3.one * r);
            return b;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds WorldBounds() => BoxBounds(center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal override Bounds WorldBounds()
        {
            Vector3 s = transform.lossyScale;
            float r = radius * Math.Max(Math.Max(Math.Abs(s.x), Math.Abs(s.y)), Math.Abs(s.z));
            return new Bounds(transform.TransformPoint(center), Vector3.one * (2f * r));
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
        internal override Bounds WorldBounds() => CapsuleBounds(center, radius, height, direction);
    }

    public class CharacterController : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        internal override Bounds WorldBounds() => CapsuleBounds(center, radius, height, 1);
    }

    public class Rigidbody : Component
    {
        /// <summary>
        /// Velocity is only stored in this stub, and nothing moves the transform by it, while
        /// Unity's physics step moves a non-kinematic body along its velocity.
        /// </summary>
        public Vector3 velocity { get; set; }
        public Vector3 position { get => transform.position; set => transform.position = value; }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }

        /// <summary>World-space box around the shape in x, y; z is the transform's, with no depth.</summary>
        public Bounds bounds => WorldBounds();

        internal virtual Bounds WorldBounds() => new Bounds(transform.TransformPoint(offset), Vector3.zero);
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        internal override Bounds WorldBounds()
        {
            Transform t = transform;
            Bounds b = new Bounds(t.TransformPoint(offset), Vector3.zero);
            for (int i = 0; i < 4; i++)
                b.Encapsulate(t.TransformPoint(offset + Vector2.Scale(size * 0.5f, new Vector2((i & 1) == 0 ? -1f : 1f, (i & 2) == 0 ? -1f : 1f))));
            Vector3 c = b.center;
            c.z = t.position.z;
            Vector3 e = b.extents;
            e.z = 0f;
            b.center = c;
            b.extents = e;
            return b;
        }
    }
}
