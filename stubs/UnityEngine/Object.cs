// Stand-in for the Unity engine: Object (Unity null semantics, Instantiate as a deep clone, Destroy, Find).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        int instanceId = ++nextId;
        string objectName = "";
        internal bool destroyed; // stand-in

        public HideFlags hideFlags { get; set; }

        public virtual string name { get { return objectName; } set { objectName = value ?? ""; } }

        public int GetInstanceID() { return instanceId; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return !IsNull(o); }

        public override bool Equals(object other)
        {
            if (other == null) return IsNull(this);
            Object o = other as Object;
            return !ReferenceEquals(o, null) && this == o;
        }

        public override int GetHashCode() { return instanceId; }

        public override string ToString() { return IsNull(this) ? "null" : name + " (" + GetType().FullName + ")"; }

        // ---- Destroy ----

        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            PlayerLoop.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }

        /// <summary>
        /// allowDestroyingAssets is ignored in this stub; in Unity, destroying an asset without it
        /// set to true is refused with an error.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNull(obj)) return;
            GameObject go = obj as GameObject;
            Component c = obj as Component;
            // A Transform argument is left in place with no message; Unity logs an error that
            // destroying the transform component is not permitted.
            if (go != null) go.DestroyNow();
            else if (c != null) { if (!(c is Transform)) c.gameObject.RemoveComponentNow(c); }
            else obj.destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if (go == null && target is Component) go = ((Component)target).gameObject;
            if (go == null) return;
            // The stub walks up to the hierarchy's root and moves that; Unity only accepts a root
            // object, or a component on one, and logs a warning for a child.
            go = go.transform.root.gameObject;
            go.MoveToScene(SceneManagement.SceneManager.DontDestroyScene);
        }

        // ---- Find ----

        public static Object FindObjectOfType(Type type)
        {
            // Only components are searched, so a GameObject or ScriptableObject type finds nothing
            // here; Unity searches every loaded object of the type.
            foreach (Component c in PlayerLoop.LiveComponents())
                if (type.IsInstanceOfType(c) && c.gameObject.activeInHierarchy) return c;
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> list = new List<T>();
            foreach (Component c in PlayerLoop.LiveComponents())
                if (c is T && c.gameObject.activeInHierarchy) list.Add((T)(Object)c);
            return list.ToArray();
        }

        // ---- Instantiate ----

        public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null, false, null, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Clone(original, parent, false, null, null); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Clone(original, parent, worldPositionStays, null, null); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Clone(original, null, true, position, rotation); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Clone(original, parent, true, position, rotation); }

        static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
            if (srcGo == null) {
                // An asset (ScriptableObject, Material, Sprite...): a copy of its fields.
                Object copy = (Object)original.MemberwiseClone();
                CopyFields(original, copy, new Dictionary<object, object>(ReferenceEqualityComparer.Instance), 0);
                copy.instanceId = ++nextId;
                copy.destroyed = false;
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject clone = CloneTree(srcGo, map);
            foreach (KeyValuePair<object, object> kv in new List<KeyValuePair<object, object>>(map))
                if (kv.Key is Component && !(kv.Key is Transform)) CopyFields(kv.Key, kv.Value, map, 0);
            clone.name = srcGo.name + "(Clone)";
            Transform t = clone.transform;
            if (parent != null) t.SetParentRaw(parent);
            else clone.MoveToScene(SceneManagement.SceneManager.ActiveSceneData);
            if (position.HasValue) { t.position = position.Value; t.rotation = rotation.Value; }
            else if (parent != null && worldStays) {
                t.position = srcGo.transform.position; t.rotation = srcGo.transform.rotation;
            }
            clone.activeSelfFlag = srcGo.activeSelfFlag;
            if (clone.activeInHierarchy) clone.ActivationChanged(true);
            if (original is Component) return map[original] as Object;
            return clone;
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            GameObject go = new GameObject(src.name, false, src.transform is RectTransform);
            go.activeSelfFlag = false;
            go.layer = src.layer;
            go.tag = src.tag;
            map[src] = go;
            Transform st = src.transform, ct = go.transform;
            map[st] = ct;
            ct.CopyLocal(st);
            for (int i = 1; i < src.components.Count; i++) {
                Component sc = src.components[i];
                Component cc = (Component)Activator.CreateInstance(sc.GetType(), true);
                go.AttachRaw(cc);
                if (sc is Behaviour) ((Behaviour)cc).enabledFlag = ((Behaviour)sc).enabledFlag;
                map[sc] = cc;
            }
            foreach (Transform child in st.children) {
                GameObject cg = CloneTree(child.gameObject, map);
                cg.transform.SetParentRaw(ct);
                cg.activeSelfFlag = child.gameObject.activeSelfFlag;
            }
            return go;
        }

        // Unity's rules for what is copied: public or [SerializeField] fields (all fields of engine types).
        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            if (typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            if (f.IsInitOnly && f.DeclaringType.Assembly != typeof(Object).Assembly) return false;
            if (f.DeclaringType.Assembly == typeof(Object).Assembly) return f.DeclaringType != typeof(Object) && f.DeclaringType != typeof(Component) && f.DeclaringType != typeof(Behaviour) && f.DeclaringType != typeof(MonoBehaviour);
            return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
        }

        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (IsSerialized(f)) yield return f;
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
        {
            foreach (FieldInfo f in SerializedFields(src.GetType()))
                f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
        }

        static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null) return null;
            object mapped;
            if (v is Object) return map.TryGetValue(v, out mapped) ? mapped : v;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType || depth > 10) return v;
            if (v is Delegate) return null;
            if (t.IsArray) {
                Array a = (Array)v;
                Array r = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) r.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return r;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
                IList l = (IList)v;
                IList r = (IList)Activator.CreateInstance(t);
                if (typeof(Delegate).IsAssignableFrom(t.GetGenericArguments()[0])) return r;
                foreach (object e in l) r.Add(CopyValue(e, map, depth + 1));
                return r;
            }
            if (t.IsDefined(typeof(SerializableAttribute), false) && !(v is Type)) {
                object r = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
                CopyFields(v, r, map, depth + 1);
                return r;
            }
            return v;
        }
    }
}
