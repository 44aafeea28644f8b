using System.Linq;
using Xunit;

namespace GameCore.Tests
{
    /// <summary>The fight, played from typed input in the first stage: two slimes (6 hp, Bite 2) against the party.</summary>
    public class BattleTests : GameTest
    {
        static string scene => Util.app.currentScene?.id;

        // Ends the party's turn and waits until it is the party's turn again, or the fight is over.
        void EndTurn()
        {
            Run("click EndTurn", "frames 10");
            for (int i = 0; i < 100 && scene == "StageScene" && !Unit("Player0").IsPhase(Character.Phase.UseCard); i++)
                Run("frames 20");
        }

        // Drags the hand card onto the cell.
        void Play(string cardId, UnityEngine.Vector3 cell) =>
            Run("down " + HandCard(cardId), $"world {cell.x} 0 {cell.z}", "frames 2", "up", "frames 30");

        [Fact]
        public void KillingTheEnemiesWinsTheFight()
        {
            EnterFirstStage();
            for (int round = 0; round < 12 && scene == "StageScene"; round++)
            {
                foreach (var name in new[] { "Player0", "Player1" })
                {
                    var cha = Unit(name);
                    while (StageScene.main.curTurnCha.value != cha) Run("click SwitchCharacter", "frames 5");
                    foreach (var card in cha.handCards.Where(x => x.isHarmful).ToArray())
                    {
                        var mob = StageScene.main.GetMobCharacters().FirstOrDefault(x => !x.isDied && cha.IsVisible(x, card.range));
                        if (mob != null && cha.energy >= card.energyReq) Play(card.id, mob.position.value);
                    }
                }
                if (scene == "StageScene") EndTurn();
            }
            Assert.Equal("WinScene", scene);
        }

        [Fact]
        public void EnemiesWalkUpBiteAndKillTheParty()
        {
            EnterFirstStage();
            for (int i = 0; i < 3; i++) EndTurn();
            // Slime 1 walked from (5,6) next to Player1 at (1,3) and bit it once.
            Assert.Equal(new UnityEngine.Vector3(1, 0, 4), Unit("Mob1").position.value);
            Assert.Equal(12f, Unit("Player1").hp.value);

            for (int i = 0; i < 20 && scene == "StageScene"; i++) EndTurn();
            Assert.Equal("DieScene", scene);
            // The death screen names the killer and the card.
            var text = Text("DieScene/Canvas/Text");
            Assert.Contains("史莱姆", text);
            Assert.Contains("撕咬", text);
        }

        [Fact]
        public void GuardTakesTheNextBite()
        {
            EnterFirstStage();
            if (!Unit("Player0").handCards.Any(x => x.id == "Guard")) EndTurn();
            // Player0 puts Guard on Player1, whom the slimes reach first.
            Play("Guard", Unit("Player1").position.value);
            var p1 = Unit("Player1");
            Assert.Equal(1, p1.GetBuffCount("Guard"));
            for (int i = 0; i < 6 && p1.GetBuffCount("Guard") > 0; i++) EndTurn();
            // The bite of 2 was cut by 3 and the Guard used up.
            Assert.Equal((0, 14f), (p1.GetBuffCount("Guard"), p1.hp.value));
        }

        [Fact]
        public void StrikeOnACellWithACorpseHitsTheLivingSlime()
        {
            EnterFirstStage();
            Character dead = Unit("Mob0"), living = Unit("Mob1");
            var cell = new UnityEngine.Vector3(2, 0, 1);
            dead.position.value = living.position.value = cell;
            dead.Die();
            Unit("Player0").DrawCardOrCreate("Strike");
            // The HUD lays a newly drawn card out on the next frame.
            Run("frames 2");
            Play("Strike", cell);
            Assert.Equal(3f, living.hp.value);
        }
    }
}
