/*
 * Binds the pause menu's four buttons on each Refresh. Resume closes the menu, the next two open
 * the settings and devlog windows, and the last asks for confirmation before loading the title
 * scene.
 */
using UnityEngine;
using UnityEngine.UI;


namespace GameCore
{
    public class UIPauseMenu : UIWindow
    {
        public override void Refresh()
        {
            base.Refresh();

            var buttonGroup = this.FindChild("ButtonGroup");
            Util.Bind(buttonGroup.FindChild<Button>("Resume"), "返回", Close, "ButtonClick");
            Util.Bind(buttonGroup.FindChild<Button>("Setting"), "游戏设置", () => { Util.ShowUIWindow<UISettingWindow>(); }, "ButtonClick");
            Util.Bind(buttonGroup.FindChild<Button>("Devlog"), "开发进度", () => { Util.ShowUIWindow<UIDevlog>(); }, "ButtonClick");
            Util.Bind(buttonGroup.FindChild<Button>("BackToTitle"), "回到标题", () => {
                // Confirming loads the title scene; the empty second action does nothing, so the
                // menu stays as it is.
                Util.ShowUIMessageBox("回到标题>>当前场景的进度将丢失，确定要回到标题吗？", Util.app.LoadTitleScene, () => { });
            }, "ButtonClick");
        }
    }
}
