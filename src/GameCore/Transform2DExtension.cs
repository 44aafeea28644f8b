/*
 * Rotates a transform so its local +x axis points along a 2D direction, either toward a target or
 * to the left or right.
 */
using UnityEngine;

namespace GameCore
{
	public static class Transform2DExtension
	{
		public static void Turn(this Transform tsm, float dir)
		{
			tsm.LookRotation2D(Vector2.right * dir);
		}

		public static void LookRotation2D(this Transform tsm, Vector2 dir)
		{
			if (dir != Vector2.zero)
			{
				// FromToRotation maps local +x onto +z, which LookRotation then turns onto dir.
				tsm.rotation = Quaternion.LookRotation(dir) * Quaternion.FromToRotation(-Vector3.forward, Vector3.right);
			}
		}

		public static void LookAt2D(this Transform tsm, Transform target)
		{
			tsm.LookRotation2D(target.position - tsm.position);
		}

		public static void LookAt2D(this Transform tsm, Vector3 targetPos)
		{
			tsm.LookRotation2D(targetPos - tsm.position);
		}
	}
}
