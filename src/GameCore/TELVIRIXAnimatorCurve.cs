/*
 * Maps a clip's time onto one animated property. A static registry links property paths to setter
 * actions. Each curve keeps a path, start and end values, a start time, a duration and an easing
 * AnimationCurve. On Update it turns the time into progress, interpolates between its values and
 * hands the resulting Vector4 to the registered action, which writes into a component on the
 * owner's transform or its children. Component lookups are cached per curve, and deserialization
 * renames old property paths through a version counter.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace GameCore
{
    using Action = System.Action;
    [Serializable]
    public class TELVIRIXAnimatorCurve : ISerializationCallbackReceiver
    {
        /// <summary>
        /// Registry from property path to the action that applies an interpolated value; it is
        /// static, so every curve shares it, and its keys are also the inspector menu entries.
        /// </summary>
        internal static Dictionary<string,Action<TELVIRIXAnimatorCurve, Vector4>> actions = new Dictionary<string, Action<TELVIRIXAnimatorCurve, Vector4>>();
        /// <summary>
        /// Set by the clip on every update because it is not serialized; transform and every
        /// component lookup go through it.
        /// </summary>
        [NonSerialized] [HideInInspector] public TELVIRIXAnimationClip owner;

        /// <summary>
        /// Pair of transforms used by the MoveAlongPath property: the value moves the object from
        /// start's position toward end's.
        /// </summary>
        [Serializable] public struct MoveAlongPathBinding
        {
            public Transform start;
            public Transform end;
        }

        [ShowInCategory("editorCategory", "MoveAlongPath")]
        [SerializeField] private MoveAlongPathBinding moveAlongPathBinding;
        /// <summary>
        /// Field initializers run after the static constructor, so the registry already holds
        /// entries when First() is called.
        /// </summary>
        [Popup("menuOptions")] public string propertyName = actions.Keys.First();
        public TELVIRIXAnimatorCurveProperty startValue = 0;
        public TELVIRIXAnimatorCurveProperty endValue = 1;
        public TELVIRIXAnimatorCurveProperty startTime = 0;
        /// <summary>
        /// The property type accepts both numbers and strings through implicit conversions, which
        /// is why this default can be a string.
        /// </summary>
        public TELVIRIXAnimatorCurveProperty duration = "dur";
        /// <summary>
        /// Easing applied to progress; the time of its last key sets how far along the curve full
        /// progress reaches.
        /// </summary>
        public AnimationCurve curve = AnimationCurve.Linear(0, 0, 1, 1);
        /// <summary>
        /// Time of the last applied update; -1 makes the first Update at time 0 write a value.
        /// </summary>
        float lastTime = -1;

        /// <summary>
        /// Snapshot of the registry keys, named by the Popup attribute on propertyName and rebuilt
        /// whenever the registry changes.
        /// </summary>
        internal static string[] menuOptions;

        /// <summary>
        /// Fills the registry once; each helper call below registers several component-wise paths
        /// under one prefix.
        /// </summary>
        static TELVIRIXAnimatorCurve()
        {
            AddVector3Action
            (
                "Transform/position",
                t => t.transform.position,
                (t, v) => t.transform.position = v
            );

            AddVector3Action
            (
                "Transform/localPosition",
                t => t.transform.localPosition,
                (t, v) => t.transform.localPosition = v
            );

            AddVector3Action
            (
                "Transform/eulerAngles",
                t => t.transform.eulerAngles,
                (t, v) => t.transform.eulerAngles = v
            );

            AddVector3Action
            (
                "Transform/localEulerAngles",
                t => t.transform.localEulerAngles,
                (t, v) => t.transform.localEulerAngles = v
            );

            AddVector3Action
            (
                "Transform/localScale",
                t => t.transform.localScale,
                (t, v) => t.transform.localScale = v
            );

            AddColorAction
            (
                "SpriteRenderer/color",
                t => t.sr.color,
                (t, v) => t.sr.color = v
            );


            AddColorAction
            (
                "CanvasRenderer/color",
                t => t.canvasRenderer.GetColor(),
                (t, v) => t.canvasRenderer.SetColor(v)
            );

            // Renderer.material hands back a per-renderer instance of the material, so this colour
            // change affects only this object and creates that copy on first access.
            AddColorAction
            (
                "Renderer/color",
                t => t.ren.material.color,
                (t, v) => t.ren.material.color = v
            );

            // Single-value properties read only the x of the interpolated Vector4.
            actions.Add
            (
                "CanvasGroup/alpha",
                (t, v) => t.canvasGroup.alpha = GetFloat(v)
            );

            AddVector2Action
            (
                "RectTransform/sizeDelta",
                t => t.rectTransform.sizeDelta,
                (t, v) => t.rectTransform.sizeDelta = v
            );

            AddVector2Action
            (
                "RectTransform/anchoredPosition",
                t => t.rectTransform.anchoredPosition,
                (t, v) => t.rectTransform.anchoredPosition = v
            );

            // A child is activated when value.x is above 0 and deactivated at 0 or below.
            actions.Add
            (
                "children/GameObject/active",
                (t, v) => t.children?.Foreach(x => x.gameObject.SetActive(GetFloat(v) > 0))
            );

            // Only time is set on each child animator; paused is untouched, so an unpaused child
            // keeps advancing in its own LateUpdate.
            actions.Add
            (
                "children/Animator/time",
                (t,v) => t.childAnims?.Foreach(x => x.time = GetFloat(v))
            );
            
            // ParticleSystem.Simulate with default arguments restarts the system and fast-forwards
            // it by the given seconds, so the value acts as an absolute playback time.
            actions.Add
            (
                "ParticleSystem/time",
                (t,v) => t.ps.Simulate(GetFloat(v))
            );
            
            actions.Add
            (
                "Light/intensity",
                (t,v) => t.lit.intensity = GetFloat(v)
            );
            
            actions.Add
            (
                "Light/range",
                (t,v) => t.lit.range = GetFloat(v)
            );
            
            // Uses value.x as the blend factor between the bound transforms; both must be assigned
            // before this property runs.
            actions.Add
            (
                "MoveAlongPath",
                (t,v) => t.transform.position = t.EvaluateMoveAlongPath(GetFloat(v))
            );
            
            // Taken after every built-in entry exists.
            menuOptions = actions.Keys.ToArray();
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate path, so an existing name cannot be replaced this
        /// way; the menu snapshot is refreshed afterwards.
        /// </summary>
        public static void AddProperty(string propName, Action<TELVIRIXAnimatorCurve, Vector4> action)
        {
            actions.Add(propName, action);
            menuOptions = actions.Keys.ToArray();
        }
        
        /// <summary>
        /// Removing a missing name does nothing; curves still pointing at a removed path find no
        /// action and write nothing.
        /// </summary>
        public static void RemoveProperty(string propName)
        {
            actions.Remove(propName);
            menuOptions = actions.Keys.ToArray();
        }

        /// <summary>
        /// Getter and setter take Vector3 so Vector2 properties convert implicitly; registers /x,
        /// /y and /xy, the last taking x and y from the value.
        /// </summary>
        static void AddVector2Action(string path, Func<TELVIRIXAnimatorCurve, Vector3> getter,
            Action<TELVIRIXAnimatorCurve, Vector3> setter)
        {
            actions.Add
            (
                path + "/x",
                (t, v) =>
                {
                    // These values are structs, so each action reads the whole value, changes one
                    // component and writes it back, leaving the other components as they were.
                    var a = getter(t);
                    a.x = GetFloat(v);
                    setter(t, a);
                }
            );

            actions.Add
            (
                path + "/y",
                (t, v) =>
                {
                    var a = getter(t);
                    a.y = GetFloat(v);
                    setter(t, a);
                }
            );

            actions.Add
            (
                path + "/xy",
                (t, v) =>
                {
                    var a = getter(t);
                    a.x = v.x;
                    a.y = v.y;
                    setter(t, a);
                }
            );
        }

        /// <summary>
        /// Registers /x, /y, /z and /xyz; for example /y with a value of (5,0,0,0) sets y to 5,
        /// because single components always come from value.x.
        /// </summary>
        static void AddVector3Action(string path, Func<TELVIRIXAnimatorCurve, Vector3> getter,
            Action<TELVIRIXAnimatorCurve, Vector3> setter)
        {
            actions.Add
            (
                path + "/x",
                (t, v) =>
                {
                    var a = getter(t);
                    a.x = GetFloat(v);
                    setter(t, a);
                }
            );

            actions.Add
            (
                path + "/y",
                (t, v) =>
                {
                    var a = getter(t);
                    a.y = GetFloat(v);
                    setter(t, a);
                }
            );

            actions.Add
            (
                path + "/z",
                (t, v) =>
                {
                    var a = getter(t);
                    a.z = GetFloat(v);
                    setter(t, a);
                }
            );

            actions.Add
            (
                path + "/xyz",
                (t, v) =>
                {
                    var a = getter(t);
                    a.x = v.x;
                    a.y = v.y;
                    a.z = v.z;
                    setter(t, a);
                }
            );
        }

        /// <summary>
        /// Registers each channel alone plus rgb, rgba and the pairs rg, gb and rb; each pair takes
        /// its two channels from value.x and value.y in the order written.
        /// </summary>
        static void AddColorAction(string path, Func<TELVIRIXAnimatorCurve, Color> getter,
            Action<TELVIRIXAnimatorCurve, Color> setter)
        {
            actions.Add
            (
                path + "/r",
                (t, v) =>
                {
                    var a = getter(t);
                    a.r = GetFloat(v);
                    setter(t, a);
                }
            );

            actions.Add
            (
                path + "/g",
                (t, v) =>
                {
                    var a = getter(t);
                    a.g = GetFloat(v);
                    setter(t, a);
                }
            );

            actions.Add
            (
                path + "/b",
                (t, v) =>
                {
                    var a = getter(t);
                    a.b = GetFloat(v);
                    setter(t, a);
                }
            );

            actions.Add
            (
                path + "/a",
                (t, v) =>
                {
                    var a = getter(t);
                    a.a = GetFloat(v);
                    setter(t, a);
                }
            );

            actions.Add
            (
                path + "/rgb",
                (t, v) =>
                {
                    var a = getter(t);
                    a.r = v.x;
                    a.g = v.y;
                    a.b = v.z;
                    setter(t, a);
                }
            );

            actions.Add
            (
                path + "/rgba",
                (t, v) =>
                {
                    var a = getter(t);
                    a.r = v.x;
                    a.g = v.y;
                    a.b = v.z;
                    a.a = v.w;
                    setter(t, a);
                }
            );

            actions.Add
            (
                path + "/rg",
                (t, v) =>
                {
                    var a = getter(t);
                    a.r = v.x;
                    a.g = v.y;
                    setter(t, a);
                }
            );

            // Here value.x goes to green and value.y to blue, not value.y and value.z.
            actions.Add
            (
                path + "/gb",
                (t, v) =>
                {
                    var a = getter(t);
                    a.g = v.x;
                    a.b = v.y;
                    setter(t, a);
                }
            );

            actions.Add
            (
                path + "/rb",
                (t, v) =>
                {
                    var a = getter(t);
                    a.r = v.x;
                    a.b = v.y;
                    setter(t, a);
                }
            );
        }

        /// <summary>
        /// Time of the curve's last key, or 1 for a curve with no keys; it is computed once and
        /// cached, so ClearCache must be called after editing the keys.
        /// </summary>
        float animationCurveDuration => m_animationCurveDuration ?? (float)(m_animationCurveDuration = curve.length > 0 ? curve.keys[curve.length-1].time: 1f);

        /// <summary>
        /// Scalar properties use this to read the x component.
        /// </summary>
        static float GetFloat(Vector4 v)
        {
            return v.x;
        }

        public void ClearCache()
        {
            this.m_animationCurveDuration = null;
        }
        
        /// <summary>
        /// Progress is (time - startTime) / duration, scaled by the last key time. For example,
        /// time 1.5, start 0.5, duration 2 and last key 1 evaluate the curve at 0.5; a linear
        /// 0-to-1 curve then gives the value halfway between startValue and endValue.
        /// </summary>
        public void Update(float time)
        {
            if (owner == null) return;
            // Gives each setting a link back to this curve before it is read below.
            RefreshProp(ref startTime);
            RefreshProp(ref startValue);
            RefreshProp(ref endValue);
            RefreshProp(ref duration);
            // Skips the write when the time has not changed, so repeated updates at the same time
            // leave components untouched.
            if (lastTime != time)
            {
                // The 0.0001 floor keeps a zero or negative duration from dividing by zero;
                // progress then jumps to the end almost at once.
                var _duration = Mathf.Max(duration, 0.0001f);
                // Vector4.Lerp clamps the eased factor to 0..1, so results stay within the
                // start-to-end range even where the curve overshoots.
                var value =  Vector4.Lerp(startValue, endValue, curve.Evaluate(((time - (float)this.startTime) / _duration) * animationCurveDuration));
                // An unknown propertyName finds no action, and the null-conditional call writes
                // nothing.
                actions.TryGetValue(propertyName)?.Invoke(this, value);
                lastTime = time;
            }
            
        }

        void RefreshProp(ref TELVIRIXAnimatorCurveProperty prop) => prop.curve = this;

        /// <summary>
        /// Child count recorded at the last child-cache rebuild; one counter serves all four child
        /// caches.
        /// </summary>
        private int lastChildCount;

        /// <summary>
        /// Goes through the clip to its animator's transform, so owner must be set, which is why
        /// Update returns early without it.
        /// </summary>
        public Transform transform => owner.transform;

        internal TELVIRIXAnimator[] childAnims
        {
            get
            {
                this.TryRefreshChildrenCache(ref m_childAnims);
                return m_childAnims;
            }
        }
        TELVIRIXAnimator[] m_childAnims;


        internal CanvasRenderer[] childCanvasRenderers
        {
            get
            {
                this.TryRefreshChildrenCache(ref m_childCanvasRenderers);
                return m_childCanvasRenderers;
            }
        }
        CanvasRenderer[] m_childCanvasRenderers;

        internal SpriteRenderer[] childSpriteRenderers
        {
            get
            {
                this.TryRefreshChildrenCache(ref m_childSpriteRenderers);
                return m_childSpriteRenderers;
            }
        }
        SpriteRenderer[] m_childSpriteRenderers;

        internal Transform[] children
        {
            get
            {
                this.TryRefreshChildrenCache(ref m_children);
                return m_children;
            }
        }
        Transform[] m_children;

        /// <summary>
        /// Each component getter uses Unity's object truth test, so a missing or destroyed
        /// component leads to a new GetComponent on the next access instead of staying cached.
        /// </summary>
        internal CanvasGroup canvasGroup =>
            m_canvasGroup ? m_canvasGroup : (m_canvasGroup = transform?.GetComponent<CanvasGroup>());

        CanvasGroup m_canvasGroup;

        internal SpriteRenderer sr =>
            m_sr ? m_sr : (m_sr = transform?.GetComponent<SpriteRenderer>());

        SpriteRenderer m_sr;
        
        internal CanvasRenderer canvasRenderer =>
            m_canvasRenderer ? m_canvasRenderer : (m_canvasRenderer = transform?.GetComponent<CanvasRenderer>());

        CanvasRenderer m_canvasRenderer;
        
        internal Renderer ren =>
            m_ren ? m_ren : (m_ren = transform?.GetComponent<Renderer>());

        Renderer  m_ren;
        
        internal RectTransform rectTransform =>
            m_rectTransform ? m_rectTransform : (m_rectTransform = transform?.GetComponent<RectTransform>());

        RectTransform m_rectTransform;
        
        internal ParticleSystem ps =>
            m_ps ? m_ps : (m_ps = transform?.GetComponent<ParticleSystem>());

        ParticleSystem m_ps;
        
        
        internal Light lit =>
            m_lit ? m_lit : (m_lit = transform?.GetComponent<Light>());

        Light m_lit;
        
        /// <summary>
        /// Rebuilds the given array only when the child count differs from the recorded one; the
        /// count starts at 0, so with no children the array is never built and stays null, which
        /// the null-conditional calls in the children actions absorb.
        /// </summary>
        void TryRefreshChildrenCache<T>(ref T[] field)
            where T : Component
        {
            var a = transform;
            if (lastChildCount == a.childCount) return;
            // Keeps only the children returned by GetChildren that carry a T component.
            field = a.GetChildren()
                     .Select(x => x.GetComponent<T>())
                     .Where(x => x != null)
                     .ToArray();
            lastChildCount = a.childCount;
        }
        
        /// <summary>
        /// Serialized data version, read and raised by the upgrade steps in OnAfterDeserialize.
        /// </summary>
        [HideInInspector] public int version;
        /// <summary>
        /// Cache behind animationCurveDuration; null means it has not been computed yet.
        /// </summary>
        private float? m_animationCurveDuration;

        internal Vector3 EvaluateMoveAlongPath(float t)
        {
            // Vector3.Lerp clamps t, so values outside 0..1 stop at the end points.
            return Vector3.Lerp(moveAlongPathBinding.start.position, moveAlongPathBinding.end.position, t);
        }

        public void OnBeforeSerialize()
        {
        }

        /// <summary>
        /// Steps run in order and each raises version, so data saved at version 0 passes through
        /// both renames in one load and ends at version 2.
        /// </summary>
        public void OnAfterDeserialize()
        {
            // version 0

            Upgrade
            (
                0, () =>
                {
                    if (this.propertyName == "children/time")
                    {
                        this.propertyName = "children/Animator/time";
                    }
                }
            );

            Upgrade(1, () =>
            {
                if(this.propertyName == "children/active")
                {
                    this.propertyName = "children/GameObject/active";
                }
            });
        }

        /// <summary>
        /// Runs the step only when the stored version matches, which keeps each rename from running
        /// twice.
        /// </summary>
        void Upgrade(int versionToUpgrade, Action action)
        {
            if (version == versionToUpgrade)
            {
                action();
                version++;
            }
        }
    }
}
