namespace GameCore
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	/// <summary>
	/// Actions kept under ids on an object; each subclass runs them all at its Unity message.
	/// Listeners may add or remove listeners (themselves too) while they run.
	/// </summary>
	public class ListenerComponent : MonoBehaviour
	{
		public class ListenerInfo
		{
			public object id;
			public Action action;
			/// <summary>
			/// Runs when the listener is removed by RemoveListener, not when SetListener replaces it.
			/// </summary>
			public Action onRemove;
		}

		private readonly List<ListenerInfo> listeners = new List<ListenerInfo>();

		/// <summary>
		/// The id may be null and may repeat.
		/// </summary>
		public ListenerInfo AddListener(object id, Action action)
		{
			var info = new ListenerInfo { id = id, action = action };
			listeners.Add(info);
			return info;
		}

		/// <summary>
		/// Replaces the listener of this id in its place, without running its onRemove: setting the
		/// same id again (a restarted timer) is not a removal.
		/// </summary>
		public ListenerInfo SetListener(object id, Action action)
		{
			var index = listeners.FindIndex(x => Equals(x.id, id));
			if (index < 0) return AddListener(id, action);
			return listeners[index] = new ListenerInfo { id = id, action = action };
		}

		public void RemoveListener(object id)
		{
			var removed = listeners.FindAll(x => Equals(x.id, id));
			listeners.RemoveAll(x => Equals(x.id, id));
			removed.ForEach(x => x.onRemove?.Invoke());
		}

		public bool HasListener(object id)
		{
			return listeners.Exists(x => Equals(x.id, id));
		}

		/// <summary>
		/// Runs a copy of the list; a listener removed or replaced by an earlier one in the same
		/// pass is skipped.
		/// </summary>
		protected void InvokeListeners()
		{
			foreach (var x in listeners.ToArray())
			{
				if (listeners.Contains(x)) x.action?.Invoke();
			}
		}
	}

	public class UpdateListener : ListenerComponent
	{
		private void Update() => InvokeListeners();
	}

	public class LateUpdateListener : ListenerComponent
	{
		private void LateUpdate() => InvokeListeners();
	}

	public class FixedUpdateListener : ListenerComponent
	{
		private void FixedUpdate() => InvokeListeners();
	}

	public class OnDestroyListener : ListenerComponent
	{
		private void OnDestroy() => InvokeListeners();
	}

	public class OnDisableListener : ListenerComponent
	{
		private void OnDisable() => InvokeListeners();
	}
}
