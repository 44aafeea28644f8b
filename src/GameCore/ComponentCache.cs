/*
 * Helpers that look up a component once and hand back the stored result afterwards. The ref
 * overloads fill a caller-owned field on first use and repeat the lookup whenever that field
 * compares equal to null. ComponentCache wraps the result so a lookup that found nothing still
 * leaves a non-null wrapper, and the implicit conversions let a wrapper be used where the
 * component type is expected. The FindChild, GetComponent and GetOrAdd variants differ only in how
 * the first value is obtained.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace GameCore
{
    /// <summary>
    /// 组件缓存
    /// </summary>
    public class ComponentCache<T> where T : Component
    {
        public T component;

        public ComponentCache(T comp) => this.component = comp;

        public static implicit operator T(ComponentCache<T> cache)
        {
            // A null wrapper converts to a null component.
            return cache == null ? null : cache.component;
        }
        public static implicit operator ComponentCache<T>(T component)
        {
            // Wraps any value, including null.
            return new ComponentCache<T>(component);
        }
    }

    public static class ComponentCacheExtension
    {
        public static T GetCompCached<T>(this Component obj, ref T cache, Func<T> getter) where T : Component
        {
            // This uses Unity's equality, so a destroyed component counts as null and is fetched
            // again; a lookup that found nothing is retried on every call.
            if (cache != null)
                return cache;

            cache = getter();
            return cache;
        }
        public static T GetCompCached<T>(this Component obj, ref T cache) where T : Component
        {
            if (cache != null)
                return cache;

            // A null or destroyed owner yields null instead of a lookup.
            cache = !obj ? null : obj.GetComponent<T>();
            return cache;
        }
        public static T GetOrAddCompCached<T>(this Component obj, ref T cache) where T : Component
        {
            if (cache != null)
                return cache;

            cache = !obj ? null : obj.GetOrAddComponent<T>();
            return cache;
        }

        public static ComponentCache<T> FindChildCached<T>(this Component self, string childName, ref ComponentCache<T> cache) where T : Component
        {
            // Only the wrapper reference is tested, so after the first call the lookup never runs
            // again, even when it found nothing.
            return cache ?? (cache = new ComponentCache<T>(self.FindChild<T>(childName)));
        }
        public static ComponentCache<T> GetCompCached<T>(this Component self, ref ComponentCache<T> cache) where T : Component
        {
            return cache ?? (cache = new ComponentCache<T>(self.GetComponent<T>()));
        }
        public static ComponentCache<T> GetOrAddCompCached<T>(this Component self, ref ComponentCache<T> cache) where T : Component
        {
            return cache ?? (cache = new ComponentCache<T>(self.GetOrAddComponent<T>()));
        }
    }
}
