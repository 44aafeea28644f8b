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
        static void EndSceneStat(RectTransform x)
        {
            x.FindChild<Text>("Label").text = "总游戏时间";
            // Shown as hours, minutes and seconds, with the hh field wrapping at 24 hours.
            x.FindChild<Text>("Text").text = TimeSpan.FromSeconds(Util.appArchive.totalPlayedTime).ToString(@"hh\:mm\:ss");
        }

        static void Complete()
        {
            // The archive is reset before returning to the title, so the next run starts clean.
            Util.app.ResetGameArchive();
            Util.app.LoadTitleScene();
        }
    }
}
