using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reuses instances per prefab: Spawn takes a recycled instance of the prefab or clones the
/// prefab, and Recycle deactivates an instance and keeps it for the next Spawn.
/// </summary>
public static class ObjectPool
{
    // Recycled, inactive instances of each prefab.
    static readonly Dictionary<GameObject, Stack<GameObject>> pools = new Dictionary<GameObject, Stack<GameObject>>();
    // The prefab each spawned instance came from, kept while the instance lives.
    static readonly Dictionary<GameObject, GameObject> prefabOfInstance = new Dictionary<GameObject, GameObject>();

    /// <summary>
    /// The prefab itself is never handed out, since it may be a live object. A reused instance
    /// takes the prefab's active flag, as a fresh clone does.
    /// </summary>
    public static T Spawn<T>(T prefab, Vector3 position, Quaternion rotation) where T : Component
    {
        var prefabObj = prefab.gameObject;
        GameObject obj = null;
        if (pools.TryGetValue(prefabObj, out var pool))
        {
            // Pooled instances destroyed along with their parent are skipped.
            while (!obj && pool.Count > 0)
                obj = pool.Pop();
        }

        if (obj)
        {
            obj.transform.position = position;
            obj.transform.rotation = rotation;
            obj.SetActive(prefabObj.activeSelf);
        }
        else
        {
            obj = Object.Instantiate(prefabObj, position, rotation);
            prefabOfInstance[obj] = prefabObj;
        }

        return obj.GetComponent<T>();
    }

    /// <summary>
    /// Deactivates a spawned instance and returns it to its prefab's pool; an object that was not
    /// spawned is destroyed, and null is ignored. Any component of the instance may be passed.
    /// </summary>
    public static void Recycle<T>(T obj) where T : Component
    {
        if (!obj) return;
        var go = obj.gameObject;
        if (!prefabOfInstance.TryGetValue(go, out var prefabObj))
        {
            Object.Destroy(go);
            return;
        }

        if (!pools.TryGetValue(prefabObj, out var pool))
            pools[prefabObj] = pool = new Stack<GameObject>();
        go.SetActive(false);
        if (!pool.Contains(go))
            pool.Push(go);
    }
}
