using System.Linq;
using Xunit;

namespace GameCore.Tests
{
    /// <summary>Card script rules, run through the game's parser and runner on the units of the first stage.</summary>
    public class CardScriptTests : GameTest
    {
        Character p0, p1, mob;

        // The first stage: Player0 20 hp, Player1 14 hp, slimes 6 hp.
        void StartStage()
        {
            EnterFirstStage();
            (p0, p1, mob) = (Unit("Player0"), Unit("Player1"), Unit("Mob0"));
        }

        // As the game runs a stage's or a unit's initial code: parse, set the context, run.
        static object Script(string code, Character user, Character target)
        {
            var cmd = Command<CardCommand>.Parse(code);
            cmd.user = user;
            cmd.target = target;
            return cmd.Run();
        }

        // As the AI plays a card: aim at the unit, then use it from the hand.
        static void Play(Character user, string cardId, Character target)
        {
            user.DrawCardOrCreate(cardId);
            user.selectedPosition = target.position;
            user.UseCard(cardId);
        }

        [Fact]
        public void OperatorsAndPropertiesReadTheTarget()
        {
            StartStage();
            Assert.Equal(5f, Script("$hp-1", p0, mob));
            Assert.Equal(40f, Script("$user.hp*2", p0, mob));
            Assert.Equal(true, Script("$hp==6", p0, mob));
            Assert.Equal(false, Script("$hp!=6", p0, mob));
            Assert.Equal(true, Script("$user.hp>=20", p0, mob));
            Assert.Equal(0.5f, Script("50%", p0, mob));
        }

        [Fact]
        public void PrefixChoosesWhoActsAndRemapKeepsIt()
        {
            StartStage();
            Script("target.TakeDamage:2", p0, mob);
            Script("user.TakeDamage:1", p0, mob);
            Assert.Equal((4f, 19f), (mob.hp.value, p0.hp.value));

            // Hit:N is remapped to TakeDamage:N by CardCommand.csv, the prefix stays.
            Assert.Equal("user.TakeDamage", Command<CardCommand>.Parse("user.Hit:2").name);
            Play(p0, "Bite", mob);
            Assert.Equal(2f, mob.hp.value);
        }

        [Fact]
        public void PreEventCancelsOnlyTheNextDamage()
        {
            // Lowering the pending damage is the battle test's Guard.
            StartStage();
            Script("CreaserAvoidNext:TakeDamage", p1, p1);
            Script("TakeDamage:5", mob, p1);
            Assert.Equal(14f, p1.hp.value);
            Script("TakeDamage:5", mob, p1);
            Assert.Equal(9f, p1.hp.value);
        }

        [Fact]
        public void EndlessLoopGuardStopsAfterAThousandRunsInAFrame()
        {
            StartStage();
            Script("AddBuff:Guard,2000", p1, p1);
            expectedErrors = 1; // the guard logs the endless loop once
            Script("TakeDamage:5", mob, p1);
            // The 2000 stacks would each run the handler; the guard stops after 1001 runs.
            Assert.Equal((14f, 999), (p1.hp.value, p1.GetBuffCount("Guard")));
            // The count starts again in the next frame.
            Run("frames 1");
            Script("TakeDamage:5", mob, p1);
            Assert.Equal(0, p1.GetBuffCount("Guard"));
        }

        [Fact]
        public void SetChildPutsANodeOfTheSameParentAtTheIndex()
        {
            StartStage();
            var cmd = Command<CardCommand>.Parse("f:a,b,c");
            var (a, b, c) = (cmd.child0, cmd.child1, cmd.child2);
            cmd.SetChild(1, b);
            Assert.Equal(new[] { a, b, c }, cmd.children);
            // c takes a's place and leaves its own.
            cmd.SetChild(0, c);
            Assert.Equal(new[] { c, b }, cmd.children);
            Assert.Same(cmd, c.parent);
        }

        [Fact]
        public void AnEffectThatIsNotThereIsOnlyLogged()
        {
            StartStage();
            var exceptions = UnityEngine.Debug.exceptionCount;
            expectedErrors = 1; // the missing resource
            Script("ShowEffect:NoSuchEffect", p0, mob);
            Run("frames 2");
            Assert.Equal(exceptions, UnityEngine.Debug.exceptionCount);
        }

        [Fact]
        public void ConditionThatFailsDoesNothing()
        {
            StartStage();
            Play(p0, "Execute", mob);
            Assert.Equal((6f, false), (mob.hp.value, mob.isDied));
            Script("TakeDamage:1", p0, mob);
            Play(p0, "Execute", mob);
            Assert.True(mob.isDied);
        }

        [Fact]
        public void OrderingConditionsReadNamesThroughTheResolver()
        {
            System.Func<string, object> values = x => x == "hp" ? 6f : null;
            Assert.True(ConditionExpression.Create("hp>5", values));
            Assert.False(ConditionExpression.Create("hp<=5", values));
            Assert.True(ConditionExpression.Create("5<hp", values));
        }

        [Fact]
        public void YellowTokenHighlightsItsText()
        {
            Assert.Equal("受到<color=yellow>眩晕</color>", new CardCommandInfo().GetDecoratedDescription("受到{yellow:眩晕}"));
        }

        [Fact]
        public void CardsThatQuoteEachOtherListEachOtherOnce()
        {
            Start();
            var a = new CardInfo { id = "A", code = "TakeDamage:1" };
            var b = new CardInfo { id = "B", code = "TakeDamage:2" };
            a.command.quotedCards = new System.Collections.Generic.List<CardInfo> { b };
            b.command.quotedCards = new System.Collections.Generic.List<CardInfo> { a };
            Assert.Equal(new[] { a, b }, a.quotedCards);
            Assert.Equal(new[] { b, a }, b.quotedCards);
        }
    }
}
