/*
 * Registers initers for the "Entity" category that set up spawn points, floors, obstacles and
 * walls by id; the base class finds Load by reflection and calls it.
 */
using UnityEngine;
namespace GameCore {
	internal class EntityIniters : EntityInitersBase {
		public static void Load() {
			// Must come before the Set calls, which log an error while no category is set.
			category = "Entity";
			Set<SpawnPoint>("MobSpawnPoint", e => {
				e.type = "Mob";
				e.SetActive(false);
			});
			Set<SpawnPoint>("PlayerSpawnPoint", e1 => {
				e1.type = "Player";
				e1.SetActive(false);
			});
			Set("Floor", (Transform e) => {
				e.gameObject.layer = GameLayers.Floor.index;
			});
			Set("Obstacle", (Transform e) => {
				e.gameObject.layer = GameLayers.Obstacle.index;
				Util.sceneEnv?.pathfinder?.SetStaticObstacle(e.position);
			});
			Set("Wall", (Transform e) => {
				e.gameObject.layer = GameLayers.Obstacle.index;
				Util.sceneEnv?.pathfinder?.SetStaticObstacle(e.position);
			});
		}
	}
}
