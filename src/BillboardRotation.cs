/*
 * Turns this object to match the main camera's rotation each frame after all Update calls, caching
 * the camera's transform once found.
 */
using UnityEngine;

public class BillboardRotation : MonoBehaviour
{
    Transform tsm;
    Transform camTsm;

    void Awake()
    {
        tsm = transform;
    }

    void LateUpdate()
    {
        // Looks the camera up again each frame while none is cached or the cached one is gone.
        if (!camTsm)
        {
            var cam = Camera.main;
            camTsm = cam ? cam.transform : null;
        }
        if (!camTsm) return;

        tsm.rotation = camTsm.rotation;
    }
}
