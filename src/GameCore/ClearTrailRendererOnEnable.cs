/*
 * Empties the trail's stored points whenever the object is enabled, so a re-enabled object starts
 * a fresh trail.
 */
using UnityEngine;

namespace GameCore
{
    [RequireComponent(typeof(TrailRenderer))]
    public class ClearTrailRendererOnEnable : MonoBehaviour
    {
        private TrailRenderer tr;

        private void Awake()
        {
            tr = GetComponent<TrailRenderer>();
        }

        private void OnEnable()
        {
            tr.Clear();
        }
    }
}
