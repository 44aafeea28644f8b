/*
 * Tracks which ground collider the object stands on, in one of two modes. By default it queries
 * for a touching ground collider below the transform every Update. With simpleMode set, it derives
 * the ground from collision enter and exit callbacks instead.
 */
using UnityEngine;

namespace GameCore
{
    [RequireComponent(typeof(Collider2D))]
    public class Collider2DCollisionChecker : MonoBehaviour
    {
        private Collider2D co;
        private Transform tsm;
        public Collider2D groundCollider { get; private set; }
        /// <summary>
        /// UnityEngine.Object's bool conversion makes this false when no collider is stored or when
        /// it has been destroyed.
        /// </summary>
        public bool isGrounded => groundCollider;
        public bool simpleMode;
        public LayerMask groundLayerMask;
        public LayerMask wallLayerMask;
        private void Awake()
        {
            co = GetComponent<Collider2D>();
            tsm = transform;
        }

        void Update()
        {
            if (simpleMode) return;
            groundCollider = co.GetTouch(-tsm.up, groundLayerMask).collider;
        }

        void OnCollisionEnter2D(Collision2D collision)
        {
            if (!simpleMode) return;
            foreach (var c in collision.contacts)
            {
                // A dot above 0.5 accepts contact normals within 60 degrees of the transform's up;
                // when several contacts match, the last one wins.
                if (Vector2.Dot(tsm.up, c.normal) > 0.5f && groundLayerMask.ContainsFlag(c.collider.gameObject.layer))
                {
                    groundCollider = c.collider;
                }
            }
        }

        void OnCollisionExit2D(Collision2D collision)
        {
            if (!simpleMode) return;
            // Exit callbacks carry no contact points, so the leaving collider alone tells whether
            // the ground was left.
            if (collision.collider == groundCollider)
            {
                groundCollider = null;
            }
        }
    }
}
