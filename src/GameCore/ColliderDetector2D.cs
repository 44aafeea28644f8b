/*
 * Sweeps a box or circle from each setting's start point to its end point, both given in local
 * space. It reports the first hit whose surface normal lies within that setting's angle of its
 * direction. Settings are tried in order, and the search stops at the first accepted hit. The hit,
 * the hits buffer and the hit count are recomputed lazily, at most once per frame, on the first
 * read of any of them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameCore
{
    public class ColliderDetector2D : MonoBehaviour
    {
        /// <summary>
        /// Results buffer, so each cast reports at most five hits.
        /// </summary>
        RaycastHit2D[] m_hits = new RaycastHit2D[5];
        private RaycastHit2D m_hit;
        private int m_hitCount;
        private int lastRefreshFrameCount;

        public LayerMask layerMask = ~0;

        [SerializeField]
        public List<Setting> settings = new List<Setting>();
        /// <summary>
        /// Reading creates and stores a default Setting when GetElement gives none. Writing
        /// replaces the first entry, adding one if the list is empty.
        /// </summary>
        public Setting setting
        {
            get
            {
                var setting = settings.GetElement(0);
                if (setting == null)
                {
                    setting = new Setting();
                    settings.Add(setting);
                }
                return setting;
            }
            set
            {
                if(settings.Count == 0) settings.Add(new Setting());
                settings[0] = value;
            }
        }
        public bool ignoreTrigger = true;

                
        [System.Serializable]
        public class Setting
        {
            /// <summary>
            /// start, end and the normal direction are local to this transform, while size and
            /// radius are used as given, without scaling.
            /// </summary>
            public Vector2 start;
            public bool isCircle;
            public float radius;
            public Vector2 end = Vector2.one;
            public Vector2 size = Vector2.one;
            public NormalRange hitNormalRange = new NormalRange();
        }

        [System.Serializable]
        public class NormalRange
        {
            /// <summary>
            /// The dot threshold is the cosine of the angle: 90 gives 0, 180 gives -1, 0 gives 1.
            /// </summary>
            public float dot => Mathf.Cos(angle * Mathf.Deg2Rad);
            /// <summary>
            /// With the default angle of 90, any normal that does not point against this direction
            /// is accepted.
            /// </summary>
            public Vector2 direction = Vector2.up;
            public float angle = 90f;
        }

        public Rect startRect
        {
            get
            {
                var r = new Rect();
                r.size = setting.size;
                r.center = transform.TransformPoint(setting.start);
                return r;
            }
        }

        public Rect endRect
        {
            get
            {
                var r = new Rect();
                r.size = setting.size;
                r.center = transform.TransformPoint(setting.end);
                return r;
            }
        }

        /// <summary>
        /// Bounds of both end rectangles together. With an unrotated, unscaled transform at the
        /// origin, start (0,0), end (2,0) and size (1,1) give x from -0.5 to 2.5 and y from -0.5 to
        /// 0.5.
        /// </summary>
        public Rect rect
        {
            get
            {
                var r = new Rect();
                r.xMin = Mathf.Min(startRect.xMin, endRect.xMin); r.yMin = Mathf.Min(startRect.yMin, endRect.yMin);
                r.xMax = Mathf.Max(startRect.xMax, endRect.xMax); r.yMax = Mathf.Max(startRect.yMax, endRect.yMax);
                return r;
            }
        }

        public bool detected
        {
            get
            {
                Refresh();
                return hit.collider != null;
            }
        }

        public RaycastHit2D hit { get { Refresh(); return m_hit; } }
        public RaycastHit2D[] hits { get { Refresh(); return m_hits; } }
        public int hitCount { get { Refresh(); return m_hitCount; } }

        void OnDisable()
        {
            // Clears the cached hit so detected reads false while disabled; Refresh does no work
            // when disabled, so nothing would replace it.
            m_hit = new RaycastHit2D();
        }
        void Refresh()
        {
            if (!enabled) return;
            if (Time.frameCount == lastRefreshFrameCount) return;
            // Stamping the frame before casting also lets the hits[j] read below return the buffer
            // without re-entering the cast.
            this.lastRefreshFrameCount = Time.frameCount;

            m_hit = new RaycastHit2D();
            // The global trigger setting is forced on only when triggers should count, and it is
            // restored on both exits below.
            var queriesHitTriggers = Physics2D.queriesHitTriggers;
            if (ignoreTrigger == false)
                Physics2D.queriesHitTriggers = true;

            for (int i = 0; i < settings.Count; i++)
            {
                var s = settings[i];
                Vector2 start = transform.TransformPoint(s.start);
                var size = s.size;
                var hitDirection = transform.TransformDirection(s.hitNormalRange.direction);
                // The cast distance is the world length from start to end; the box is cast
                // unrotated, whatever the transform's rotation.
                var direction = (Vector2)transform.TransformPoint(s.end) - start;
                if (s.isCircle)
                    m_hitCount = Physics2D.CircleCastNonAlloc(start, s.radius, direction, m_hits, direction.magnitude, layerMask);
                else
                    m_hitCount = Physics2D.BoxCastNonAlloc(start, size, 0, direction, m_hits, direction.magnitude, layerMask);

                // m_hitCount is overwritten for each setting, so after a full miss it holds the
                // last setting's count.
                for (int j = 0; j < m_hitCount; j++)
                {
                    RaycastHit2D hit = hits[j];
                    // With ignoreTrigger set, trigger hits are filtered out here instead of
                    // through the global setting.
                    if (ignoreTrigger && hit.collider && hit.collider.isTrigger) continue;
                    if (hit.collider != null && Vector2.Dot(hit.normal, hitDirection) >= s.hitNormalRange.dot)
                    {
                        m_hit = hit;
                        if (ignoreTrigger == false)
                            Physics2D.queriesHitTriggers = queriesHitTriggers;
                        return;
                    }
                }
            }
            if (ignoreTrigger == false)
                Physics2D.queriesHitTriggers = queriesHitTriggers;
        }
    }
}
