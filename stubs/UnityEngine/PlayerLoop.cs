// Stand-in for the Unity engine: the frame loop, lifecycle messages, coroutines, end-of-frame destroys.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    // stand-in: what the Unity player does each frame, driven by stubs/Player's Host
    public static class PlayerLoop
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Component> components = new List<Component>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        static List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();
        static Dictionary<(Type, string, bool), MethodInfo> methods = new Dictionary<(Type, string, bool), MethodInfo>();
        static FrameContext context = new FrameContext();

        public static Action onPhysics; // stand-in: MATH's trigger/collision dispatch
        public static bool quitRequested; // stand-in: set by Application.Quit

        // ---- messages ----

        static MethodInfo Find(Type type, string name, bool withArg)
        {
            (Type, string, bool) key = (type, name, withArg);
            MethodInfo m;
            if (methods.TryGetValue(key, out m)) return m;
            for (Type t = type; t != null && m == null && t != typeof(Object); t = t.BaseType)
                foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (mi.Name == name && mi.GetParameters().Length == (withArg ? 1 : 0) && !mi.IsGenericMethodDefinition) { m = mi; break; }
            methods[key] = m;
            return m;
        }

        // stand-in: call a message by name (the parameterless one, or the one taking value)
        internal static void Send(Component c, string name, object value = null)
        {
            if (c.destroyed) return;
            Type type = c.GetType();
            MethodInfo m = value != null ? Find(type, name, true) ?? Find(type, name, false) : Find(type, name, false) ?? Find(type, name, true);
            if (m == null) return;
            object[] args = null;
            if (m.GetParameters().Length == 1) {
                Type pt = m.GetParameters()[0].ParameterType;
                args = new object[] { value ?? (pt == typeof(bool) ? (object)true : pt.IsValueType ? Activator.CreateInstance(pt) : null) };
            }
            try {
                object r = m.Invoke(c, BindingFlags.DoNotWrapExceptions, null, args, null);
                IEnumerator e = r as IEnumerator;
                if (e != null && c is MonoBehaviour && !c.destroyed) ((MonoBehaviour)c).StartCoroutine(e);
            } catch (Exception ex) {
                Debug.LogException(ex);
            }
        }

        public static void SendMessageToAll(string name, object value = null)
        {
            foreach (Component c in components.ToArray())
                if (!c.destroyed && c.gameObject.activeInHierarchy) Send(c, name, value);
        }

        internal static IEnumerable<Component> LiveComponents()
        {
            foreach (Component c in components.ToArray())
                if (!c.destroyed && !c.gameObject.transform.root.gameObject.isTemplate) yield return c;
        }

        internal static IEnumerable<GameObject> LiveObjects()
        {
            foreach (GameObject g in objects.ToArray())
                if (!g.destroyed && !g.transform.root.gameObject.isTemplate) yield return g;
        }

        // stand-in: the root objects of every scene (DontDestroyOnLoad too), oldest first
        public static GameObject[] Roots()
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject g in LiveObjects()) if (g.transform.parent == null) list.Add(g);
            return list.ToArray();
        }

        internal static void ScheduleDestroy(Object o, float t)
        {
            destroys.Add(new KeyValuePair<Object, float>(o, Time.time + t));
        }

        // ---- the frame ----

        static bool Runs(Component c)
        {
            return !c.destroyed && c.IsEnabled && c.gameObject.activeInHierarchy;
        }

        static void Pass(Component[] snap, string message)
        {
            foreach (Component c in snap) {
                if (!Runs(c)) continue;
                if (!c.started) { c.started = true; Send(c, "Start"); if (!Runs(c)) continue; }
                if (message != null) Send(c, message);
            }
        }

        public static void Frame()
        {
            Input.BeginFrame();
            if (onPhysics != null) try { onPhysics(); } catch (Exception ex) { Debug.LogException(ex); }
            Pass(components.ToArray(), null);
            // FixedUpdate runs exactly once per frame, after the physics messages sent by
            // onPhysics, unlike Unity, which runs it zero or more times a frame by the fixed
            // timestep and sends physics messages after it.
            Pass(components.ToArray(), "FixedUpdate");
            Pass(components.ToArray(), "Update");
            foreach (Coroutine co in coroutines.ToArray()) if (co.Ready()) co.Step();
            context.Pump();
            Pass(components.ToArray(), "LateUpdate");
            foreach (Camera cam in Object.FindObjectsOfType<Camera>()) if (cam.enabled) cam.Render(); // stand-in: what rendering sends
            foreach (KeyValuePair<Object, float> d in destroys.ToArray())
                if (Time.time >= d.Value) { destroys.Remove(d); Object.DestroyImmediate(d.Key); }
            Time.Advance();
        }

        // stand-in: destroy everything and start over, so tests can boot the game again in one process;
        // the engine's own context is installed, as at the player's start (the game may put its own in place)
        public static void Reset()
        {
            SynchronizationContext.SetSynchronizationContext(context);
            foreach (GameObject g in objects.ToArray())
                if (!g.destroyed && g.transform.parent == null) g.DestroyNow();
            objects.Clear();
            components.Clear();
            coroutines.Clear();
            destroys.Clear();
            context.Clear();
            SceneManager.Reset();
            Resources.Reset();
            Time.Reset();
            Input.Reset();
            PlayerPrefs.Reset();
            quitRequested = false;
        }

        // Unity runs awaited continuations on the main thread once a frame; so does this.
        sealed class FrameContext : SynchronizationContext
        {
            List<KeyValuePair<SendOrPostCallback, object>> queue = new List<KeyValuePair<SendOrPostCallback, object>>();

            public override void Post(SendOrPostCallback d, object state)
            {
                lock (queue) queue.Add(new KeyValuePair<SendOrPostCallback, object>(d, state));
            }

            public override SynchronizationContext CreateCopy() { return this; }

            internal void Pump()
            {
                KeyValuePair<SendOrPostCallback, object>[] items;
                lock (queue) { items = queue.ToArray(); queue.Clear(); }
                foreach (KeyValuePair<SendOrPostCallback, object> it in items)
                    try { it.Key(it.Value); } catch (Exception ex) { Debug.LogException(ex); }
            }

            internal void Clear() { lock (queue) queue.Clear(); }
        }
    }
}
