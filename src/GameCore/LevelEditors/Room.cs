/*
 * Scene object for a loaded room. Each instance is in the static all list for its lifetime. Its
 * rect combines its position with its RoomData's offset and size, and is drawn as a gizmo.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameCore.LevelEditors
{
    public class Room : MonoBehaviour
    {
        public static readonly List<Room> all = new List<Room>();
        public RoomData data { get; internal set; }
        public Rect rect => new Rect((Vector2)transform.position + data.offset, data.size);
        public Vector3 position { get => transform.position; set => transform.position = value; }

        void Awake()
        {
            all.Add(this);
        }

        void OnDestroy()
        {
            all.Remove(this);
        }

        void OnDrawGizmos()
        {
            DebugDraw.DrawRect(rect);
        }
    }
}
