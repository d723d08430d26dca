// Base of the tests: each starts from a reset engine with its own data folder (fresh PlayerPrefs)
// and the Player's scene builders registered. Tests run one at a time: the code keeps static state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Player;
using UnityEngine;
using UnityEngine.Hosting;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public abstract class EngineTest : IDisposable
    {
        protected readonly string DataFolder;

        /// <summary>Every log line (Debug.Log, analytics) since the test began.</summary>
        protected readonly List<string> Logs = new List<string>();

        protected EngineTest()
        {
            DataFolder = Path.Combine(Path.GetTempPath(), "lordavio-tests", Guid.NewGuid().ToString("N"));
            Engine.Reset(DataFolder);
            Scenes.RegisterAll();
            Application.logMessageReceived += Record;
        }

        void Record(string message, string stackTrace, LogType type) { Logs.Add(message); }

        protected static string ActiveScene { get { return SceneManager.GetActiveScene().name; } }

        /// <summary>Runs frames until the scene is active; fails after the given game seconds.</summary>
        protected static void RunUntilScene(string scene, float maxSeconds = 20f)
        {
            Assert.True(Engine.RunUntil(() => ActiveScene == scene, maxSeconds), "still in " + ActiveScene + ", not " + scene);
        }

        /// <summary>Sets a CxApi variable on the loaded settings until the engine resets.</summary>
        protected static void SetVariable(string name, string value)
        {
            var settings = Resources.Load<CoreX.AppSettings>("CoreX/Settings");
            settings.variables = settings.variables.Where(v => v.name != name)
                .Concat(new[] { new CoreX.AppSettings.Variable { name = name, value = value } }).ToArray();
        }

        /// <summary>Starts the app at fetch-content and runs it into the menu's first frame.</summary>
        protected static void StartApp(float maxSeconds = 20f)
        {
            Engine.LoadFirstScene("fetch-content");
            RunUntilScene("menu", maxSeconds);
            Engine.Step();
        }

        public virtual void Dispose()
        {
            Application.logMessageReceived -= Record;
            if (CoreX.CxApi.VR.IsVREnabled()) { CoreX.CxApi.VR.EnableVR(false); Engine.Step(); }
            Engine.Reset();
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
        }
    }
}
