namespace GameCore
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;
	using UnityEngine.EventSystems;

	/// <summary>
	/// Pointer callbacks of a UI element, set as fields: press, click, and a long press that
	/// fires once when the pointer stays down for longDownDelay seconds.
	/// </summary>
	public class UIPointerEventListener : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
	{
		public Action<PointerEventData> onPointerDown;
		public Action<PointerEventData> onPointerDownDelayed;
		public Action<PointerEventData> onPointerClick;
		public float longDownDelay = 0.5f;

		private PointerEventData pressed;
		private float pressTime;

		public void OnPointerDown(PointerEventData e)
		{
			pressed = e;
			pressTime = Time.time;
			onPointerDown?.Invoke(e);
		}

		public void OnPointerUp(PointerEventData e)
		{
			pressed = null;
		}

		public void OnPointerClick(PointerEventData e)
		{
			onPointerClick?.Invoke(e);
		}

		private void Update()
		{
			if (pressed == null || Time.time - pressTime < longDownDelay) return;
			var e = pressed;
			pressed = null;
			onPointerDownDelayed?.Invoke(e);
		}
	}

	/// <summary>
	/// Base of the keyed pointer listeners: one action per id, all run on the event.
	/// </summary>
	public abstract class UIPointerListener : MonoBehaviour
	{
		private readonly Dictionary<object, Action<PointerEventData>> listeners = new Dictionary<object, Action<PointerEventData>>();

		public void SetListener(object id, Action<PointerEventData> action)
		{
			listeners[id] = action;
		}

		protected void InvokeListeners(PointerEventData e)
		{
			foreach (var x in listeners.Values.ToArray()) x?.Invoke(e);
		}
	}

	public class UIPointerDownListener : UIPointerListener, IPointerDownHandler
	{
		public void OnPointerDown(PointerEventData e) => InvokeListeners(e);
	}

	public class UIPointerClickListener : UIPointerListener, IPointerClickHandler
	{
		public void SetListener(Action<PointerEventData> action) => SetListener(this, action);

		public void OnPointerClick(PointerEventData e) => InvokeListeners(e);
	}

	/// <summary>
	/// Runs the listeners every frame while a pointer that went down on this element is held;
	/// delta is the pointer's movement since the last frame.
	/// </summary>
	public class UIPointerHoldListener : UIPointerListener, IPointerDownHandler, IPointerUpHandler
	{
		private PointerEventData held;
		private Vector2 lastPosition;

		public void OnPointerDown(PointerEventData e)
		{
			held = e;
			lastPosition = e.position;
		}

		public void OnPointerUp(PointerEventData e)
		{
			if (held != null && e.pointerId == held.pointerId) held = null;
		}

		private void Update()
		{
			if (held == null) return;
			Vector2 position = Input.mousePosition;
			held.position = position;
			held.delta = position - lastPosition;
			lastPosition = position;
			InvokeListeners(held);
		}
	}
}
