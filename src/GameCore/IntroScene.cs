/*
 * Intro scene that shows the intro plot text of the player's first character, binds Continue to
 * the scene's exit, starts music track "9", and makes exit lead to StageScene.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace GameCore
{
    public class IntroScene : GameScene
    {
        protected override void Awake()
        {
            base.Awake();

            sceneInfo.canvas.FindChild<Text>("Text")
                .Do(x =>
                {
                    var c = Res.Characters.Get(Util.gameArchive.player.firstCharacter.characterId, true);
                    x.text = Res.GetPlot(c?.introPlotId)?.valueString.Replace("\t", "");
                });

            var btnContinue = sceneInfo.canvas.FindChild<Button>("Continue");
            if (btnContinue != null)
                Util.Bind(btnContinue, "继续", sceneInfo.Exit, "ButtonClick");

            Util.PlayMusic("9");

            // Exit invokes this inside its fade, so Continue ends in StageScene.
            sceneInfo.loadNextScene = () => Util.LoadScene<StageScene>();
        }
    }
}
