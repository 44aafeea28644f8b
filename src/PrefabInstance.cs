/*
 * Holds a reference to a prefab on this object and has no behaviour of its own.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PrefabInstance : MonoBehaviour {

    public GameObject prefab;
}
