/*
 * Component that owns a list of clips and plays the one picked by currentClipIndex. Enabling it
 * gives every clip a link back to this component and, by default, restarts the first clip; each
 * LateUpdate then advances the picked clip. The duration, paused and time properties forward to
 * that clip, falling back to 0, true and 0 when there is none.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace GameCore
{
    public class TELVIRIXAnimator : MonoBehaviour
    {
        public List<TELVIRIXAnimationClip> clips;
        [HideInInspector] public int currentClipIndex;
        public bool playbackOnEnable;

        public TELVIRIXAnimationClip currentClip => clips.Elem(currentClipIndex);

        public TELVIRIXAnimationClip GetClip(string clipId)
        {
            return  clips.Find(x => x.id == clipId);
        }
        
        public int GetClipIndex(string clipId)
        {
            return clips.FindIndex(x => x.id == clipId);
        }

        public TELVIRIXAnimator()
        {
            this.clips = new List<TELVIRIXAnimationClip>() {new TELVIRIXAnimationClip()};
            this.playbackOnEnable = true;
        }

        public float duration => currentClip?.duration ?? 0;

        public bool paused
        {
            get => currentClip?.paused ?? true;
            set
            {
                if (currentClip != null) currentClip.paused =
                    value;
            }
        }

        public float time                                  
        {
            get => currentClip?.time ?? 0;
            set
            {
                if (currentClip != null) currentClip.time =
                    value;
            }
        }

        public void PlaybackFirstClip()
        {
            this.currentClipIndex = 0;
            this.Playback();
        }
        public void Playback(string clipId)
        {
            // FindIndex yields -1 for an unknown id and that value is stored as the index;
            // Playback() then does nothing if currentClip comes back null.
            this.currentClipIndex = GetClipIndex(clipId);
            this.Playback();
        }

        public void Play(string clipId)
        {
            // Unlike Playback, this leaves an already selected clip running instead of rewinding
            // it to time 0.
            if (currentClip?.id == clipId) return;
            Playback(clipId);
        }

        public void Playback()
        {
            if (currentClip == null) return;
            this.currentClip.owner = this;
            this.currentClip.Playback();
        }

        void OnEnable()
        {
            // Clip owners are not serialized, so they are relinked here before anything plays.
            clips.Foreach
            (
                x =>
                {
                    if (x != null) x.owner = this;
                }
            );
            if (playbackOnEnable) PlaybackFirstClip();
        }

        void LateUpdate()
        {
            if (currentClip == null) return;
            // LateUpdate runs after all Update calls of the frame, so the curves write their
            // values last.
            this.currentClip.owner = this;
            this.currentClip.Update();
        }
    }
}
