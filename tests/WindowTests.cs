/*
 * Drives the UI windows: the pause menu's buttons, paging in the devlog, the closed state of a
 * window that is closing and a message box with only a confirm callback. Texts reads every Text
 * under a path in hierarchy order, which is how the devlog rows and button labels are compared as
 * arrays.
 */
using System.Linq;
using UnityEngine.UI;
using Xunit;

namespace GameCore.Tests
{
    public class WindowTests : GameTest
    {
        /// <summary>
        /// Holds the devlog rows for the page on show.
        /// </summary>
        const string Rows = "UIDevlog/RecordContent/Viewport/Viewport/Content";

        static string[] Texts(string path) => Find(path).GetComponentsInChildren<Text>().Select(x => x.text).ToArray();

        [Fact]
        public void PauseMenuButtons()
        {
            Start("", "frames 60", "click NewGame", "frames 60", "click Continue", "frames 60");
            Util.ShowUIWindow<UIPauseMenu>();
            Run("frames 1", "click ButtonGroup/Setting", "frames 1");
            Assert.NotNull(Find("UISettingWindow"));
            Run("click Back", "click ButtonGroup/Devlog", "frames 1");
            Assert.NotNull(Find("UIDevlog"));
            // Button#2 is the third of the devlog's base buttons, the one that closes it.
            Run("click UIDevlog/Base/Button#2", "click ButtonGroup/Resume", "frames 1");
            Assert.Null(Find("UIDevlog"));
            Assert.Null(Find("UIPauseMenu"));

            Util.ShowUIWindow<UIPauseMenu>();
            Run("frames 1", "click ButtonGroup/BackToTitle", "frames 1", "click Confirm", "frames 60");
            Assert.NotNull(Find("TitleScene"));
            Run("click LoadGame", "frames 60");
            // LoadGame still resumes the intro reached before the return to the title.
            Assert.NotNull(Find("IntroScene"));
        }

        [Fact]
        public void DevlogPagesThroughVersionsBelowTheGameVersion()
        {
            Start("", "frames 60");
            Util.ShowUIWindow<UIDevlog>();
            Run("frames 1");
            Assert.Equal(new[] { "<b>新增</b>", "第一个可玩的关卡", "卡牌与回合制战斗", "当前版本 0.3.0", "加入QQ群<color=#4444ff>0.1.0</color>交流游戏心得，获取游戏最新消息" }, Texts(Rows));

            // Button, the first of the three, moves from the 0.1.0 page to the 0.2.0 page, and
            // Button#1 later moves back.
            Run("click UIDevlog/Base/Button", "frames 1");
            Assert.Equal(new[] { "<b>新增</b>", "休息室与商店", "<b>修复</b>", "修复移动时穿墙的问题", "当前版本 0.3.0", "加入QQ群<color=#4444ff>0.2.0</color>交流游戏心得，获取游戏最新消息" }, Texts(Rows));
            Assert.Equal(new[] { "<< 上一页", "下一页 >>", "关闭" }, Texts("UIDevlog/Base"));

            Run("click UIDevlog/Base/Button#1", "frames 1");
            Assert.Equal("第一个可玩的关卡", Texts(Rows)[1]);
            // Clicking WindowText#1 copies the coloured value on the 0.1.0 page to the clipboard
            // and shows a message strip.
            Run("click " + Rows + "/WindowText#1", "frames 1");
            Assert.Equal("QQ群号已复制", Texts("UIMessageStrip/Text")[0]);
            Assert.Equal("0.1.0", UnityEngine.GUIUtility.systemCopyBuffer);
            Run("click UIDevlog/Base/Button#2", "frames 1");
            Assert.Null(Find("UIDevlog"));
        }

        [Fact]
        public void AClosingWindowCountsAsClosed()
        {
            Start("", "frames 60");
            var window = Util.ShowUIWindow<UIPauseMenu>();
            Run("frames 1");
            Assert.False(window.IsNullOrClosed());
            window.Close();
            // Close marks the window closed at once, before the frames that remove it have passed,
            // and it still counts as closed afterwards.
            Assert.True(window.IsNullOrClosed());
            Run("frames 60");
            Assert.True(window.IsNullOrClosed());
        }

        [Fact]
        public void MessageBoxWithoutCancelCallback()
        {
            Start("", "frames 60");
            var confirmed = false;
            // The text is split at >> into title and content. With no cancel callback, the box has
            // no Cancel button.
            Util.ShowUIMessageBox("标题>>内容", () => confirmed = true);
            Run("frames 1");
            Assert.Equal("标题", Texts("UIMessageBox/Title")[0]);
            Assert.Equal("内容", Texts("UIMessageBox/Content")[0]);
            Assert.Null(Find("UIMessageBox/Cancel"));
            Run("click Confirm", "frames 1");
            // Confirm runs the callback and closes the box.
            Assert.True(confirmed);
            Assert.Null(Find("UIMessageBox"));
        }
    }
}
