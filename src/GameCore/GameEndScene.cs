/*
 * Ends a run: it shows the total play time kept in the app archive, and sets the next-scene step
 * to reset the game archive and load the title scene.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GameCore
{
    using static GameCore.GameArchive;
    using static UIUtility;
    using static GameJsonUtility;
    using GameCore.LevelEditors;

    public class GameEndScene : GameScene
    {
        /// <summary>
        /// Shows the total play time; the button resets the run and returns to the title.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            EndSceneStat(sceneInfo.canvas.FindChild<RectTransform>("Stat"));

            var button = sceneInfo.canvas.FindChild<Button>("Continue");
            // The Continue button may be absent from the layout; then nothing is bound.
            if (button != null)
                Util.Bind(button, "回到标题", sceneInfo.Exit, "ButtonClick");

            sceneInfo.loadNextScene = Complete;
        }

        static void EndSceneStat(RectTransform x)
        {
            x.FindChild<Text>("Label").text = "总游戏时间";
            // hh is only the hours part of the TimeSpan, so 90061 seconds (1 day, 1 hour, 1
            // minute, 1 second) shows as 01:01:01.
            x.FindChild<Text>("Text").text = TimeSpan.FromSeconds(Util.appArchive.totalPlayedTime).ToString(@"hh\:mm\:ss");
        }

        static void Complete()
        {
            Util.app.ResetGameArchive();
            Util.app.LoadTitleScene();
        }
    }
}
