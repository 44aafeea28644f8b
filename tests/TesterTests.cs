/*
 * Exercises the in-game tester's debug keys and its command channel. The constructor creates
 * Debug.txt when it is absent, clears a leftover message file and sends console output into log.
 * Dispose undoes only what this test created. Message drops a command into message.txt and sends a
 * focus event so the game reads and runs it. StartInStage uses Message to jump straight into a
 * stage, and the assertions read the captured log, the archive and the current scene.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace GameCore.Tests
{
    /// <summary>
    /// A development build: Debug.txt in the data folder (Application.dataPath, which is also the Resources root, so it
    /// cannot move to a temp folder); the test deletes it again. Log lines are read from the console.
    /// </summary>
    public class TesterTests : GameTest
    {
        static readonly string debugFile = Application.dataPath + "/Debug.txt";
        static readonly string messageFolder = Path.GetTempPath() + "/" + Application.productName;
        static readonly string messageFile = messageFolder + "/message.txt";
        /// <summary>
        /// Field initializers run before the constructor body, so these flags record the state
        /// before the constructor creates or deletes anything.
        /// </summary>
        readonly bool hadDebugFile = File.Exists(debugFile);
        readonly bool hadMessageFolder = Directory.Exists(messageFolder);
        /// <summary>
        /// Collects console output for the test's lifetime, and the log assertions search its whole
        /// text.
        /// </summary>
        readonly StringWriter log = new StringWriter();
        /// <summary>
        /// The console writer in place before the test, put back in Dispose.
        /// </summary>
        readonly TextWriter console = Console.Out;

        public TesterTests()
        {
            if (File.Exists(messageFile)) File.Delete(messageFile);
            if (!hadDebugFile) File.WriteAllText(debugFile, "");
            Console.SetOut(log);
        }

        /// <summary>
        /// The finally block restores the console and the files even if base disposal throws. The
        /// message folder is deleted only when this test created it.
        /// </summary>
        public override void Dispose()
        {
            try { base.Dispose(); }
            finally {
                Console.SetOut(console);
                if (!hadDebugFile) File.Delete(debugFile);
                if (File.Exists(messageFile)) File.Delete(messageFile);
                if (!hadMessageFolder && Directory.Exists(messageFolder)) Directory.Delete(messageFolder, true);
            }
        }

        // Focus regained with a command dropped in message.txt.
        void Message(string code)
        {
            // The temp folder may not exist yet, and creating it again when it does exist is
            // harmless.
            Directory.CreateDirectory(Path.GetDirectoryName(messageFile));
            File.WriteAllText(messageFile, code);
            Run("focus", "frames 30");
        }

        void StartInStage(string stageId = "1")
        {
            Start("", "frames 30", "click NewGame", "frames 30");
            Message("Stage " + stageId);
            // The stage jump is given 300 frames before any assertion runs.
            Run("frames 300");
        }

        static Character player => Util.playerCha;

        [Fact]
        public void F4RepeatsTheLastCommandAfterARestart()
        {
            Start("", "frames 30", "click NewGame", "frames 30");
            Message("Tester 2");
            Start("", "frames 30", "click NewGame", "frames 30", "key F4");
            // Splitting on the message and subtracting one counts its occurrences: one from the
            // dropped command and one from F4 after the second Start.
            Assert.Equal(2, log.ToString().Split("Set testerId to '2'").Length - 1);
        }

        [Fact]
        public void F5ReloadsTheGameAndFindsEveryCardCommand()
        {
            StartInStage();
            var tester = Util.game.GetComponentInChildren<Tester>();
            Run("key F5", "frames 30");
            // A destroyed Unity object converts to false, so this shows the old Tester is gone
            // while a new one exists.
            Assert.False(tester);
            Assert.True(Util.game.GetComponentInChildren<Tester>());
            Assert.DoesNotContain("not found", log.ToString());
        }

        [Fact]
        public void F6LogsEveryCardAsPlainText()
        {
            Start("", "frames 30", "click NewGame", "frames 30", "key F6");
            Assert.Contains("Strike\t打击\t造成3点伤害\n", log.ToString());
        }

        [Fact]
        public void CtrlShiftAltRResetsTheGame()
        {
            StartInStage();
            Run("keydown LeftControl", "keydown LeftShift", "keydown LeftAlt", "key R", "frames 30");
            Assert.Contains("ResetGame", log.ToString());
            Assert.Equal(0, Util.game.currentLevelIndex);
            Assert.Equal("CharacterSelectScene", Util.gameArchive.sceneId);
        }

        [Fact]
        public void BackquoteCheatsInAStage()
        {
            StartInStage();
            player.hp.value = 5;
            // E, H and T are pressed while BackQuote is held. T is then held down on its own, and
            // the time scale is checked while it is down.
            Run("keydown BackQuote", "key E", "key H", "key T", "keyup BackQuote", "keydown T");
            Assert.Equal(99, player.energy.value);
            Assert.Equal(99, player.stamina.value);
            Assert.Equal(player.maxHp.value, player.hp.value);
            Assert.Equal(99, Time.timeScale);
            Run("keyup T", "keydown BackQuote", "key C", "frames 1");
            // After C, the unit whose turn it is is no longer player controllable.
            Assert.False(Util.stageScene.curTurnCha.value.isPlayerControllable);
            Run("key X", "keyup BackQuote", "frames 60");
            // X, with BackQuote held, leaves the stage scene.
            Assert.NotEqual("StageScene", Util.gameArchive.sceneId);
        }

        [Fact]
        public void BackquoteEOutsideAStageAddsMoney()
        {
            Start("", "frames 30", "click NewGame", "frames 30", "keydown BackQuote", "key E");
            Assert.Equal(9999, Util.gameArchive.player.money);
        }

        [Fact]
        public void KClickKillsTheUnitUnderThePointer()
        {
            StartInStage();
            var mob = Util.stageScene.GetMobCharacters().First();
            var p = mob.co.bounds.center;
            // Invariant formatting keeps the decimal point a dot in any culture, so the world
            // command receives the mob's bounds center as written.
            Run(FormattableString.Invariant($"world {p.x} {p.y} {p.z}"), "keydown K", "click BackScreenPointerChecker", "keyup K");
            Assert.True(mob.isDied);
            Assert.False(player.isDied);

            // On a hand card it discards that card; the pointer lands on a child of the card.
            var cha = Util.stageScene.curTurnCha.value;
            // The test relies on Card(Clone)#1 being the card at index 1, so the clicked card is
            // the one it then looks for.
            var card = cha.handCards.GetElement(1);
            Run("keydown K", "click HUD/CardGroup/Card(Clone)#1/Front", "keyup K");
            Assert.DoesNotContain(card, cha.handCards);
            Assert.Contains(card, cha.discardedCards);
        }

        [Fact]
        public void FocusRunsTheDroppedCommandOnce()
        {
            StartInStage();
            var deck = Util.gameArchive.player.characters[0].deckCardIds.Count;
            Message("Card Smash");
            // The file is deleted once it is read, so a later focus does not run it again.
            Assert.False(File.Exists(messageFile));
            Assert.Contains(player.handCards, c => c.id == "Smash");
            // Card Smash puts the card both in the hand and in the saved deck of character 0.
            Assert.Equal(deck + 1, Util.gameArchive.player.characters[0].deckCardIds.Count);
            var hand = player.handCards.Count;
            Message("DrawCards 1");
            Assert.Equal(hand + 1, player.handCards.Count);
            Message("Cardset x L1");
            // The level index is zero-based, so L1 gives 1, and the scene stays a stage.
            Assert.Equal(1, Util.game.currentLevelIndex);
            Assert.Equal("StageScene", Util.gameArchive.sceneId);
        }

        [Fact]
        public void StageJumpAppliesOnlyEarlierLevels()
        {
            StartInStage("3");
            var chas = Util.gameArchive.player.characters;
            // Stage 3 corresponds to level index 2.
            Assert.Equal(2, Util.game.currentLevelIndex);
            // Stage 1 raises character 0 by 2 and removes a Strike; stage 2 raises character 1 by 3; stage 3 (the target) not.
            Assert.Equal(22, chas[0].maxHp);
            // 22 is 20 + 2 and 17 is 14 + 3, added to the starting maxima of the two characters.
            Assert.Equal(17, chas[1].maxHp);
            Assert.Equal(new[] { "Execute", "Smash" }, chas[0].deckCardIds.Skip(chas[0].deckCardIds.Count - 2));
            // The Strike count is one fewer than in the unmodified deck of character 1 read from
            // the resources.
            Assert.Equal(Res.Characters.Get("1").GetCardIds().Count(x => x == "Strike") - 1, chas[0].deckCardIds.Count(x => x == "Strike"));
        }

        [Fact]
        public void AFailingCommandIsNotKeptAsTheLast()
        {
            Start("", "frames 30", "click NewGame", "frames 30");
            Message("Tester 2");
            expectedErrors = 1; // the failing command's exception is logged
            // The unknown method fails, yet the file is still consumed. The stored last command
            // stays Tester 2, so F4 would repeat that one.
            Message("NoSuchMethod 1");
            Assert.False(File.Exists(messageFile));
            Assert.Equal("Tester 2", PlayerPrefs.GetString("Tester.lastCommand"));
        }
    }
}
