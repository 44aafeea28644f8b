/*
 * Base component for game objects that carry an entity info object and can enrol themselves in a
 * shared list, from which a destroy listener takes them out again.
 */
using System.Collections.Generic;
using UnityEngine;

using static GameCore.Util;
using Newtonsoft.Json.Linq;

namespace GameCore
{
	public class Entity : MonoBehaviour
    {
        public virtual EntityInfo entityInfo { get; set; }


		protected virtual void Awake()
		{

		}

		protected void AddToAllList<T>(List<T> list) where T : Entity
		{
            list.Add(this as T);
            this.SetListener<OnDestroyListener>("RemoveFromAllEntities", () =>
            {
                list.Remove(this as T);
            });
        }
        protected void AddToAllList<T>(LinkedList<T> list) where T : Entity
        {
            // Keeping the node lets the destroy listener unlink exactly this entry without
            // searching the list.
            var node = list.AddLast((this as T));
            this.SetListener<OnDestroyListener>("RemoveFromAllEntities", () =>
            {
                list.Remove(node);
            });
        }
    }


    public class EntityInfo<T> : EntityInfo where T : Entity
    {


	}
}
