/*
 * Plays a list of sprite frames over time and reports the current frame to callbacks. Update
 * advances time and maps it into the animation's length, wrapping when looping and clamping
 * otherwise. It then picks the first frame whose cumulative end time reaches that point.
 * processFrame runs on every update, while invokeFrameCommand runs once per parsed command only
 * when the frame changes. A cached start index and start time let each search resume where the
 * last one stopped, until time moves backward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace GameCore
{
    [Serializable]
    public class SpriteAnimationFrame
    {
        public UnityEngine.Sprite sprite;
        public string code;
        private List<Command> m_commands;
        /// <summary>
        /// Parsed from code on first access and cached, so later changes to code are not reparsed.
        /// </summary>
        public List<Command> commands { get { return m_commands ?? (m_commands = Command.ParseMultiple(code)); } }
        public float duration = 0.1f;
    }

    [System.Serializable]
    public class SpriteAnimation
    {
        public SpriteAnimationFrame currentFrame { get; private set; }
        public UnityEngine.Sprite currentFrameSprite { get { return currentFrame == null ? null : currentFrame.sprite; } }
        public string name = "Default";
        public List<SpriteAnimationFrame> frames = new List<SpriteAnimationFrame>();
        float m_duration;
        public bool loop = true;
        public float time
        {
            get;
            set;
        }
        public float duration
        {
            get
            {
                // Computed lazily while not yet positive; editing frames directly needs a
                // RefreshDuration call, or the cached sum goes stale.
                if (m_duration <= 0)
                {
                    RefreshDuration();
                }
                return m_duration;
            }
        }
        public float normalizedTime { get { return time % duration / duration; } }
        public System.Action<SpriteAnimationFrame> processFrame;
        public System.Action<SpriteAnimationFrame, Command> invokeFrameCommand;
        public float GetDuration()
        {
            return duration;
        }

        public void SetFrames(IList<SpriteAnimationFrame> frames)
        {
            // Null entries are dropped, and the total duration is recomputed to match.
            this.frames = frames.Where(x => x != null).ToList();
            RefreshDuration();
        }

        public void RefreshDuration()
        {
            m_duration = (frames != null) ? frames.Sum(x => x.duration) : 0;
        }

        public SpriteAnimation Clone()
        {
            // The clone refers to the same frames list and copies no callbacks, current frame or
            // search cache.
            return new SpriteAnimation()
            {
                name = name,
                frames = frames,
                loop = loop,
                time = time
            };
        }

        public void Reset()
        {
            time = 0;
            // Clearing the current frame makes the next Update treat its frame as new and fire its
            // commands again.
            currentFrame = null;
            ClearCache();
        }

        public void Update(float deltaTime)
        {
            if (frames == null || frames.Count == 0) return;
            time += deltaTime;
            var t = UnityEngine.Mathf.Repeat(time, duration);
            if (!loop)
            {
                t = UnityEngine.Mathf.Clamp(time, 0, duration);
            }
            // A smaller time than on the last update means a wrap or reset, so the search restarts
            // at frame 0.
            if (t < lastTimeInAnim)
            {
                ClearCache();
            }
            var end = frameEndTimeCache;
            for (int i = frameIndexCache; i < frames.Count; i++)
            {
                var frame = frames[i];
                end += frame.duration;
                // With durations 0.1, 0.2 and 0.1 and t at 0.25, the ends run 0.1 and then 0.3, so
                // frame 1 is chosen and the cache keeps index 1 with start 0.1; a later t of 0.35
                // resumes there and reaches frame 2 at end 0.4.
                if (end >= t)
                {
                    var prevFrame = currentFrame;
                    currentFrame = frame;
                    if (processFrame != null)
                    {
                        processFrame(frame);
                    }
                    // Commands fire only on a frame change, so a single-frame loop fires them once
                    // until Reset.
                    if (currentFrame != prevFrame)
                    {
                        InvokeCommands(frame);
                    }
                    frameEndTimeCache = end - frame.duration;
                    frameIndexCache = i;
                    break;
                }
            }
            lastTimeInAnim = t;
        }

        #region Command caches
        float frameEndTimeCache;
        int frameIndexCache;
        float lastTimeInAnim;
        #endregion

        void ClearCache()
        {
            frameEndTimeCache = 0;
            frameIndexCache = 0;
        }

        void InvokeCommands(SpriteAnimationFrame frame)
        {
            if (invokeFrameCommand == null) return;
            if (frame.commands != null)
            for (int i = 0; i < frame.commands.Count; i++)
            {
                var command = frame.commands[i];
                invokeFrameCommand(frame, command);
            }
        }

        int lastPlaySoundTime;
    }
}
