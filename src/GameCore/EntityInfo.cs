/*
 * Creates a scene object from a prefab found by resource path, either instantiated or spawned from
 * a pool, and keeps the resulting component so it can later be unloaded or reloaded. Load adds
 * componentType to the new object when it is set and is not Transform, and links an Entity back to
 * this info. It then runs beforeInit, initer and onLoad in that order. Reload records the current
 * parent and position, unloads, and loads again at the same place.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace GameCore
{
    public class EntityInfo : ObjInfo
    {
        public string resPath;
        public Component component;
        public Type componentType { get; set; }
        public bool logErrorIfNotPrefab = true;
        /// <summary>
        /// Looked up through Res.GetPrefab on every access; the callback applies the layer from
        /// GetSortingLayerName to the prefab's children.
        /// </summary>
        public virtual Transform prefab => Res.GetPrefab(resPath, p =>
        {
            p.SetChildrenSorting(GetSortingLayerName());
        }, logError: logErrorIfNotPrefab);
        public Action onLoad;
        internal Action<EntityInfo> initer;
        public bool allowPooling;

        /// <summary>
        /// Subclasses override this to put their prefabs on another sorting layer.
        /// </summary>
        protected virtual string GetSortingLayerName() => "Default";

        public Transform transform => component?.transform;

        #region Func

        public bool IsValid() => !id.IsNullOrEmpty();

        /// <summary>
        /// Parent and position are read before Unload because unloading recycles or destroys the
        /// object they come from; the new copy is always loaded active.
        /// </summary>
        public void Reload()
        {
            var parent = transform?.parent;
            var position = transform?.position ?? Vector3.zero;
            Unload();
            Load<Transform>(parent, position, true);
        }

        public void Unload()
        {
            if (allowPooling)
                component.Recycle();
            else if (component is not null)
                component.DestroyImmediateGameObject();
        }

        public Transform Load(Component parent, Vector3? position = null,
                       bool active = true)
        {
            return Load<Transform>(parent, position, active);
        }

        public T Load<T>(
                Component parent, Vector3? position = null,
                bool active = true) where T : Component
        {
            return Load<T>(parent, position, active, null);
        }

        /// <summary>
        /// Returns null when no prefab is found; otherwise it returns the created component, or the
        /// T found on it.
        /// </summary>
        public T Load<T>(
            Component parent, Vector3? position, bool active, Action beforeInit = null) where T : Component
        {
            var prefab = this.prefab;
            if (prefab == null) return null;
            // The prefab's own active flag is switched to the requested state so the clone starts
            // in that state, then restored once the copy exists.
            var activeSelf = prefab.gameObject.activeSelf;
            prefab.SetActive(active);
            // Position falls back in order: the explicit position, then the parent's position,
            // then the world origin.
            var pos = position ?? parent?.transform.position ?? Vector3.zero;

            Component ent = CreateObj(prefab, pos, prefab.rotation, parent, allowPooling);
            ent.name = ent.name.Replace("(Clone)", "");
            prefab.SetActive(activeSelf);
            if (ent == null) return null;

            // With no componentType, or Transform, the clone's Transform is kept as the component.
            if (componentType != null && componentType != typeof(Transform))
            {
                ent = ent.GetOrAddComponent(componentType);
                if (ent is Entity entity)
                {
                    entity.entityInfo = this;
                }
            }

            // The component is stored before the callbacks run, so initer and onLoad can reach it
            // through component and transform.
            this.component = ent;
            ent.SetActive(active);
            beforeInit?.Invoke();
            initer?.Invoke(this);
            onLoad?.Invoke();
            // When the stored component is not a T, GetComponent is tried on it, which can give
            // null.
            if (ent is not T t)
            {
                t = component.GetComponent<T>();
            }

            return t;
        }

        #endregion

        #region Static create

        /// <summary>
        /// Spawns from the pool or instantiates a copy, then sets parent, position and rotation, so
        /// pooled and new objects end up placed alike.
        /// </summary>
        static T CreateObj<T>(T org, Vector3 pos, Quaternion rot, Component parent, bool allowPooling) where T : Component
        {
            T obj = null;
            if (allowPooling)
                obj = ObjectPoolExtensions.Spawn(org);
            else
                obj = Object.Instantiate(org);
            // A null parent leaves the object at the scene root.
            obj.transform.SetParent(parent?.transform);
            obj.transform.position = pos;
            obj.transform.rotation = rot;
            return obj;
        }


        #endregion
    }
}
