using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>Each test starts the engine stand-in afresh, with its own persistentDataPath, and collects the log.</summary>
    public abstract class EngineTest : IDisposable
    {
        protected readonly string DataDir;
        protected readonly List<string> Log = new List<string>();

        protected EngineTest()
        {
            Engine.Reset();
            DataDir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            Application.persistentDataPath = DataDir;
            Application.logMessageReceived += (condition, stack, type) => Log.Add(type + ": " + condition);
        }

        public virtual void Dispose()
        {
            Engine.Reset();
            try { Directory.Delete(DataDir, true); } catch (IOException) { }
        }

        /// <summary>Runs frames until the condition holds; fails the test if it never does.</summary>
        protected void RunUntil(Func<bool> condition, int maxFrames = 600)
        {
            Assert.True(Engine.RunUntil(condition, maxFrames), "condition not met after " + maxFrames + " frames; log:\n" + string.Join("\n", Log));
        }
    }
}
