/*
 * Keeps a pathfinder's dynamic-obstacle count in step with this object's Point3D position: each
 * move shifts one count from the old point to the new one, and disabling removes it.
 */
using Pathfinding;
using UnityEngine;



namespace GameCore {
	public class PathfinderDynamicObstacle : MonoBehaviour {

		public Pathfinder pathfinder;

		private Point3D? lastPos = null;



		private Point3D pos => (Point3D) transform.position;

		private void Update()
		{
			if (pathfinder == null) return;
			if (lastPos == null || lastPos != pos) {
				if (lastPos != null) pathfinder.MinusDynObstacleCount((Point3D) lastPos, 1);
				pathfinder.PlusDynObstacleCount(pos, 1);
				lastPos = pos;
			}
		}

		/// <summary>
		/// Clearing this lets the next Update add the count again after OnDisable removed it.
		/// </summary>
		private void OnEnable() => lastPos = null;

		private void OnDisable()
		{
			if (pathfinder == null || lastPos == null) return;
			pathfinder.MinusDynObstacleCount((Point3D) lastPos, 1);
		}
	}
}
