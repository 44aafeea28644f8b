using System;
using System.Linq;
using Xunit;

namespace GameCore.Tests
{
    public class BattleTests : GameTest
    {
        static string S()
        {
            return string.Join(" | ", Character.all.Where(x => x).Select(c => $"{c.name} {c.position.value} hp={c.hp.value} en={c.energy.value} ph={c.phase.value} hand={string.Join(",", c.handCards.Select(x => x.id))}")) + " scene=" + Util.app.currentScene?.id;
        }

        [Fact]
        public void Scratch()
        {
            var log = new System.IO.StreamWriter("/tmp/d11/log.txt") { AutoFlush = true };
            var old = Console.Out;
            Console.SetOut(log);
            try {
                Start("", "frames 60", "click NewGame", "frames 60", "click Continue", "frames 60", "click Continue", "frames 120");
                Console.WriteLine("0 " + S());
                for (int i = 1; i < 25 && Util.app.currentScene?.id == "StageScene"; i++) {
                    Run("click EndTurn", "frames 600");
                    Console.WriteLine(i + " f=" + UnityEngine.Time.frameCount + " " + S());
                }
            } finally { Console.SetOut(old); log.Close(); }
        }
    }
}
