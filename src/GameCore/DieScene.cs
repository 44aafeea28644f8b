using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GameCore
{
    using static GameCore.GameArchive;
    using static UIUtility;
    using static GameJsonUtility;
    using GameCore.LevelEditors;

    public class DieScene : GameScene
    {
        /// <summary>
        /// Reaching this scene counts as a lost run for tracking. Each party member gets one line
        /// saying who killed it, and the button resets the run and returns to the title.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            AnalyTrack.Die();

            sceneInfo.canvas.FindChild<Text>("Text").text = string.Join("\n", Util.gameArchive.player.characters.Where(HasCharacter).Select(GetCharacterKilledDescription));

            var button = sceneInfo.canvas.FindChild<Button>("Continue");
            if (button != null)
                Util.Bind(button, "回到标题", sceneInfo.Exit, "ButtonClick");

            sceneInfo.loadNextScene = Complete;
        }

        /// <summary>
        /// Skips archive entries that have no character assigned.
        /// </summary>
        static bool HasCharacter(CharacterArchive x) => !x.characterId.IsNullOrEmpty();

        static string GetCharacterKilledDescription(CharacterArchive x)
        {
            var c = Res.Characters.Get(x.characterId);
            // The false argument looks up the killer and the card leniently; the format leaves out
            // the killer and card parts when they are missing.
            var murder = Res.Characters.Get(x.lastKilledByCharacterId, false);
            var murderMeans = Res.Cards.Get(x.lastKilledByCardId, false);
            // The opt markers print the surrounding quote text only when argument 2, the card
            // name, is present.
            return Util.RichFormat("「{0}」死于「{1}」{opt:2,'的「'}{2}{opt:2,'」'}",
                  c?.displayName, murder?.displayName, murderMeans?.displayName);
        }

        static void Complete()
        {
            Util.app.ResetGameArchive();
            Util.app.LoadTitleScene();
        }
    }
}
