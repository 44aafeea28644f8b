/*
 * Reads and writes a BoxCollider2D's shape as a Rect, either in local space through offset and
 * size or in world space relative to the transform's position. It also probes for colliders
 * touching one side of a Collider2D. The probes cast a thin box along the chosen side into one
 * static buffer of ten hits that all calls share.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GameCore
{
    public static class Collider2DExtension
    {
        public static BoxCollider2D SetLocalRect(this BoxCollider2D obj, Rect v)
        {
            if (obj == null) return obj;

            obj.offset = v.center;
            obj.size = v.size;

            return obj;
        }
        
        public static BoxCollider2D SetRect(this BoxCollider2D obj, Rect v)
        {
            if (obj == null) return obj;

            obj.size = v.size;
            // Subtracts only the transform's position, so the transform's rotation and scale play
            // no part in converting the world-space rect.
            obj.offset = v.center - (Vector2)obj.transform.position;

            return obj;
        }

        public static Rect GetRect(this BoxCollider2D obj)
        {
            if (obj == null)
                return new Rect();

            // Size is set before center because Rect's center setter places x and y from the
            // current size; in the other order the corner would stay put and the center would
            // shift.
            return new Rect
            {
                size = obj.size,
                center = obj.transform.position + new Vector3(obj.offset.x, obj.offset.y)
            };
        }
        
        public static Rect GetLocalRect(this BoxCollider2D obj)
        {
            if (obj == null)
                return new Rect();

            return new Rect
            {
                size = obj.size,
                center = obj.offset
            };
        }

        /// <summary>
        /// Holds at most ten results; BoxCastNonAlloc drops any hits beyond that.
        /// </summary>
        private static RaycastHit2D[] hits = new RaycastHit2D[10];

        public static RaycastHit2D GetTouch(this Collider2D co, Vector2 dir, LayerMask layerMask)
        {
            // Casts a thin box only 0.01 units, so this reports contact at the edge rather than
            // hits at a distance; the caster's own collider is skipped, as in GetTouchs.
            return co.GetTouchs(dir, layerMask).FirstOrDefault();
        }
        
        public static IEnumerable<RaycastHit2D> GetTouchs(this Collider2D co, Vector2 dir, LayerMask layerMask)
        {
            var box = co.GetCheckBox(dir);
            // GetTouchs is lazy and reads the shared buffer as it yields, so another cast through
            // the buffer before enumeration finishes overwrites the hits still to come.
            var count = Physics2D.BoxCastNonAlloc(box.center, box.size, 0, dir, hits, 0.01f, layerMask);
            for (var i = 0; i < count; i++)
            {
                var hit = hits[i];
                if (hit.collider == co || hit.collider == null) continue;
                yield return hit;
            }
        }

        private static Rect GetCheckBox(this Collider2D co, Vector2 dir)
        {
            var box = new Rect();
            var size = co.bounds.size;
            if (dir.x.Abs() > 0)
            {
                size.x = 0.1f;
                size.y -= 0.1f;
            }
            if (dir.y.Abs() > 0)
            {
                size.y = 0.1f;
                size.x -= 0.1f;
            }

            box.size = size;

            // Moves the center half the bounds' size along dir, onto that side's edge. For
            // example, bounds of size (2, 4) at the origin with dir (1, 0) give a box of size
            // (0.1, 3.9) centered at (1, 0).
            box.center = co.bounds.center + Vector3.Scale(co.bounds.size / 2, dir);
            return box;
        }

    }
}
