/*
 * Checks sound, animation and camera components, either in a started scene or on bare objects. It
 * covers the audio manager's pooled effect sources, music play, restart, pause, stop and fades,
 * and the mixer level for silence. It also covers the TELVIRIXAnimator playing clip 0 on enable,
 * its awaitable playback and its formula curve values, as well as the blur and replacement-shader
 * camera components. The Animator helper builds the one-clip, one-curve animators that the two
 * animator tests share.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace GameCore.Tests
{
    public class AudioAnimationTests : GameTest
    {
        [Fact]
        public void AudioManagerPlaysPooledSoundsAndMusicWithStoredVolumes()
        {
            // Starting a scene makes AudioManager.main exist before any sound is played.
            Start("", "frames 1");
            var am = AudioManager.main;
            Util.PlaySound("Hit");
            var source = am.GetComponentsInChildren<AudioSource>().Single(s => s.clip && s.clip.name == "Hit");
            Assert.True(source.isPlaying);
            Assert.Equal(0f, source.spatialBlend);
            // Passing a position reuses the same pooled source, moves it there and makes it fully
            // 3D (spatial blend 1); the call without a position left it 2D.
            Util.PlaySound("Hit", new Vector3(3, 0, 2));
            Assert.Same(source, am.GetComponentsInChildren<AudioSource>().Single(s => s.clip && s.clip.name == "Hit"));
            Assert.Equal(new Vector3(3, 0, 2), source.transform.position);
            Assert.Equal(1f, source.spatialBlend);
            Run("frames 400");
            Assert.False(source.gameObject.activeSelf); // finished, so recycled to the pool

            Util.PlayMusic("9");
            // At the 60 frames per second the other tests count with, 30 frames is 0.5 s, so
            // playback must be past 0.4 s.
            Run("frames 30");
            Assert.Equal("9", am.musicSource.clip.name);
            Assert.True(am.musicSource.time > 0.4f);
            Util.PlayMusic("9");
            Assert.True(am.musicSource.time > 0.4f); // the same clip does not restart
            // PlaybackMusic restarts even the clip that is already playing from 0, unlike
            // PlayMusic.
            Util.PlaybackMusic("9");
            Assert.Equal(0f, am.musicSource.time);
            Util.PauseMusic();
            Assert.False(am.musicSource.isPlaying);
            Util.StopMusic();
            Assert.Null(am.musicSource.clip);
            Util.FadeInMusic("9");
            Run("wait 1");
            // One second into the fade-in the volume is only accepted between 0.4 and 0.6, so it
            // must be rising gradually rather than being set at once.
            Assert.InRange(am.musicSource.volume, 0.4f, 0.6f);
            am.FadeOutMusic(0.5f);
            Run("wait 1");
            Util.PlayMusic("9"); // the faded-out clip plays again
            Assert.True(am.musicSource.isPlaying);

            // Silence drops below the -40..0 dB range (the settings test covers the rest).
            am.musicVolume = 0f;
            // A music volume of 0 sets the mixer's MusicVolume parameter to -100 dB.
            am.mixer.GetFloat("MusicVolume", out var music);
            Assert.Equal(-100f, music);
            Assert.Equal("Music", am.musicSource.outputAudioMixerGroup.name);
        }

        /// <summary>
        /// Builds an inactive object and sets the first curve of clip 0 as a half-second Disable
        /// clip, then activates it, so that the enable which starts clip 0 already sees these
        /// values; with a null parent the object sits at the scene root.
        /// </summary>
        static TELVIRIXAnimator Animator(Transform parent, string property, string start, string end)
        {
            var go = new GameObject("Anim");
            go.SetActive(false);
            go.transform.SetParent(parent, false);
            var anim = go.AddComponent<TELVIRIXAnimator>();
            anim.clips[0].id = "Disable";
            anim.clips[0].duration = 0.5f;
            anim.clips[0].curves[0].propertyName = property;
            anim.clips[0].curves[0].startValue = start;
            anim.clips[0].curves[0].endValue = end;
            go.SetActive(true);
            return anim;
        }

        [Fact]
        public void TelvirixAnimatorPlaysClipZeroOnEnableAndUtilWaitsForIt()
        {
            Start("", "frames 1"); // Util's waits run in a scene
            var anim = Animator(null, "Transform/localPosition/xyz", "0", "2,4,6");
            Run("frames 15"); // a quarter second of a half-second clip
            // Halfway through the clip each axis is at half its end value: (2,4,6) / 2 = (1,2,3).
            Near(new Vector3(1, 2, 3), anim.transform.localPosition);
            // PlaybackAnim jumps straight back to the start value and returns a task that
            // completes when the clip ends.
            var task = anim.PlaybackAnim("Disable");
            Near(Vector3.zero, anim.transform.localPosition);
            // 20 frames (about 0.33 s) falls short of the 0.5 s clip; the next 20 bring it to
            // about 0.67 s, past its end.
            Run("frames 20");
            Assert.False(task.IsCompleted);
            Run("frames 20");
            Assert.True(task.IsCompleted);
            Near(new Vector3(2, 4, 6), anim.transform.localPosition);
        }

        [Fact]
        public void TelvirixFormulaPropertiesReadTheirParameters()
        {
            var parent = new GameObject("Parent").transform;
            // First is parented before Anim, so Anim is the second of the parent's two children,
            // the setup the formula parameters are read in.
            new GameObject("First").transform.SetParent(parent);
            var anim = Animator(parent, "Transform/localScale/xyz", "0", "i + sbc * 10, dur * cDur * 4, pSbc + (rnd < 1 ? 7 : 0)");
            Run("frames 40");
            // After 40 frames the half-second clip has ended, so the scale holds the end values
            // the formula gives for this setup.
            Near(new Vector3(21, 1, 7), anim.transform.localScale);

            // A number reads the same under a culture with a decimal comma.
            UnderCommaDecimalCulture(() => { TELVIRIXAnimatorCurveProperty half = 0.5f; Assert.Equal(0.5f, (float)half); });
        }

        [Fact]
        public void BlurCamerasKeepTheirTexturesAndShaders()
        {
            var cam = new GameObject("UICamera").AddComponent<Camera>();
            var blur = cam.gameObject.AddComponent<UIBlurCamera>();
            var image = new GameObject("Back").AddComponent<Image>();
            image.gameObject.AddComponent<UIBlurredImage>();
            var worldBlur = new GameObject("WorldCamera").AddComponent<Camera>().gameObject.AddComponent<CameraBlur>();
            worldBlur.amount = 0.5f;
            var replace = cam.gameObject.AddComponent<CameraSetReplacementShader>();
            replace.shader = Shader.Find("Hidden/Replace");
            Run("frames 40"); // the blur camera blits every half second
            // The blur texture is a quarter of the screen width (>> 2); for example, 1920 gives
            // 480.
            Assert.Equal(Screen.width >> 2, blur.renderTexture.width);
            Assert.Equal("UI/BlurredImage", image.material.shader.name);
            // The blurred image's rendering material samples the blur camera's own texture through
            // _BlurTex.
            Assert.Same(blur.renderTexture, image.materialForRendering.GetTexture(Shader.PropertyToID("_BlurTex")));
            Assert.Equal(1f, blur.material.GetFloat("size"));
            // An amount of 0.5 is expected to reach the world blur material as a _Size of 2.
            Assert.Equal(2f, worldBlur.material.GetFloat("_Size"));
            // Apply sets the camera's replacement shader, and Reset clears it again.
            replace.Apply();
            Assert.Same(replace.shader, cam.replacementShader);
            replace.Reset();
            Assert.Null(cam.replacementShader);
        }
    }
}
