// Stand-in for the Unity engine: Animator, Animation, AnimationClip, RuntimeAnimatorController, AnimatorControllerParameter; nothing moves, the playing state and parameters are kept.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        /// <summary>Blank placeholder: one second long.</summary>
        public AnimationClip() { }
        public float length { get; set; } = 1f; // stand-in: settable so data can give the length
    }

    public class AnimatorControllerParameter
    {
        public string name { get; set; }
    }

    /// <summary>The controller's states are its clips, by name.</summary>
    public class RuntimeAnimatorController : Object
    {
        internal RuntimeAnimatorController() { }
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0]; // stand-in: settable so data can list the clips
        public AnimatorControllerParameter[] parameters { get; set; } = new AnimatorControllerParameter[0]; // stand-in
    }

    public class Animator : Behaviour
    {
        [System.NonSerialized] readonly Dictionary<int, float> values = new Dictionary<int, float>(); // bools and triggers as 0/1; a clone starts afresh

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public AnimatorControllerParameter[] parameters => runtimeAnimatorController?.parameters ?? new AnimatorControllerParameter[0];
        public int playingStateHash { get; private set; } // stand-in
        public float playingSince { get; private set; } // stand-in: Time.time when the state started

        /// <summary>CRC-32 of the name, as Unity hashes it.</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (var b in System.Text.Encoding.UTF8.GetBytes(name))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? crc >> 1 ^ 0xEDB88320 : crc >> 1;
            }
            return (int)~crc;
        }

        public bool HasState(int layerIndex, int stateID) =>
            runtimeAnimatorController != null && System.Array.Exists(runtimeAnimatorController.animationClips, c => StringToHash(c.name) == stateID);

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => Play(StringToHash(stateName), layer, normalizedTime);
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            playingStateHash = stateNameHash;
            playingSince = Time.time;
        }

        public void SetTrigger(string name) => values[StringToHash(name)] = 1f;
        public void ResetTrigger(string name) => values[StringToHash(name)] = 0f;
        public void SetBool(int id, bool value) => values[id] = value ? 1f : 0f;
        public void SetFloat(int id, float value) => values[id] = value;
    }

    public class Animation : Behaviour
    {
        AnimationClip playing;
        float playingSince;

        public AnimationClip clip { get; set; }
        /// <summary>Until the playing clip's length has passed.</summary>
        public bool isPlaying => playing != null && Time.time - playingSince < playing.length;

        public AnimationClip GetClip(string name) => clip != null && clip.name == name ? clip : null;

        public bool Play(string animation)
        {
            playing = GetClip(animation);
            playingSince = Time.time;
            return playing != null;
        }
    }
}
