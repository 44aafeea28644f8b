using System.Linq;
using GameCore;
using UnityEngine;
using Xunit;

namespace GameCore.Tests
{
    public class PlayerTurnTests : GameTest
    {
        /// <summary>A new run of character 1 whose deck is exactly the given cards, all drawn in the first turn.</summary>
        void EnterStageWithDeck(params string[] cardIds)
        {
            Start("", "frames 10");
            Util.app.NewGame();
            Util.game.InitArchive("1");
            Util.gameArchive.player.characters[0].deckCardIds = cardIds.ToList();
            Util.game.LoadScene<StageScene>();
            Run("frames 120");
        }

        [Fact]
        public void PlayingCardsMovingAndEndingTheTurn()
        {
            EnterStageWithDeck("Mend", "Blast", "Strike", "Strike", "Strike");
            Character p0 = Unit("Player0"), p1 = Unit("Player1"), mob = Unit("Mob0");
            Assert.Equal("2", Text("HUD/" + HandCard("Blast") + "/Front/EnergyReq"));

            // Heal the teammate.
            p1.hp.value = 10;
            Run("down " + HandCard("Mend"), "world 1 0 3", "frames 2", "up", "frames 30");
            Assert.Equal(14f, p1.hp.value);
            Assert.Equal(2f, p0.energy.value);

            // Round the end of the wall (3, 2..5), then back by Undo, then again and confirm.
            Run("click StartMove", "world 4 0 2", "down BackScreenPointerChecker", "up BackScreenPointerChecker", "frames 120");
            Assert.Equal(new Vector3(4, 0, 2), p0.position.value);
            Assert.Equal(0f, p0.stamina.value);
            Run("click UndoMove", "frames 10");
            Assert.Equal(new Vector3(1, 0, 1), p0.position.value);
            Assert.Equal(4f, p0.stamina.value);
            Run("world 4 0 2", "down BackScreenPointerChecker", "up BackScreenPointerChecker", "frames 120", "click ConfirmMove", "frames 10");
            Assert.True(p0.IsPhase(Character.Phase.UseCard));

            // The spread card dropped beside the enemy hurts it and costs 2.
            Run("down " + HandCard("Blast"), "world 6 0 4", "frames 2", "up", "frames 60");
            Assert.Equal(4f, mob.hp.value);
            Assert.Equal(0f, p0.energy.value);

            // Without energy, a card on the crate next door is refused.
            var crate = Character.all.Single(x => x.id == "201");
            Run("down " + HandCard("Strike"), "world 5 0 2", "frames 2", "up", "frames 60");
            Assert.Equal(3, p0.handCards.Count);
            Assert.Equal(5f, crate.hp.value);

            Assert.Equal("0", Text("HUD/DeckCard/Count"));
            Run("click DiscardedCard", "frames 10");
            var dump = Host.Dump();
            var window = dump.Substring(dump.IndexOf("UICardSelector"));
            Assert.Contains("Title text=\"弃牌堆\"", window);
            Assert.Contains("text=\"治疗\"", window);
            Assert.Contains("text=\"爆破\"", window);

            Run("click EndTurn", "frames 400");
            Assert.Equal(2, StageScene.main.combatRoundCount);
            Assert.True(mob.isTurnEnded);
            Assert.Same(p0, StageScene.main.curTurnCha.value);
        }

        [Fact]
        public void LongPressOnTheGroundPreviewsTheRouteThenMovesAlongIt()
        {
            EnterFirstStage();
            var p0 = Unit("Player0");
            // Outside the move phase a hold draws nothing.
            Run("world 5 0 4", "hold BackScreenPointerChecker", "frames 10", "up", "frames 10");
            Assert.Null(Find("Player0/NavPathLine"));

            // Held in the move phase: the route from (1, 1) round the end of the wall (3, 2..5) is on the unit's line,
            // 7 particles a step.
            Run("click StartMove", "world 1 0 1", "hold BackScreenPointerChecker", "world 5 0 4", "frames 10");
            var route = new[] { new Vector3(1, 0, 1), new Vector3(2, 0, 1), new Vector3(3, 0, 1), new Vector3(4, 0, 1),
                new Vector3(4, 0, 2), new Vector3(4, 0, 3), new Vector3(4, 0, 4), new Vector3(5, 0, 4) };
            Assert.Equal(route, Util.sceneEnv.lastPathFinderPath);
            var line = Find("Player0/NavPathLine").GetComponent<ParticleSystem>();
            Assert.Equal(7 * 7, line.main.maxParticles);

            // Released: the unit goes as far as its 4 stamina take it, and the line is cleared.
            Run("up", "frames 120");
            Assert.Equal(route[4], p0.position.value);
            Assert.Equal(0, line.main.maxParticles);
        }

