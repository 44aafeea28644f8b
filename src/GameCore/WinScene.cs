/*
 * On awake, records the win, binds an optional Continue button to exit the scene, stops the music
 * and sets the rest room as the next scene.
 */
using UnityEngine;
using UnityEngine.UI;


namespace GameCore
{
    public class WinScene : GameScene
    {
        protected override void Awake()
        {
            base.Awake();

            AnalyTrack.Win();

            var button = sceneInfo.canvas.FindChild<Button>("Continue");
            if (button != null)
                Util.Bind(button, "继续", sceneInfo.Exit, "ButtonClick");

            Util.StopMusic();

            sceneInfo.loadNextScene =
                () => Util.LoadScene<RestRoomScene>();
        }
    }
}
