using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GameCore.Tests
{
    /// <summary>
    /// Starts the game through the player host, as the start command does, with its own empty save folder.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "gamecore-test-" + Guid.NewGuid().ToString("N"));

        protected GameTest()
        {
            Directory.CreateDirectory(dataPath);
            Environment.SetEnvironmentVariable("GAMECORE_DATA", dataPath);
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

        public virtual void Dispose()
        {
            Host.Quit();
            Host.Reset();
            try { Directory.Delete(dataPath, true); } catch (IOException) { }
        }
    }
}
