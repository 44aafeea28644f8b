/*
 * Plays music on one looping source and sound effects on pooled sources, one per clip, and routes
 * both through an AudioMixer loaded from Resources whose group volumes follow volumes stored in
 * PlayerPrefs. The main property creates the manager on first use. Awake builds the sources and
 * listener before applying the mixer, because SetMixer writes to them. Each frame the listener
 * follows the main camera, and music time is tied to game time when timeScale isn't 1. Every 360
 * frames, sources that have stopped playing are recycled and dropped from the map.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.Audio;

namespace GameCore
{
	public class AudioManager : MonoBehaviour
	{
		private static AudioManager m_main;

		public static AudioManager main
		{
			get
			{
				if (!m_main)
				{
					// Also recreates the manager after the previous one is destroyed, since
					// Unity's null check then fails.
					m_main = GameObjectExtension.CreateChildGameObject<AudioManager>(null, null);
				}

				return m_main;
			}
		}

		/// <summary>
		/// Mixer volumes are in decibels: 0 dB is full level and -40 dB is the bottom of the slider
		/// range.
		/// </summary>
		const float normalMixerVolume = 0f;
		const float silenceMixerVolume = -40f;

		public float musicVolume
		{
			get
			{
				return PlayerPrefs.GetFloat("musicVolume", 1f);
			}
			set
			{
				PlayerPrefs.SetFloat("musicVolume", value);
				SetMixerVolume(false, value);
			}
		}

		public float soundVolume
		{
			get
			{
				return PlayerPrefs.GetFloat("soundVolume", 1f);
			}
			set
			{
				PlayerPrefs.SetFloat("soundVolume", value);
				SetMixerVolume(true, value);
			}
		}

		void SetMixerVolume(bool isSound, float percent)
		{
			// Mathf.Lerp clamps percent to 0..1, so 0.5 maps to -20 dB.
			var v = Mathf.Lerp(silenceMixerVolume, normalMixerVolume, percent);
			// Zero goes well below the -40 floor so the group is muted.
			if (percent <= 0)
			{
				v = -100f;
			}

			// Without a mixer only the PlayerPrefs value changes; SetMixer applies it once a mixer
			// is set.
			if (mixer)
			{
				mixer.SetFloat(isSound ? "SoundVolume" : "MusicVolume", v);
			}
		}

		public AudioMixer mixer { get; private set; }
		public AudioSource musicSource { get; private set; }

		AudioSource soundSourcePrefab;
		AudioListener audioListener;

		/// <summary>
		/// One source per clip, so playing a clip again restarts its source rather than layering a
		/// second copy.
		/// </summary>
		Dictionary<AudioClip, AudioSource> playingSounds = new Dictionary<AudioClip, AudioSource>();

		/// <summary>
		/// Reused by GetAmplitude, so its length sets how many output samples are averaged.
		/// </summary>
		float[] samples = new float[64];

		private void Awake()
		{
			soundSourcePrefab = new GameObject("SoundPrefab").AddComponent<AudioSource>();
			soundSourcePrefab.minDistance = 10f;

			soundSourcePrefab.transform.parent = transform;

			musicSource = new GameObject("Music").AddComponent<AudioSource>();
			// Added disabled; nothing in this class enables it.
			musicSource.AddComponent<AudioDistortionFilter>().enabled = false;
			musicSource.loop = true;
			musicSource.transform.parent = transform;

			audioListener = this.CreateChildGameObject<AudioListener>(null);

			ResetMixer();
		}

		public void ResetMixer()
		{
			var mixer = Resources.Load<AudioMixer>("AudioMixer");
			SetMixer(mixer);
		}

		public void SetMixer(AudioMixer mixer)
		{
			this.mixer = mixer;

			if (mixer)
			{
				// FirstOrDefault gives a null group if the mixer has no "Sound" group, and sounds
				// already playing are moved to the new group.
				soundSourcePrefab.outputAudioMixerGroup = mixer.FindMatchingGroups("Sound").FirstOrDefault();

				playingSounds.Values.Foreach(x =>
				{
					if (x)
					{
						x.outputAudioMixerGroup = soundSourcePrefab.outputAudioMixerGroup;
					}
				});

				musicSource.outputAudioMixerGroup = mixer.FindMatchingGroups("Music").FirstOrDefault();
			}

			// Reapplies the stored volumes to the newly set mixer.
			SetMixerVolume(false, musicVolume);
			SetMixerVolume(true, soundVolume);
		}

		AudioMixerSnapshot currentSnapshot;

		public void TransitionToSnapshot(string id, float duration)
		{
			// On the first call both entries are the target snapshot; later calls blend from the
			// previous one, and weights 0 and 1 move fully to the new one over duration. A mixer
			// must be set.
			var lastSnapshot = currentSnapshot ?? mixer.FindSnapshot(id);
			currentSnapshot = mixer.FindSnapshot(id);
			var snapshots = new AudioMixerSnapshot[] { lastSnapshot, currentSnapshot };

			var weights = new float[] { 0f, 1f };

			mixer.TransitionToSnapshots(snapshots, weights, duration);
		}

		public static void RegisterSoundSource(AudioSource source)
		{
			if (!source) return;

			// Reading main creates the manager if it doesn't exist yet.
			source.outputAudioMixerGroup = main.soundSourcePrefab.outputAudioMixerGroup;
		}

		Camera mainCam;

		void Start()
		{
		}

		void Update()
		{
			if (!mainCam)
			{
				mainCam = Camera.main;
			}

			if (mainCam)
			{
				audioListener.transform.position = mainCam.transform.position;
			}

			#region adjust music play time
			if (musicSource.clip)
			{
				if (Time.timeScale != 1)
				{
					// Time.time is scaled time, so the position follows game time since PlayMusic,
					// wrapped by clip length: started at 10, now 75, clip 60 gives 5.
					musicSource.time = Mathf.Repeat(Time.time - musicPlayTime, musicSource.clip.length);
				}
				
				lastMusicTime = musicSource.time;
			}
			#endregion

			#region recycle finished sounds
			// 360 frames is about six seconds at the default 60 fps.
			if ((Time.frameCount % 360) == 0)
			{
				playingSounds.RemoveAll(x =>
				{
					var removed = x.Value && !x.Value.isPlaying;
					
					if (removed)
					{
						x.Value.Recycle();	
					} 
					
					return removed;
				});
			}
			#endregion
		}

		public bool isMusicPlaying
		{
			get
			{
				return musicSource.isPlaying;
			}
		}

		public AudioClip currentMusicClip
		{
			get
			{
				return musicSource.clip;
			}
		}

		AudioClip lastMusicClip;
		float lastMusicTime;

		float musicPlayTime;

		/// <summary>
		/// 잠시 들려주기 위해 바로 재생
		/// </summary>
		public void PlaybackMusic(AudioClip clip, bool loop = true)
		{
			// Always restarts from 0, even when the same clip is already playing.
			PlayMusic(clip, loop, 0f);
		}

		/// <summary>
		/// 볼륨 원복
		/// </summary>
		public void PlayMusic(AudioClip clip, bool loop = true)
		{
			musicSource.loop = loop;
			musicSource.volume = 1f;

			// The same clip only refreshes loop and volume and keeps playing from where it is.
			if (lastMusicClip == clip) return;

			PlayMusic(clip, loop, 0f);
		}

		Coroutine fadeMusicCoroutine;

		void PlayMusic(AudioClip clip, bool loop, float time)
		{
			// Cancels a running fade so it won't keep overwriting the volume set below.
			fadeMusicCoroutine.Stop(this);

			musicPlayTime = Time.time;

			musicSource.loop = loop;
			musicSource.volume = 1f;
			musicSource.clip = clip;
			musicSource.Play();
			musicSource.time = time;
			lastMusicClip = clip;
		}

		public void StopMusic()
		{
			musicSource.clip = null;
			musicSource.Stop();
			lastMusicClip = null;
		}

		void FadeMusic(float startValue, float destValue, float duration, System.Action onFinish = null)
		{
			fadeMusicCoroutine.Stop(this);

			// Uses unscaled time so fades still run when timeScale is 0.
			fadeMusicCoroutine = this.StartAnimateFloat(startValue, destValue, duration, () => Time.unscaledDeltaTime, (v) => musicSource.volume = v, onFinish);
		}

		public void FadeInMusic(AudioClip clip, bool loop = true, float duration = 2f)
		{
			// PlayMusic sets volume 1 and the fade then restarts from 0, even if the clip was
			// already playing.
			PlayMusic(clip, loop);
			FadeMusic(0f, 1f, duration);
		}

		public void FadeOutMusic(float duration = 2f)
		{
			// StopMusic clears lastMusicClip, so a later PlayMusic with the same clip starts it
			// again.
			FadeMusic(1f, 0f, duration, StopMusic);
		}

		public void FadeResumeMusic(float duration = 2f)
		{
			ResumeMusic();
			FadeMusic(0f, 1f, duration);
		}

		public void FadePauseMusic(float duration = 2f)
		{
			FadeMusic(1f, 0f, duration, PauseMusic);
		}

		public void PauseMusic()
		{
			musicSource.Pause();
		}

		public void ResumeMusic()
		{
			musicSource.UnPause();
		}

		public float GetAmplitude(AudioClip clip)
		{
			// A clip with no live source gives 0.
			var source = playingSounds.TryGetValue(clip);
			if (!source) return 0f;

			source.GetOutputData(samples, 0);
			var sumSquared = 0f;
			for (int i = 0; i < samples.Length; i++)
			{
				float sample = samples[i];
				sumSquared += sample * sample;
			}

			// The root mean square of the latest 64 samples from channel 0: all samples at 0.5
			// give 0.5.
			return Mathf.Sqrt(sumSquared / samples.Length);
		}

		public void FadeInSound(AudioClip clip, bool loop = false, float duration = 2f)
		{
			PlaySound(clip, loop);

			var source = playingSounds.TryGetValue(clip);
			if (!source) return;

			// Overrides the volume of 1 that PlaySound just set, raising it from 0.
			this.StartAnimateFloat(0f, 1f, duration, () => Time.unscaledDeltaTime, (v) => source.volume = v, null);
		}

		public void FadeOutSound(AudioClip clip, float duration = 2f)
		{
			var source = playingSounds.TryGetValue(clip);
			if (!source) return;

			// The stopped source stays in the map until the periodic recycle pass.
			this.StartAnimateFloat(1f, 0f, duration, () => Time.unscaledDeltaTime, (v) => source.volume = v, source.Stop);
		}

		public void SetSoundVolume(AudioClip clip, float v)
		{
			var source = playingSounds.TryGetValue(clip);
			if (!source) return;

			source.volume = v;
		}

		public void PlaySound(AudioClip clip)
		{
			PlaySound(clip, Vector3.zero, true, false);
		}

		public void PlaySound(AudioClip clip, bool loop)
		{
			PlaySound(clip, Vector3.zero, true, loop);
		}

		public void PlaySound(AudioClip clip, Vector3 position)
		{
			PlaySound(clip, position, false, false);
		}

		public void PlaySound(AudioClip clip, Vector3 position, bool loop)
		{
			PlaySound(clip, position, false, loop);
		}

		void PlaySound(AudioClip clip, Vector3 position, bool is2D, bool loop)
		{
			if (!clip) return;

			var source = playingSounds.TryGetValue(clip);
			// A new source is spawned from the prefab only when the clip has none yet.
			if (source == null)
			{
				source = soundSourcePrefab.Spawn(position);
			}

			source.transform.position = position;
			source.clip = clip;
			source.loop = loop;
			// Overloads without a position play in 2D; positioned ones play fully in 3D, using the
			// prefab's minDistance of 10.
			source.spatialBlend = is2D ? 0f : 1f;
			source.Play();
			source.transform.parent = transform;

			source.volume = 1f;

			source.SetActive(true);

			playingSounds[clip] = source;
		}
	}
}
