using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace GameCore {
	public class EntityInitersBase {
		protected static string category;
		//read-only access, use EntityIniters.GetIniters to get initers
		public static Dictionary<string, IniterDict> initers = new Dictionary<string, IniterDict>();

		/// <summary>
		/// Runs once before first use and calls the static Load of every type derived from this
		/// base, so each subclass registers its initers under its own category.
		/// </summary>
		static EntityInitersBase() {
			typeof(EntityInitersBase).Assembly.GetTypes().Where(x => x.Is(typeof(EntityInitersBase))).Foreach(x => {
				// Cleared before each Load so a subclass that forgets to set a category cannot
				// write into the previous one's dictionary.
				category = null;//remove residual data
				var load = x.GetMethod("Load");
				load?.Invoke(null, null);
			});
		}

		public class IniterDict : Dictionary<string, Action<EntityInfo>> {
		}

		//later called by implementation classes
		public static IniterDict GetIniters(string category) {
			// A category with no initers gives an empty dictionary, so callers can iterate it.
			return EntityInitersBase.initers.TryGetValue(category) ?? new IniterDict();
		}

		protected static void Set(string id, Action<Transform> init) => Set<Transform>(id, init);
		protected static void Set<TComp>(string id, Action<TComp> initer) where TComp : Component {
			// Logs only and does not return, so a missing category still reaches GetOrSet below.
			if (category.IsNullOrEmpty()) { Debug.LogError($"Failed to set initer for id '{id}', please set category at first"); }
			var initers = EntityInitersBase.initers.GetOrSet(category, () => new IniterDict());
			// Setting the same id again in one category replaces the earlier initer.
			initers[id] = info => {
				info.componentType = typeof(TComp);
				info.initer = x => initer(x.component as TComp);
			};
		}

		/// <summary>
		/// Returns default when the index is out of range or the element is not a T.
		/// </summary>
		protected static T GetArg<T>(object[] args, int index) => args.Elem(index) is T ? (T)args.Elem(index) : default(T);
	}
}
