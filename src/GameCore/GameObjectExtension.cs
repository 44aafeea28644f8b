using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

namespace GameCore {
	/// <summary>
	/// Helpers for building, finding, cloning and destroying objects through any of their
	/// components. A null parent always means a root object.
	/// </summary>
	public static class GameObjectExtension {
		/// <summary>
		/// Creates a new child object named after the name or T, with local identity pose, and
		/// returns its T (the existing Transform, or a newly added component whose Awake has run
		/// when the object is active). The parent may be null, giving a root object.
		/// </summary>
		public static T CreateChildGameObject<T>(this Component parent, string name = null) where T : Component {
			return NewChild(parent, name ?? typeof(T).Name, true, typeof(T)).transform.GetOrAddComponent<T>();
		}

		public static GameObject CreateChildGameObject(this Component parent, string name) {
			return NewChild(parent, name, true, null);
		}

		public static T CreateChild<T>(this Component parent) where T : Component {
			return parent.CreateChildGameObject<T>();
		}

		/// <summary>
		/// The child starts inactive, so T's Awake and OnEnable wait for SetActive(true).
		/// </summary>
		public static T CreateChildInactive<T>(this Component parent) where T : Component {
			return NewChild(parent, typeof(T).Name, false, typeof(T)).transform.GetOrAddComponent<T>();
		}

		/// <summary>
		/// Walks the "/" or "\" separated path from parent, creating each missing child, and
		/// returns the T of the last one; an empty path gives the parent's own T.
		/// </summary>
		public static T FindOrCreateChildGameObject<T>(this Component parent, string path) where T : Component {
			var t = parent.transform;
			foreach (var name in (path ?? "").Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries)) {
				var child = t.Find(name);
				t = child ? child : NewChild(t, name, true, null).transform;
			}
			return t.GetOrAddComponent<T>();
		}

		static GameObject NewChild(Component parent, string name, bool active, Type componentType) {
			// UI components live on a RectTransform, as Unity gives them.
			var isUI = componentType != null && (typeof(RectTransform).IsAssignableFrom(componentType) || typeof(UIBehaviour).IsAssignableFrom(componentType));
			var go = isUI ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
			if (!active) go.SetActive(false);
			if (parent) go.transform.SetParent(parent.transform, false);
			return go;
		}

		public static void SetActive(this Component c, bool active) {
			if (c) c.gameObject.SetActive(active);
		}

		public static bool GetActiveSelf(this Component c) {
			return c && c.gameObject.activeSelf;
		}

		/// <summary>
		/// Finds a descendant by name or "A/B" path: first directly under self, then depth first
		/// under every descendant, inactive ones included. Null when self is null or nothing
		/// matches.
		/// </summary>
		public static Transform FindChild(this Component self, string path) {
			return self ? FindDeep(self.transform, path) : null;
		}

		public static T FindChild<T>(this Component self, string path) where T : Component {
			var t = self.FindChild(path);
			return t ? t.GetComponent<T>() : null;
		}

		static Transform FindDeep(Transform t, string path) {
			var found = t.Find(path);
			for (int i = 0; !found && i < t.childCount; i++) {
				found = FindDeep(t.GetChild(i), path);
			}
			return found;
		}

		public static Transform Find(this Component c, string path) {
			return c.transform.Find(path);
		}

		/// <summary>
		/// The T on this object itself.
		/// </summary>
		public static T Find<T>(this Component c) where T : Component {
			return c.GetComponent<T>();
		}

		public static T GetOrAddComponent<T>(this Component c) where T : Component {
			var comp = c.GetComponent<T>();
			return comp ? comp : c.gameObject.AddComponent<T>();
		}

		public static Component GetOrAddComponent(this Component c, Type type) {
			var comp = c.GetComponent(type);
			return comp ? comp : c.gameObject.AddComponent(type);
		}

		public static T AddComponent<T>(this Component c) where T : Component {
			return c.gameObject.AddComponent<T>();
		}

		/// <summary>
		/// Clones the object under parent (a root when null) and returns the T on the clone. The
		/// clone keeps the source's active flag, so deactivate the source first to set the clone
		/// up before its Awake.
		/// </summary>
		public static T CloneGameObjectAsChild<T>(this T original, Component parent, bool worldPositionStays = false) where T : Component {
			return Object.Instantiate(original, parent ? parent.transform : null, worldPositionStays);
		}

		/// <summary>
		/// Clones under parent and places the clone at the world position.
		/// </summary>
		public static T CloneGameObjectAsChild<T>(this T original, Component parent, Vector3 position) where T : Component {
			var clone = original.CloneGameObjectAsChild(parent);
			clone.transform.position = position;
			return clone;
		}

		public static T InstantiateEx<T>(this T original, Transform parent) where T : Object {
			return Object.Instantiate(original, parent);
		}

		/// <summary>
		/// A snapshot of the direct children in sibling order, so callers may reparent or destroy
		/// them while iterating.
		/// </summary>
		public static IEnumerable<Transform> GetChildren(this Transform t) {
			var children = new Transform[t.childCount];
			for (int i = 0; i < children.Length; i++) {
				children[i] = t.GetChild(i);
			}
			return children;
		}

		/// <summary>
		/// Runs action on the T of each direct child that has one, except those skip accepts. The
		/// children are taken first, so action may destroy them.
		/// </summary>
		public static void ForEachChild<T>(this Component parent, Action<T> action, Func<T, bool> skip) where T : Component {
			foreach (var child in parent.transform.GetChildren()) {
				var comp = child.GetComponent<T>();
				if (comp && (skip == null || !skip(comp))) action(comp);
			}
		}

		public static void DestroyGameObject(this Component c) {
			Object.Destroy(c.gameObject);
		}

		/// <summary>
		/// Taken off its parent at once, so the parent's children no longer list it, and destroyed
		/// at the end of the frame.
		/// </summary>
		public static void DestroyGameObject(this GameObject go) {
			go.transform.SetParent(null, false);
			Object.Destroy(go);
		}

		public static void DestroyImmediateGameObject(this Component c) {
			Object.DestroyImmediate(c.gameObject);
		}

		/// <summary>
		/// Runs action unless obj is null (or a destroyed engine object) and returns obj, for
		/// chaining. Structs such as particle modules are passed as they are.
		/// </summary>
		public static T Do<T>(this T obj, Action<T> action) {
			if (obj is Object o ? o : obj != null) action(obj);
			return obj;
		}

		/// <summary>
		/// Runs action on obj and returns it, for initializing inside an expression.
		/// </summary>
		public static T Self<T>(this T obj, Action<T> action) {
			action(obj);
			return obj;
		}

		public static void ResetTransform(this Transform t) {
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
		}

		public static void SetLocalScaleX(this Transform t, float x) {
			var scale = t.localScale;
			scale.x = x;
			t.localScale = scale;
		}

		public static RectTransform GetRectTransform(this Component c) {
			return c.transform as RectTransform;
		}
	}
}