        [Fact]
        public void RouteLineParticlesLieJustAboveTheRoute()
        {
            EnterFirstStage();
            Run("click StartMove", "world 1 0 1", "hold BackScreenPointerChecker", "world 5 0 4", "frames 10");
            var line = Find("Player0/NavPathLine").GetComponent<ParticleSystem>();
            // The stand-in emits nothing: the particles are put there as the emission would.
            line.SetParticles(new ParticleSystem.Particle[49], 49);
            Run("frames 1");
            var particles = new ParticleSystem.Particle[49];
            line.GetParticles(particles);
            Near(new Vector3(1, 0.02f, 1), particles[0].position);
            Near(new Vector3(2, 0.02f, 1), particles[7].position);
        }

        [Fact]
        public void AHighlightedUnitKeepsItsOutlineUnderAnEmissionColour()
        {
            EnterFirstStage();
            var mob = Unit("Mob0");
            var ren = mob.model.modelRens.Single();
            ren.material.shader = Shader.Find("Sprites/Default"); // as in Unity, where a material always has a shader
            mob.UpdateUIHighlight();
            mob.UpdateEmissionColor(Color.red);
            Assert.True(ren.outlineEnabled);
            Assert.Same(Res.SpriteOutlineShader, ren.material.shader);
            Assert.Equal(Color.red, ren.emissionColor);
        }

        [Fact]
        public void RangeAndLineOfSightDecideWhereACardMayGo()
        {
            EnterStageWithDeck("Blast", "Strike", "Strike", "Strike", "Strike");
            var p1 = Unit("Player1");
            var blast = Res.Cards.Get("Blast");
            Assert.True(p1.CanCardRunsForPosition(blast, p1.position, blast.range, new Vector3(1, 0, 6)));
            Assert.False(p1.CanCardRunsForPosition(blast, p1.position, blast.range, new Vector3(1, 0, 8)));
            // (4, 3) is as near, but behind the wall at (3, 3).
            Assert.False(p1.CanCardRunsForPosition(blast, p1.position, blast.range, new Vector3(4, 0, 3)));

            // A drop out of range leaves the card in hand.
            Run("down " + HandCard("Blast"), "world 7 0 1", "frames 2", "up", "frames 30");
            Assert.Contains(Unit("Player0").handCards, x => x.id == "Blast");
        }

        [Fact]
        public void TheHandNeverExceedsItsMaximum()
        {
            EnterStageWithDeck("Strike", "Strike", "Strike", "Strike", "Strike", "Strike", "Strike", "Strike", "Strike", "Strike", "Strike", "Strike", "Strike");
            var p0 = Unit("Player0");
            p0.DrawCardsByCount(20);
            Assert.Equal(Character.maxHandCardCount, p0.handCards.Count);
        }

        [Fact]
        public void StaminaLimitsThePath()
        {
            EnterStageWithDeck("Strike", "Strike", "Strike", "Strike", "Strike");
            var p0 = Unit("Player0");
            p0.stamina.value = 2;
            p0.MoveTo(new Vector3(5, 0, 1));
            Run("frames 120");
            Assert.Equal(new Vector3(3, 0, 1), p0.position.value);
            Assert.Equal(0f, p0.stamina.value);
        }

        [Fact]
        public void AHandCardAddedAgainMovesToTheEnd()
        {
            EnterStageWithDeck("Mend", "Blast", "Strike");
            var hand = Unit("Player0").handCards;
            var cards = hand.ToArray();
            hand.Add(cards[0]);
            Assert.Equal(new[] { cards[1], cards[2], cards[0] }, hand);
            // Adding the list's own cards keeps each once, in order.
            hand.AddRange(hand);
            Assert.Equal(new[] { cards[1], cards[2], cards[0] }, hand);
        }
    }
}
