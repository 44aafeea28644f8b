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

    public class DieScene : GameScene
    {
        /// <summary>
        /// Skips archive entries that have no character assigned.
        /// </summary>
        static bool Predicate(CharacterArchive x) => !x.characterId.IsNullOrEmpty();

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
