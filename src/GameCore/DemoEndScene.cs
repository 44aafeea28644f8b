/*
 * Ends a demo run. The base end scene's setup runs first, then this scene fills the Stat element
 * with the total play time again and sets its own completion, which resets the game archive and
 * returns to the title.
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

    public class DemoEndScene : GameEndScene
    {
        /// <summary>
        /// The game end's layout and button, with this scene's own stat and completion.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            EndSceneStat(sceneInfo.canvas.FindChild<RectTransform>("Stat"));
            // Assigned after base.Awake, so it replaces the completion the base scene set.
            sceneInfo.loadNextScene = Complete;
        }

        static void EndSceneStat(RectTransform x)
        {
            x.FindChild<Text>("Label").text = "总游戏时间";
            x.FindChild<Text>("Text").text = TimeSpan.FromSeconds(Util.appArchive.totalPlayedTime).ToString(@"hh\:mm\:ss");
        }

        static void Complete()
        {
            Util.app.ResetGameArchive();
            Util.app.LoadTitleScene();
        }
    }
}
