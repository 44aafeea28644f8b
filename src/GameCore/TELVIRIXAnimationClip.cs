/*
 * Holds a list of property curves and a running time. Each frame advance adds the scaled frame
 * delta to the time and passes that absolute time to every non-null curve. Before that call it
 * sets itself as the curve's owner, because that link is not serialized. Nothing is applied until
 * an owner animator is set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameCore
{
    [Serializable]
    public class TELVIRIXAnimationClip
    {
        public TELVIRIXAnimator owner { get; internal set; }
        public string id;
        public List<TELVIRIXAnimatorCurve> curves;
        public float duration;
        public float time;
        public bool paused;

        public Transform transform => owner.transform;

        public TELVIRIXAnimationClip()
        {
            this.curves = new List<TELVIRIXAnimatorCurve>() { new TELVIRIXAnimatorCurve() };
            this.duration = 1f;
        }

        public void Playback()
        {
            this.time = 0;
            this.paused = false;
            this.Update(this.time);
        }

        public void Update()
        {
            if (paused) return;
            // Time.deltaTime is scaled frame time, so a time scale of zero also holds the clip
            // still.
            this.time += Time.deltaTime;
            this.Update(this.time);
        }

        public void Update(float time)
        {
            if (!owner) return;
            if (curves == null) return;
            for (int i = 0; i < curves.Count; i++)
            {
                var curve = curves[i];
                if (curve == null) continue;
                curve.owner = this;
                curve.Update(time);
            }
        }
    }
}
