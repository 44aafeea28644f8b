/*
 * Takes a run to each end screen (death, game end, demo end), checks its text, and checks that
 * Continue returns to the title with the run reset. Reach loads an end scene directly once the
 * archive is prepared. WinLevel plays a stage on a given level, drops every enemy and ends the
 * turn.
 */
using Xunit;

namespace GameCore.Tests
{
    public class EndSceneTests : GameTest
    {
        // A run with the knight's party on level 0, then the end scene the stage would load.
        void Reach<T>(System.Action<PlayerArchive> setUp = null) where T : GameScene
        {
            Start("", "frames 60");
            Util.app.NewGame();
            Util.game.InitArchive("1");
            // The player archive is edited before the scene loads, so the scene reads the changed
            // values when it builds its text.
            setUp?.Invoke(Util.gameArchive.player);
            Util.LoadScene<T>();
            Run("frames 5");
        }

        // Back at the title with a fresh run: Continue starts at character select.
        void AssertBackAtTitleWithTheRunReset()
        {
            Run("click Continue", "frames 60");
            Assert.Equal("TitleScene", Util.app.currentScene.id);
            // A reset run has no characters until one is chosen again.
            Assert.Null(Util.gameArchive.player.characters);
            Run("click LoadGame", "frames 60");
            Assert.Equal("CharacterSelectScene", Util.app.currentScene.id);
        }

        [Fact]
        public void DieSceneSaysWhoKilledEachMember()
        {
            Reach<DieScene>(p =>
            {
                p.characters[0].lastKilledByCharacterId = "101";
                p.characters[0].lastKilledByCardId = "Bite";
                // The second member has a killer but no card, and its line in the text has no card
                // part.
                p.characters[1].lastKilledByCharacterId = "102";
            });
            Assert.Equal("「艾琳」死于「史莱姆」的「撕咬」\n「米娅」死于「毒蛛」", Text("DieScene/Canvas/Text"));
            AssertBackAtTitleWithTheRunReset();
        }

        // A run on the given level whose enemies all fall: ending the turn closes the fight.
        void WinLevel(int levelIndex)
        {
            Start("", "frames 60");
            Util.app.NewGame();
            Util.game.InitArchive("1");
            // The level index is set before the stage loads, so the stage is built for that level.
            Util.game.currentLevelIndex = levelIndex;
            Util.game.LoadScene<StageScene>();
            Run("frames 120");
            // Each enemy takes 99 damage.
            foreach (var mob in StageScene.main.GetMobCharacters()) mob.TakeDamage(99);
            Run("click EndTurn", "frames 120");
        }

        [Fact]
        public void WinningTheLastLevelEndsTheGameWithTheTotalPlayTime()
        {
            // Level 3 leads to the game end screen, while level 2 leads to the demo end screen
            // instead.
            WinLevel(3);
            Assert.Equal("GameEndScene", Util.app.currentScene.id);
            Assert.Equal("总游戏时间", Text("Stat/Label"));
            // The exact play time varies, so only a time under ten seconds is required.
            Assert.Matches(@"^00:00:0\d$", Text("Stat/Text"));
            AssertBackAtTitleWithTheRunReset();
        }

        [Fact]
        public void WinningBeforeTheDemoEndShowsTheDemoEnd()
        {
            WinLevel(2);
            Assert.Equal("DemoEndScene", Util.app.currentScene.id);
            Assert.Matches(@"^00:00:0\d$", Text("Stat/Text"));
            AssertBackAtTitleWithTheRunReset();
        }
    }
}
