/*
 * Covers the title scene: its buttons, loading a saved scene, the settings window, the new-game
 * warning and the frame-rate floor. Host.Quit followed by Start stands for a restart, so checks
 * made after it show what was saved rather than what was kept in memory.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace GameCore.Tests
{
    public class TitleTests : GameTest
    {
        /// <summary>
        /// Reads the current value of the Slider on the object found at the path.
        /// </summary>
        static float SliderValue(string path) => Find(path).GetComponent<Slider>().value;

        [Fact]
        public void StartShowsTheTitleAndNewGameGoesToCharacterSelect()
        {
            Start("", "frames 60");
            Assert.NotNull(Find("TitleScene/Canvas/NewGame"));
            Assert.NotNull(Find("TitleScene/Canvas/LoadGame"));
            Assert.NotNull(Find("TitleScene/Canvas/Setting"));
            Run("click NewGame", "frames 60");
            Assert.NotNull(Find("CharacterSelectScene"));
            Assert.Null(Find("TitleScene"));
        }

        [Fact]
        public void ContinueAfterRestartResumesTheSavedScene()
        {
            Start("", "frames 60", "click NewGame", "frames 60", "click Continue", "frames 60");
            Assert.NotNull(Find("IntroScene"));
            // The intro scene reached before quitting is what LoadGame restores after the restart.
            Host.Quit();
            Start("", "frames 60", "click LoadGame", "frames 60");
            Assert.NotNull(Find("IntroScene"));
        }

        [Fact]
        public void SettingsChangeVolumesAndFrameRateAcrossRestart()
        {
            // Two LeftArrow presses take sound to 0.8 and one takes music to 0.9, so each press
            // lowers the value by 0.1 from 1.
            Start("", "frames 60", "click Setting", "frames 2",
                "click Sound/Slider", "key LeftArrow", "key LeftArrow", "click Music/Slider", "key LeftArrow",
                "click FrameRate/Group/30", "click Back", "frames 2");
            Assert.Null(Find("UISettingWindow"));
            Assert.Equal(0.8f, AudioManager.main.soundVolume, 3);
            Assert.Equal(0.9f, AudioManager.main.musicVolume, 3);
            AudioManager.main.mixer.GetFloat("SoundVolume", out var db);
            // The mixer parameter holds the sound volume in decibels, and a volume of 0.8 reads as
            // -8.
            Assert.Equal(-8f, db, 3);
            Assert.Equal(30, Application.targetFrameRate);

            Host.Quit();
            Start("", "frames 60", "click Setting", "frames 2");
            Assert.Equal(30, Application.targetFrameRate);
            Assert.Equal(0.8f, SliderValue("Sound/Slider"), 3);
            // The 30 toggle is on and the 60 toggle is off, so the window rebuilds its state from
            // the saved frame rate.
            Assert.True(Find("FrameRate/Group/30").GetComponent<Toggle>().isOn);
            Assert.False(Find("FrameRate/Group/60").GetComponent<Toggle>().isOn);
        }

        [Fact]
        public void NewGameWarnsOnlyAfterTheIntro()
        {
            Start("", "frames 60");
            // Setting the flag directly makes the next NewGame ask before deleting the run.
            Util.appArchive.introPlayed = true;
            Run("click NewGame", "frames 2");
            Assert.NotNull(Find("UIMessageBox"));
            // Cancel closes the box and leaves the title in place.
            Run("click Cancel", "frames 60");
            Assert.Null(Find("UIMessageBox"));
            Assert.NotNull(Find("TitleScene"));

            Run("click NewGame", "frames 2", "click Confirm", "frames 60");
            Assert.NotNull(Find("CharacterSelectScene"));
        }

        [Fact]
        public void FrameRateIsClampedTo30OrMore()
        {
            Start("", "frames 1");
            Util.app.SetFrameRate(10);
            Assert.Equal(30, Application.targetFrameRate);
            // 10 is raised to 30, both in the running app and in the archive saved under
            // App.archiveId.
            Assert.Equal(30, AppArchive.LoadOrCreate(App.archiveId).frameRate);
        }
    }
}
