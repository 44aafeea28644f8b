/*
 * Drives the character-select flow through scripted Start and Run commands. It checks the lock
 * markers, the party saved in the archive and whether the intro plays. Start begins a session with
 * its command list and Run continues the same session. The archive read by PartyIds holds the
 * choice only after Continue.
 */
using System.Linq;
using Xunit;

namespace GameCore.Tests
{
    public class SelectTests : GameTest
    {
        /// <summary>
        /// Character ids in the order the archive stores the party, so the chosen leader comes
        /// first.
        /// </summary>
        static string[] PartyIds() => Util.gameArchive.player.characters.Select(x => x.characterId).ToArray();

        [Fact]
        public void NewGameSelectsThenIntroOnceThenStage()
        {
            Start("", "frames 60", "click NewGame", "frames 60");
            // Slot #0 has no lock and slot #1 has one, so only the first character can be picked
            // at the start.
            Assert.Null(Find("CharacterGroup/Character(Clone)#0/Lock"));
            Assert.NotNull(Find("CharacterGroup/Character(Clone)#1/Lock"));

            // Slot #1 is still locked here, so clicking it leaves the default leader 1. The second
            // member, 3, is the same as in the unlock test.
            Run("click CharacterGroup/Character(Clone)#1", "frames 5", "click Continue", "frames 60");
            Assert.Equal(new[] { "1", "3" }, PartyIds());
            Assert.StartsWith("战火蔓延到了边境小镇。", Text("IntroScene/Canvas/Text"));

            Run("click Continue", "frames 60");
            Assert.Equal("StageScene", Util.app.currentScene.id);

            // A second new game asks before deleting the run, then skips the intro.
            Util.app.LoadTitleScene();
            // Confirm answers the delete prompt, and a single Continue then reaches the stage
            // because the intro is already marked as played.
            Run("frames 5", "click NewGame", "frames 10", "click Confirm", "frames 60", "click Continue", "frames 60");
            Assert.Equal("StageScene", Util.app.currentScene.id);
        }

        [Fact]
        public void QuittingDuringTheIntroKeepsItPlayed()
        {
            Start("", "frames 60", "click NewGame", "frames 60", "click Continue", "frames 60", "quit");
            // This is a fresh Start after quit, and the prompt appears only if the first session
            // saved the intro as played.
            Start("", "frames 60", "click NewGame", "frames 10");
            Assert.NotNull(Find("Confirm"));
        }

        [Fact]
        public void UnlockedNextCharacterCanLeadTheParty()
        {
            Start("", "frames 60", "click NewGame", "frames 60", "click Continue", "frames 60");
            // Unlocking and then calling NewGame directly reopens the select scene with slot #1
            // free of its lock.
            Util.app.UnlockNextCharacter();
            Util.app.NewGame();
            Run("frames 5");
            Assert.Null(Find("CharacterGroup/Character(Clone)#1/Lock"));

            Run("click CharacterGroup/Character(Clone)#1", "frames 5", "click Continue", "frames 60");
            Assert.Equal(new[] { "2", "3" }, PartyIds());
            // hp and deck come from Character.csv: the hunter 16 hp, 8 cards; the healer 14 hp, 6 cards.
            Assert.Equal(new[] { 16f, 14f }, Util.gameArchive.player.characters.Select(x => x.hp).ToArray());
            Assert.Equal(new[] { 8, 6 }, Util.gameArchive.player.characters.Select(x => x.deckCardIds.Count).ToArray());
        }
    }
}
