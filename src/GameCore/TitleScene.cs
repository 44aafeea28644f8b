/*
 * Title screen that binds the new-game, load-game and settings buttons. New game and load game run
 * through DoActionWithFade, while settings opens its window with a sound.
 */
using UnityEngine.UI;

namespace GameCore
{
    public class TitleScene : GameScene
    {
        protected override void Awake()
        {
            base.Awake();

            Util.Bind(canvas.FindChild<Button>("NewGame"), "新游戏", ClickNewGame, "ButtonClick");
            Util.Bind(canvas.FindChild<Button>("LoadGame"), "继续游戏", ClickLoadGame, "ButtonClick");
            Util.Bind(canvas.FindChild<Button>("Setting"), "设置", ClickSetting, "ButtonClick");
        }

        void ClickNewGame()
        {
            // Once the intro has been played, new game first asks for confirmation, since it
            // deletes the save; cancelling does nothing.
            if (Util.appArchive.introPlayed) {
                Util.ShowUIMessageBox("新游戏>>这将<color=red>删除存档</color>，确定要新游戏吗？", () => DoActionWithFade(Util.app.NewGame), () => { });
            }
            else {
                DoActionWithFade(Util.app.NewGame);
            }
        }

        void ClickLoadGame()
        {
            DoActionWithFade(Util.app.LoadGame);
        }

        static void ClickSetting()
        {
            Util.ShowUIWindow<UISettingWindow>();
            Util.PlaySound("WindowOpen");
        }
    }
}
