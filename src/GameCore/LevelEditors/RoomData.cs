/*
 * Holds a room's saved layout: entities, a preset navigation path and a size. Load creates the
 * Room object under a parent and loads each entity into it. SetEntity and RemoveEntity edit the
 * entity list and rebuild only the objects at that position through RefreshEntity, while Refresh
 * rebuilds all of them. The object members need Load to have run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GameCore.LevelEditors
{

    [Serializable]
    public class RoomData
    {
        public string id;
        public List<EntityData> entities = new List<EntityData>();
        public List<Vector2> navPath = new List<Vector2>();//预设的寻路路径

        public float width = 10;
        public float height = 10;

        public Room component { get; private set; }
        /// <summary>
        /// Null until Load creates the Room; Unity's bool test also counts a destroyed Room as
        /// missing.
        /// </summary>
        public Transform transform => !component ? null : component.transform;
        public GameObject gameObject => !transform ? null : transform.gameObject;

        /// <summary>
        /// Width 10 gives (-5.5, -0.5), so with size (10, 10) the rect spans x -5.5 to 4.5 and y
        /// -0.5 to 9.5 around the room position.
        /// </summary>
        public Vector2 offset => new Vector2(-width / 2, 0) - Vector2.one * 0.5f;
        public Vector2 size => new Vector2(width, height);

        public IEnumerable<string> GetGroupIds()
        {
            // Distinct group ids, in the order each first appears among the entities.
            return entities.Select(x => x.groupId).GroupBy(x => x).Select(x => x.Key);
        }

        public Room Load(Transform parent)
        {
            component = parent.CreateChildGameObject<Room>(id);
            component.data = this;

            foreach (var e in entities)
            {
                e.Load(transform);
            }

            return component;
        }

        public void Unload()
        {
            UnityEngine.Object.Destroy(gameObject);
        }

        public RoomData Clone()
        {
            return GameJsonUtility.FromJson<RoomData>(GameJsonUtility.ToJson(this));
        }

        //当prefabId为null时操作是删除
        public EntityData SetEntity(string prefabId, string groupId, Vector3 position, Vector3? eulerAngles = null)
        {
            if (groupId.IsNullOrEmpty())
                return null;

            if (prefabId == null)
            {
                RemoveEntity(groupId, position);
            }
            else
            {
                // A position can hold one entity per group, so painting over one replaces its
                // prefab instead of stacking.
                // New entities are version 2: their position is already on the XZ plane.
                var entity = entities.FindOrAdd(x => x.position == position && x.groupId == groupId, () => new EntityData() { version = 2 });
                entity.prefabId = prefabId;
                entity.groupId = groupId;
                entity.position = position;
                entity.eulerAngles = eulerAngles == null ? Vector3.zero : eulerAngles.Value;
                RefreshEntity(position);
                return entity;
            }
            return null;
        }

        public void RemoveEntity(string groupId, Vector3 position)
        {
            // Removes every entity of that group at the cell, then rebuilds the cell so its object
            // disappears.
            entities.RemoveAll(x => x.position == position && x.groupId == groupId);
            RefreshEntity(position);
        }

        public void Refresh()
        {
            // Destroying a parent takes its children too, so later entries may already be gone and
            // the if skips them. DestroyImmediate removes them before the entities below load.
            transform.GetComponentsInChildren<Transform>(true).Where(x => x != transform).Foreach(x =>
            {
                if (x) UnityEngine.Object.DestroyImmediate(x.gameObject);
            });

            foreach (var e in entities)
            {
                RefreshEntity(e.position);
            }
        }

        public void RefreshEntity(Vector3 position)
        {
            // Looks two levels below the room for objects at the cell's local position and
            // destroys them, then loads every entity at the cell again.
            foreach (var p in transform.GetChildren())
            {
                foreach (var e in p.GetChildren().Where(x => x.transform.localPosition == position))
                    UnityEngine.Object.DestroyImmediate(e.gameObject);
            }
            foreach (var e in entities.Where(x => x.position == position))
                e.Load(transform);
        }
    }
}
