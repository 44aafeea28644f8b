/*
 * Keeps one placed entity's prefab id, group, position and rotation. Load spawns the prefab under
 * a per-group child of a parent and keeps the spawned transform so SetEulerAngles can update it
 * later. Load also upgrades data saved at version 0 or 1.
 */
using System;
using UnityEngine;
using GameCore;
using Object = UnityEngine.Object;

namespace GameCore.LevelEditors
{
    [Serializable]
    public class EntityData
    {
        public string prefabId;

        public string groupId ="Entity";

        public Vector3 position;

        public Vector3 eulerAngles;

        private string resPath{get{return string.Format("{0}/{1}",groupId,prefabId);}}

        public Transform transform { get; private set; }

        public int version;

        public void SetEulerAngles(Vector3 v)
        {
            // Each angle wraps into [0, 360), so -90 becomes 270 and 450 becomes 90.
            v.x = Mathf.Repeat(v.x,360);
            v.y = Mathf.Repeat(v.y,360);
            v.z = Mathf.Repeat(v.z,360);

            eulerAngles = v;
            if (transform) transform.localEulerAngles = v;
        }


        public Transform Load(Transform parent)
        {
            // The group node is looked up by name among direct children and created once, then
            // reused by later entities of that group.
            var parentToSpawn = parent.Find(groupId);
            if (parentToSpawn == null)
            {
                parentToSpawn =parent.CreateChildGameObject(groupId).transform;
            }
            // resPath is "groupId/prefabId", e.g. "Floor/tree", under the level editor's resource
            // root, where the brush lists find the prefabs.
            transform = parentToSpawn.CreateChildFromLevelEditorRes<Transform>(resPath);

            if (transform == null)
            {
                Debug.LogError(string.Format("Failed to load '{0}/{1}'",groupId,prefabId));
                return null;
            }
            transform.localPosition = position;
            transform.eulerAngles = eulerAngles;

            // Versions 0 and 1 kept the ground coordinate in y; it moves to z with y set to 0, so
            // (3, 5, 0) becomes (3, 0, 5), and setting version 2 stops the upgrade from running
            // again.
            if (version == 0 || version == 1)
            {
                transform.localPosition = position = new Vector3(position.x, 0, position.y);
                version = 2;
            }
            return transform;
        }
    }
}
