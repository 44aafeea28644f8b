/*
 * Computes oriented half-extents for common 3D collider types and uses them to map normalized
 * points on a collider into world space. It then linecasts between two such points while drawing
 * the line for debugging. Each LinecastDetect overload ends in the one that takes a hit, a layer
 * mask and a color, with all layers and white as defaults. A first hit on the collider itself is
 * reported as no hit.
 */
using UnityEngine;

namespace GameCore
{
    public static class ColliderExtension
    {
        // 获得OBB包围盒的大小
        public static Vector3 GetOBBExtents(this Collider collider)
        {
            if (collider is CharacterController)
            {
                CharacterController controller = (CharacterController)collider;
                // Uses the radius sideways and half the height along y.
                return new Vector3(controller.radius, controller.height * 0.5f, controller.radius);
            }
            else if (collider is CapsuleCollider)
            {
                CapsuleCollider capsule = (CapsuleCollider)collider;
                // direction 0, 1 and 2 are the capsule's x, y and z axes, and half the height lies
                // along the chosen axis. Any other value falls through to zero.
                switch (capsule.direction)
                {
                    case 0:
                        return new Vector3(capsule.height / 2, capsule.radius, capsule.radius);
                    case 1:
                        return new Vector3(capsule.radius, capsule.height / 2, capsule.radius);
                    case 2:
                        return new Vector3(capsule.radius, capsule.radius, capsule.height / 2);
                }
                
            }
            else if (collider is BoxCollider)
            {
                // Half the size; the box's center offset is not included here.
                return ((BoxCollider)collider).size / 2;
            }
            else if (collider is SphereCollider)
            {
                SphereCollider sphere = (SphereCollider)collider;
                return new Vector3(sphere.radius, sphere.radius, sphere.radius);
            }


            // Any other collider type, such as MeshCollider, gets zero extents.
            return Vector3.zero;
        }


        /// <summary>
        /// 根据目标在碰撞器上的大概位置，获得一个碰撞器上的点。
        /// </summary>
        /// <param name="co">目标碰撞器</param>
        /// <param name="position">x y z 的值为负数至正数（1为上，0为中心，-1下）</param>
        public static Vector3 GetColliderPoint(this Collider co, Vector3 position)
        {
            Transform t = co.transform;
            // Scales the normalized position by the extents and applies the transform's rotation,
            // scale and position. It then adds the gap between the bounds center and the transform
            // position to re-center on the collider. For example, an unscaled, unrotated box of
            // size 2 with position (0, 1, 0) gives the center of its top face.
            return t.TransformPoint(Vector3.Scale(position, co.GetOBBExtents())) + (co.bounds.center - t.position);
        }
        public static bool LinecastDetect(this Collider co, Vector3 startColliderPoint, Vector3 endColliderPoint, out RaycastHit hit, int layerMask, Color debugLineColor)
        {
            Vector3 pointA = co.GetColliderPoint(startColliderPoint);
            Vector3 pointB = co.GetColliderPoint(endColliderPoint);

            // Debug.DrawLine shows the tested segment in the Scene view.
            Debug.DrawLine(pointA, pointB, debugLineColor);

            var isTouch = Physics.Linecast(pointA, pointB, out hit, layerMask);
            // Linecast reports only the first hit. When that hit is the collider itself the result
            // is false even if other colliders lie further along the line, and hit still describes
            // the self-hit.
            if (hit.collider == co)
            {
                isTouch = false;
            }

            return isTouch;
        }

        public static bool LinecastDetect(this Collider co, Vector3 startColliderPoint, Vector3 endColliderPoint, int layerMask)
        {
            RaycastHit hit;
            return LinecastDetect(co, startColliderPoint, endColliderPoint, out hit, layerMask, Color.white);
        }

        public static bool LinecastDetect(this Collider co, Vector3 startColliderPoint, Vector3 endColliderPoint, out RaycastHit hit, Color debugLineColor)
        {
            return LinecastDetect(co, startColliderPoint, endColliderPoint, out hit, Physics.AllLayers, debugLineColor);
        }

        public static bool LinecastDetect(this Collider co, Vector3 startColliderPoint, Vector3 endColliderPoint, out RaycastHit hit)
        {
            return LinecastDetect(co, startColliderPoint, endColliderPoint, out hit, Physics.AllLayers, Color.white);
        }

        public static bool LinecastDetect(this Collider co, Vector3 startColliderPoint, Vector3 endColliderPoint, out RaycastHit hit, int layerMask)
        {
            return LinecastDetect(co, startColliderPoint, endColliderPoint, out hit, layerMask, Color.white);
        }

        public static bool LinecastDetect(this Collider co, Vector3 startColliderPoint, Vector3 endColliderPoint, Color debugLineColor)
        {
            RaycastHit hit;
            // Goes through the color overload, which in turn passes all layers.
            return LinecastDetect(co, startColliderPoint, endColliderPoint, out hit, debugLineColor);
        }

        public static bool LinecastDetect(this Collider co, Vector3 startColliderPoint, Vector3 endColliderPoint)
        {
            RaycastHit hit;
            return LinecastDetect(co, startColliderPoint, endColliderPoint, out hit, Color.white);
        }
    }
}
