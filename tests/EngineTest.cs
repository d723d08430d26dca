// Base of the tests: each starts from a reset engine with its own data folder (fresh PlayerPrefs)
// and the Player's scene builders registered. Tests run one at a time: the code keeps static state.
using System;
using System.IO;
using Player;
using UnityEngine.Hosting;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public abstract class EngineTest : IDisposable
    {
        protected readonly string DataFolder;

        protected EngineTest()
        {
            DataFolder = Path.Combine(Path.GetTempPath(), "lordavio-tests", Guid.NewGuid().ToString("N"));
            Engine.Reset(DataFolder);
            Scenes.RegisterAll();
        }

        public virtual void Dispose()
        {
            Engine.Reset();
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
        }
    }
}
