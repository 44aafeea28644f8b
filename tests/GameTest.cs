using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GameCore.Tests
{
    /// <summary>
    /// Starts the game through the player host, as the start command does, with its own empty save folder.
    /// A test fails when the game logged an error or an exception, unless it expects them in expectedErrors.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "gamecore-test-" + Guid.NewGuid().ToString("N"));
        protected int expectedErrors;
        readonly int loggedBefore = Debug.errorCount + Debug.exceptionCount;
        readonly StringWriter errorLog = new StringWriter();
        readonly TextWriter stderr = Console.Error;

        protected GameTest()
        {
            Directory.CreateDirectory(dataPath);
            Environment.SetEnvironmentVariable("GAMECORE_DATA", dataPath);
            Console.SetError(errorLog);
        }

        /// <summary>Boots with the parameter, then runs each input-device command line.</summary>
        protected void Start(string parameter = "", params string[] commands)
        {
            Host.Boot(parameter);
            Run(commands);
        }

        protected void Run(params string[] commands)
        {
            foreach (var c in commands) Host.Run(c);
        }

        protected static GameObject Find(string path) => Host.Find(path);

        /// <summary>The text of the Text component at that path.</summary>
        protected static string Text(string path) => Find(path).GetComponent<UnityEngine.UI.Text>().text;

        /// <summary>Title, New Game, character select and intro by typed input, up to the first round of the first stage.</summary>
        protected void EnterFirstStage() =>
            Start("", "frames 60", "click NewGame", "frames 60", "click Continue", "frames 60", "click Continue", "frames 120");

        /// <summary>A unit of the stage by name: Player0, Player1, Mob0 ...</summary>
        protected static Character Unit(string name) => Character.all.First(x => x && x.name == name);

        /// <summary>The current unit's hand card of that id, by its place in the hand: the n-th card clone under the HUD's CardGroup.</summary>
        protected static string HandCard(string cardId) =>
            "CardGroup/Card(Clone)#" + StageScene.main.curTurnCha.value.handCards.FindIndex(x => x.id == cardId);

        /// <summary>Runs the action under a culture whose decimal separator is a comma (de-DE), then restores the culture.</summary>
        protected static void UnderCommaDecimalCulture(Action action)
        {
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try { action(); }
            finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
        }

        protected static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 0.01f, actual.ToString());

        public virtual void Dispose()
        {
            Host.Quit();
            Host.Reset();
            Console.SetError(stderr);
            try { Directory.Delete(dataPath, true); } catch (IOException) { }
            Assert.True(Debug.errorCount + Debug.exceptionCount - loggedBefore == expectedErrors, errorLog.ToString());
        }
    }
}
