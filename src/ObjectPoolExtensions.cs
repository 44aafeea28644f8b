/*
 * Provides extension shortcuts that spawn or recycle any component prefab through ObjectPool
 * directly. The shorter Spawn overloads fill in the world origin for position and the prefab's own
 * transform rotation.
 */
using UnityEngine;

public static class ObjectPoolExtensions
{
    public static T Spawn<T>(this T prefab,Vector3 position, Quaternion rotation) where T:Component
    {
        return ObjectPool.Spawn(prefab,position,rotation);
    }

    public static T Spawn<T>(this T prefab,Vector3 position) where T:Component
    {
        return ObjectPool.Spawn(prefab,position,prefab.transform.rotation);
    }

    public static T Spawn<T>(this T prefab) where T:Component
    {
        return ObjectPool.Spawn(prefab,Vector3.zero,prefab.transform.rotation);
    }

    public static void Recycle<T>(this T obj) where T:Component
    {
        ObjectPool.Recycle(obj);
    }
}
