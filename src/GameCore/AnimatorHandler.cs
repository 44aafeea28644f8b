/*
 * Drives whichever of a Unity Animator and a SpriteAnimator are found among the children, sending
 * each play call to both when both exist and preferring the Animator for lookups. Callers register
 * per-name handlers: a parameter callback that runs every frame, or a state condition whose first
 * true result in registration order plays that state. The component disables itself in Awake and
 * turns on only once a handler is registered, so Update costs nothing until then.
 * StopHandlingForDuration and PlaybackExclusively set a time before which Update skips all
 * handlers.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.Serialization;

namespace GameCore
{
    public class AnimatorHandler : MonoBehaviour
    {
        /// <summary>
        /// One entry per target name; SetHandler reuses the entry for a name, so one name can carry
        /// both a parameter callback and a state condition.
        /// </summary>
        [Serializable]
        public class Handler
        {
            public string name;
            public int nameHash;
            internal Action<Handler> updateParameter;
            internal Func<bool> condition;
            internal AnimatorHandler manager;

            public Animator animator => manager.animator;
            public SpriteAnimator spriteAnimator => manager.spriteAnimator;
        }

        /// <summary>
        /// Update checks this to decide whether there is any animator to drive; the Animator is
        /// chosen when present, otherwise the SpriteAnimator.
        /// </summary>
        private Component animComp => (Component)animator ?? spriteAnimator;
        public Animator animator { get; set; }
        public SpriteAnimator spriteAnimator { get; set; }
        List<Handler> handlers = new List<Handler>();
        /// <summary>
        /// Time.time before which Update skips both handler loops; it starts at 0, so handling runs
        /// as soon as the component is enabled.
        /// </summary>
        private float stopHandlingEndTime;

        void Awake()
        {
            animator = GetComponentInChildren<Animator>();
            spriteAnimator = GetComponentInChildren<SpriteAnimator>();

            // Starts disabled so Update does not run until SetParameterHandler or SetStateHandler
            // enables it.
            enabled = false;
        }

        public void ResetTrigger(string name)
        {
            // Only resets triggers that the controller actually declares.
            if (animator.HasParameter(name))
                animator.ResetTrigger(name);
        }

        public void SetTrigger(string name)
        {
            animator.SetTriggerIfExists(name);
        }

        public bool HasState(string name)
        {
            // With an Animator present, the SpriteAnimator is never consulted.
            if (animator) return animator.HasState(name);
            if (spriteAnimator)
            {
                // 这里可以判断 SpriteAnimator
                return spriteAnimator.FindAnimation(name) != null;
            }
            return false;
        }

        public bool HasParameter(string name)
        {
            return animator.HasParameter(name);
        }

        public void Play(string name)
        {
            // Both animators may play the same name; the Animator plays it only if it has that
            // state, while the SpriteAnimator is always asked.
            if (animator && HasState(name))
                animator.Play(name);

            if (spriteAnimator)
                spriteAnimator.Play(name);
        }

        public float GetDuration(string animName)
        {
            // 尝试 Animator
            AnimationClip clip = null;
            if (animator)
            {
                // Matches by substring and takes the first clip in the controller's list, so "Run"
                // also matches a clip named "RunFast".
                clip = animator.runtimeAnimatorController.animationClips.Find(x => x.name.Contains(animName));
            }

            float duration = clip ? clip.length : 0f;
            // A missing or zero-length clip falls through to the SpriteAnimator; e.g. no Animator
            // clip and a sprite animation of 0.5 gives 0.5, and neither gives 0.
            if (duration == 0)
            {
                var anim = !spriteAnimator ? null : spriteAnimator.FindAnimation(animName);
                duration = anim == null ? 0 : anim.duration;
            }
            return duration;
        }

        public void PlaybackExclusively(string name)
        {
            if (spriteAnimator)
            {
                // Holds off handler-driven state changes until the sprite animation has run its
                // length; an unknown name adds 0, so handling is not paused.
                this.stopHandlingEndTime = Time.time + (spriteAnimator.FindAnimation(name)?.GetDuration() ?? 0);
                spriteAnimator.Playback(name);
            }

            // Layer 0 at normalized time 0 restarts the state from its beginning even if it is
            // already playing.
            if (animator && HasState(name))
                animator.Play(name, 0, 0f);
        }

        public void Playback(string name)
        {
            if (spriteAnimator)
                spriteAnimator.Playback(name);

            if (animator && HasState(name))
                animator.Play(name, 0, 0f);
        }

        public void SetParameterHandler(string parameterName, Action<Handler> updateParameter)
        {
            // Parameter handlers need the Animator to declare the parameter, unlike state
            // handlers, which also accept SpriteAnimator states through HasState.
            if (!animator.HasParameter(parameterName)) return;

            var handler = SetHandler(parameterName);
            handler.updateParameter = updateParameter;

            enabled = true;
        }

        public void SetStateHandler(string stateName, Func<bool> condition)
        {
            if (!HasState(stateName)) return;

            var handler = SetHandler(stateName);
            handler.condition = condition;

            enabled = true;
        }

        private Handler SetHandler(string targetName)
        {
            var handler = handlers.FindOrAdd(x => x.name == targetName);
            handler.name = targetName;
            handler.manager = this;
            // The hash is computed once here so Update can play the state by integer each frame.
            handler.nameHash = Animator.StringToHash(targetName);
            return handler;
        }

        public void StopHandlingForDuration(float duration)
        {
            this.stopHandlingEndTime = Time.time + duration;
        }

        public void Update()
        {
            // While the pause is active, neither parameter callbacks nor state conditions run.
            if (Time.time < this.stopHandlingEndTime)
                return;

            // Nothing runs when there is no animator or its object is inactive in the hierarchy.
            if (!animComp || !animComp.gameObject.activeInHierarchy)
                return;

            for (int i = 0; i < handlers.Count; i++)
            {
                var handler = handlers[i];
                if (handler.updateParameter != null)
                {
                    // The callback gets its own Handler, through which it reaches the animators
                    // and the cached hash.
                    handler.updateParameter(handler);
                }
            }

            // Only the first handler whose condition is true, in registration order, plays; later
            // conditions are not evaluated that frame, and the state is played again each frame
            // the condition holds.
            for (int i = 0; i < handlers.Count; i++)
            {
                var handler = handlers[i];
                if (handler.condition != null && handler.condition())
                {
                    if (animator)
                        animator.Play(handler.nameHash);

                    if (spriteAnimator)
                        spriteAnimator.Play(handler.name);
                    break;
                }
            }
        }
    }
}
