// Stand-in for the Unity engine: AudioSource, AudioClip, AudioListener, filters, AudioType and UnityEngine.Audio mixers; nothing sounds, play state follows Time.time.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioType { MPEG = 13, OGGVORBIS = 14, WAV = 20 }

    public class AudioClip : Object
    {
        /// <summary>Blank placeholder: one second of silence.</summary>
        internal AudioClip() { }
        public float length { get; internal set; } = 1f;
    }

    public class AudioListener : Behaviour { }

    public class AudioDistortionFilter : Behaviour { }

    public class AudioSource : Behaviour
    {
        bool playing, paused;
        float start, pausedAt; // Time.time of the clip's zero; the clip time when paused

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public float spatialBlend { get; set; }
        public float minDistance { get; set; } = 1f;
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        float elapsed => paused ? pausedAt : Time.time - start;

        /// <summary>True after Play until the clip's length has passed (never ends when looping); false when paused.</summary>
        public bool isPlaying => playing && !paused && clip != null && (loop || elapsed < clip.length);

        public float time
        {
            get
            {
                if (!playing || clip == null || clip.length <= 0) return 0f;
                return loop ? elapsed % clip.length : Mathf.Min(elapsed, clip.length);
            }
            set { if (paused) pausedAt = value; else start = Time.time - value; }
        }

        public void Play() { playing = true; paused = false; start = Time.time; }
        public void Stop() { playing = paused = false; }
        public void Pause() { if (playing && !paused) { pausedAt = elapsed; paused = true; } }
        public void UnPause() { if (paused) { paused = false; start = Time.time - pausedAt; } }

        /// <summary>Silence.</summary>
        public void GetOutputData(float[] samples, int channel) => System.Array.Clear(samples, 0, samples.Length);
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();
        readonly Dictionary<string, AudioMixerGroup> groups = new Dictionary<string, AudioMixerGroup>();
        readonly Dictionary<string, AudioMixerSnapshot> snapshots = new Dictionary<string, AudioMixerSnapshot>();

        internal AudioMixer() { }

        /// <summary>
        /// Unity returns false for a name that is not an exposed parameter; here every name is
        /// accepted, and GetFloat finds only values set here before.
        /// </summary>
        public bool SetFloat(string name, float value) { values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);

        /// <summary>One group per name, made on first request.</summary>
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            if (!groups.TryGetValue(subPath, out var g)) groups[subPath] = g = new AudioMixerGroup { name = subPath, audioMixer = this };
            return new[] { g };
        }

        /// <summary>
        /// Unity gives null for an unknown snapshot name; here one is made on first request.
        /// </summary>
        public AudioMixerSnapshot FindSnapshot(string name)
        {
            if (!snapshots.TryGetValue(name, out var s)) snapshots[name] = s = new AudioMixerSnapshot { name = name, audioMixer = this };
            return s;
        }

        /// <summary>
        /// Does nothing, where Unity blends the mixer towards the weighted snapshots.
        /// </summary>
        public void TransitionToSnapshots(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach) { }
    }

    public class AudioMixerGroup : Object
    {
        internal AudioMixerGroup() { }
        public AudioMixer audioMixer { get; internal set; }
    }

    public class AudioMixerSnapshot : Object
    {
        internal AudioMixerSnapshot() { }
        public AudioMixer audioMixer { get; internal set; }
    }
}
