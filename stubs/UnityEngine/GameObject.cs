// Stand-in for the Unity engine: GameObject (active state, components, lookups, Find).
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>(); // stand-in: [0] is the Transform
        internal bool activeSelfFlag = true;
        internal bool isTemplate; // stand-in: a loaded prefab, never live
        internal SceneData sceneData; // stand-in: set on roots
        Transform transformRef;

        /// <summary>
        /// A plain field with no range check in this stub; Unity's layer setter only accepts layers
        /// 0 to 31 and logs an error for any other value.
        /// </summary>
        public int layer;
        /// <summary>
        /// Any string is accepted here; in Unity, setting a tag that is not defined in the tag
        /// manager throws a UnityException.
        /// </summary>
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true, false) { }

        public GameObject(string name, params Type[] components) : this(name, true, Array.IndexOf(components, typeof(RectTransform)) >= 0)
        {
            foreach (Type t in components) if (t != typeof(Transform) && t != typeof(RectTransform)) AddComponent(t);
        }

        internal GameObject(string name, bool toScene, bool rect)
        {
            this.name = name;
            Transform t = rect ? new RectTransform() : new Transform();
            AttachRaw(t);
            PlayerLoop.objects.Add(this);
            if (toScene) MoveToScene(SceneManager.ActiveSceneData);
        }

        public Transform transform { get { return transformRef; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return activeSelfFlag; } }

        public bool activeInHierarchy
        {
            get {
                for (Transform t = transformRef; t != null; t = t.parentRef) {
                    GameObject g = t.gameObject;
                    if (!g.activeSelfFlag || g.isTemplate) return false;
                }
                return !destroyed;
            }
        }

        // stand-in: active along the parent chain, ignoring whether the root is a prefab template
        internal bool activeChain
        {
            get {
                for (Transform t = transformRef; t != null; t = t.parentRef) if (!t.gameObject.activeSelfFlag) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value) return;
            bool was = activeInHierarchy;
            activeSelfFlag = value;
            if (was != activeInHierarchy) ActivationChanged(value);
        }

        internal void ActivationChanged(bool active)
        {
            foreach (Component c in components.ToArray()) {
                if (c.destroyed || c.gameObject != this) continue;
                if (activeInHierarchy != active) return;
                if (active) {
                    if (!c.awoken) { c.awoken = true; PlayerLoop.Send(c, "Awake"); }
                    if (c.IsEnabled && !c.enabledCalled && activeInHierarchy) { c.enabledCalled = true; PlayerLoop.Send(c, "OnEnable"); }
                } else {
                    if (c.enabledCalled) { c.enabledCalled = false; PlayerLoop.Send(c, "OnDisable"); }
                    if (c is MonoBehaviour) ((MonoBehaviour)c).StopAllCoroutines();
                }
            }
            foreach (Transform child in transformRef.children.ToArray())
                if (child.gameObject.activeSelfFlag && child.parentRef == transformRef) child.gameObject.ActivationChanged(active);
        }

        // ---- components ----

        internal void AttachRaw(Component c)
        {
            c.gameObjectRef = this;
            if (c is Transform) {
                if (components.Count > 0) components[0] = c; else components.Add(c);
                transformRef = (Transform)c;
            } else components.Add(c);
            PlayerLoop.components.Add(c);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform)) {
                if (!(transformRef is RectTransform)) {
                    Transform old = transformRef;
                    RectTransform rt = new RectTransform();
                    rt.CopyLocal(old);
                    AttachRaw(rt);
                    old.ReplaceWith(rt);
                    PlayerLoop.components.Remove(old);
                    old.destroyed = true;
                }
                return transformRef;
            }
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (r.m_Type0 != null && GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            Component c = (Component)Activator.CreateInstance(type, true);
            AttachRaw(c);
            if (activeInHierarchy) {
                c.awoken = true;
                PlayerLoop.Send(c, "Awake");
                if (!c.destroyed && c.IsEnabled && activeInHierarchy && !c.enabledCalled) { c.enabledCalled = true; PlayerLoop.Send(c, "OnEnable"); }
            }
            return c;
        }

        internal void RemoveComponentNow(Component c)
        {
            if (c.enabledCalled) { c.enabledCalled = false; PlayerLoop.Send(c, "OnDisable"); }
            if (c.awoken) PlayerLoop.Send(c, "OnDestroy");
            if (c is MonoBehaviour) ((MonoBehaviour)c).StopAllCoroutines();
            components.Remove(c);
            PlayerLoop.components.Remove(c);
            c.destroyed = true;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components) if (c is T && !c.destroyed) return (T)(object)c;
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in components) if (c is T && !c.destroyed) list.Add((T)(object)c);
            return list.ToArray();
        }

        internal void Collect<T>(Type type, List<T> list, bool includeInactive, bool first)
        {
            if (!includeInactive && !activeChain) return;
            foreach (Component c in components)
                if (!c.destroyed && type.IsInstanceOfType(c)) { list.Add((T)(object)c); if (first) return; }
            foreach (Transform child in transformRef.children) {
                if (first && list.Count > 0) return;
                child.gameObject.Collect(type, list, includeInactive, first);
            }
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            Collect(typeof(T), list, includeInactive, true);
            return list.Count > 0 ? list[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            Collect(typeof(T), list, includeInactive, false);
            return list.ToArray();
        }

        // ---- messages ----

        public void SendMessage(string methodName, object value)
        {
            foreach (Component c in components.ToArray()) PlayerLoop.Send(c, methodName, value);
        }

        // ---- scene and destruction ----

        internal void MoveToScene(SceneData s)
        {
            if (sceneData != null) sceneData.roots.Remove(this);
            sceneData = s;
            if (s != null && !s.roots.Contains(this)) s.roots.Add(this);
        }

        internal void DestroyNow()
        {
            if (destroyed) return;
            foreach (Component c in components.ToArray())
                if (c.enabledCalled && !c.destroyed) { c.enabledCalled = false; PlayerLoop.Send(c, "OnDisable"); }
            foreach (Component c in components.ToArray()) {
                if (c.destroyed) continue;
                if (c.awoken) PlayerLoop.Send(c, "OnDestroy");
                if (c is MonoBehaviour) ((MonoBehaviour)c).StopAllCoroutines();
            }
            foreach (Transform child in transformRef.children.ToArray()) child.gameObject.DestroyNow();
            if (transformRef.parentRef != null) transformRef.parentRef.children.Remove(transformRef);
            transformRef.parentRef = null;
            MoveToScene(null);
            foreach (Component c in components) { c.destroyed = true; PlayerLoop.components.Remove(c); }
            PlayerLoop.objects.Remove(this);
            destroyed = true;
        }

        // ---- static finds ----

        public static GameObject Find(string name)
        {
            string[] parts = name.TrimStart('/').Split('/');
            bool rooted = name.StartsWith("/");
            foreach (GameObject g in PlayerLoop.LiveObjects()) {
                if (!g.activeInHierarchy || g.name != parts[parts.Length - 1]) continue;
                Transform t = g.transformRef;
                bool ok = true;
                for (int i = parts.Length - 2; i >= 0 && ok; i--) {
                    t = t.parentRef;
                    ok = t != null && t.gameObject.name == parts[i];
                }
                if (ok && (!rooted || t.parentRef == null)) return g;
            }
            return null;
        }

    }
}
