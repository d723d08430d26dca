// The stand-in engine's runtime: the object registry, the lifecycle in Unity's order, the frame
// loop on a virtual clock, scenes built by host-registered builders, and the host's controls
// (input, clicks, reset). Unity itself is not available here; this is what runs the scripts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine.Hosting
{
    internal sealed class SceneData
    {
        static int nextHandle = 1;
        internal readonly int handle = nextHandle++;
        internal readonly string name;
        internal readonly List<GameObject> roots = new List<GameObject>();
        internal bool isLoaded;

        internal SceneData(string name) { this.name = name; }
    }

    /// <summary>The host's side of the stand-in engine: scenes, frames, time, input and reset.</summary>
    public static class Engine
    {
        /// <summary>Virtual seconds per frame, before Time.timeScale.</summary>
        public static float FrameTime = 1f / 30f;

        /// <summary>Real seconds a frame waits for pending network requests to finish.</summary>
        public static int NetworkWaitSeconds = 30;

        static readonly List<GameObject> gameObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<SceneData> scenes = new List<SceneData>();
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly List<Action> pendingSceneOps = new List<Action>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<KeyValuePair<Object, float>> timedDestroys = new List<KeyValuePair<Object, float>>();
        static readonly List<KeyValuePair<Task, Action>> pendingIO = new List<KeyValuePair<Task, Action>>();
        static readonly List<GameObject> constructing = new List<GameObject>();
        static int constructionDepth;
        static SceneData activeScene;
        static SceneData buildingScene;
        static SceneData dontDestroyScene;

        /// <summary>Raised by Reset so stand-ins can clear their own state.</summary>
        public static event Action Resetting;

        /// <summary>Every URL given to Application.OpenURL, in order.</summary>
        public static readonly List<string> OpenedUrls = new List<string>();

        public static bool QuitRequested { get; internal set; }

        /// <summary>Folder of the persistent data (PlayerPrefs, caches).</summary>
        public static string DataPath { get; private set; }

        static Engine()
        {
            DataPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PlayerData");
        }

        internal static SceneData DontDestroyScene
        {
            get
            {
                if (dontDestroyScene == null) { dontDestroyScene = new SceneData("DontDestroyOnLoad"); dontDestroyScene.isLoaded = true; }
                return dontDestroyScene;
            }
        }

        internal static SceneData ActiveScene { get { return activeScene; } set { activeScene = value; } }

        internal static SceneData SceneForNewObjects
        {
            get
            {
                if (buildingScene != null) return buildingScene;
                if (activeScene == null)
                {
                    activeScene = new SceneData("Untitled") { isLoaded = true };
                    scenes.Add(activeScene);
                }
                return activeScene;
            }
        }

        /// <summary>Clears every object, scene, timer and input and points persistent data at a folder.</summary>
        public static void Reset(string dataPath = null)
        {
            foreach (GameObject g in gameObjects.ToArray()) g.OnEngineDestroy();
            gameObjects.Clear();
            behaviours.Clear();
            scenes.Clear();
            pendingSceneOps.Clear();
            destroyQueue.Clear();
            timedDestroys.Clear();
            pendingIO.Clear();
            constructing.Clear();
            constructionDepth = 0;
            activeScene = null;
            buildingScene = null;
            dontDestroyScene = null;
            OpenedUrls.Clear();
            QuitRequested = false;
            Scheduler.Clear();
            Time.Reset();
            Input.Reset();
            SceneManager.ClearEvents();
            Screen.Reset();
            if (dataPath != null) DataPath = dataPath;
            Directory.CreateDirectory(DataPath);
            PlayerPrefs.Load();
            Resources.ClearCache();
            if (Resetting != null) Resetting();
        }

        // ---------------------------------------------------------------- scenes

        /// <summary>Registers the builder that creates a scene's objects when the scene loads.</summary>
        public static void RegisterScene(string name, Action build) { builders[name] = build; }

        public static bool HasScene(string name) { return name != null && builders.ContainsKey(name); }

        /// <summary>Loads a scene now, as the player does with its first scene.</summary>
        public static void LoadFirstScene(string name)
        {
            // Scenes exist here only as builders given to RegisterScene, not as scene files in the
            // build settings; an unknown name logs Unity's error text and nothing is loaded.
            if (!HasScene(name)) { Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings."); return; }
            LoadNow(name, LoadSceneMode.Single, null);
        }

        internal static AsyncOperation RequestLoad(string name, LoadSceneMode mode)
        {
            if (!HasScene(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.\nTo add a scene to the build settings use the menu File->Build Settings...");
                return null;
            }
            var op = new AsyncOperation();
            pendingSceneOps.Add(() => LoadNow(name, mode, op));
            return op;
        }

        internal static AsyncOperation RequestUnload(SceneData scene)
        {
            var op = new AsyncOperation();
            pendingSceneOps.Add(() => { UnloadNow(scene); op.Complete(); });
            return op;
        }

        static void LoadNow(string name, LoadSceneMode mode, AsyncOperation op)
        {
            if (mode == LoadSceneMode.Single)
                foreach (SceneData s in scenes.Where(x => x.isLoaded).ToArray()) UnloadNow(s);
            var scene = new SceneData(name);
            scenes.Add(scene);
            if (mode == LoadSceneMode.Single || activeScene == null || !activeScene.isLoaded) activeScene = scene;
            BeginConstruction();
            SceneData previous = buildingScene;
            buildingScene = scene;
            try { builders[name](); }
            catch (Exception e) { Debug.LogException(e); }
            finally { buildingScene = previous; }
            scene.isLoaded = true;
            EndConstruction();
            if (op != null) op.Complete();
            SceneManager.RaiseLoaded(new Scene(scene), mode);
        }

        static void UnloadNow(SceneData scene)
        {
            if (!scene.isLoaded) return;
            foreach (GameObject root in scene.roots.ToArray()) DestroyNow(root);
            scene.isLoaded = false;
            scenes.Remove(scene);
            if (activeScene == scene) activeScene = scenes.FirstOrDefault(s => s.isLoaded);
            SceneManager.RaiseUnloaded(new Scene(scene));
        }

        internal static SceneData FindScene(string name) { return scenes.LastOrDefault(s => s.isLoaded && s.name == name); }

        // ---------------------------------------------------------------- objects and lifecycle

        internal static void BeginConstruction() { constructionDepth++; }

        internal static void EndConstruction()
        {
            if (--constructionDepth > 0) return;
            GameObject[] built = constructing.ToArray();
            constructing.Clear();
            foreach (GameObject g in built) g.underConstruction = false;
            foreach (GameObject g in built) if (!g.destroyed) RefreshObject(g);
        }

        internal static void RegisterGameObject(GameObject g)
        {
            gameObjects.Add(g);
            if (constructionDepth > 0) { g.underConstruction = true; constructing.Add(g); }
        }

        /// <summary>Every object of the loaded scenes, active or not, in creation order.</summary>
        public static IEnumerable<GameObject> LiveObjects() { return gameObjects.Where(g => !g.destroyed).ToArray(); }

        internal static IEnumerable<Object> FindLiveObjects(Type type)
        {
            foreach (GameObject g in LiveObjects())
            {
                if (!g.activeInHierarchy || g.underConstruction) continue;
                if (type.IsInstanceOfType(g)) { yield return g; continue; }
                foreach (Component c in g.components.ToArray())
                    if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        /// <summary>Whether the object has that name, or its path ends with that path ("List/3"; from the root with a leading "/").</summary>
        public static bool IsAt(GameObject g, string nameOrPath)
        {
            if (!nameOrPath.Contains("/")) return g.name == nameOrPath;
            string path = PathOf(g);
            if (nameOrPath.StartsWith("/")) return path == nameOrPath.Substring(1);
            return path == nameOrPath || path.EndsWith("/" + nameOrPath);
        }

        public static string PathOf(GameObject g)
        {
            var names = new List<string>();
            for (Transform t = g.transform; t != null; t = t.parent) names.Insert(0, t.gameObject.name);
            return string.Join("/", names);
        }

        internal static void OnComponentAdded(Component c)
        {
            var mb = c as MonoBehaviour;
            if (mb != null) behaviours.Add(mb);
            if (!c.gameObject.underConstruction) RefreshComponent(c);
        }

        internal static RectTransform UpgradeToRectTransform(GameObject g)
        {
            Transform old = g.transform;
            var rt = new RectTransform();
            rt.owner = g;
            rt.name = g.name;
            rt.localPosition = old.localPosition;
            rt.localRotation = old.localRotation;
            rt.localScale = old.localScale;
            rt.parentTransform = old.parentTransform;
            if (old.parentTransform != null) old.parentTransform.children[old.parentTransform.children.IndexOf(old)] = rt;
            foreach (Transform child in old.children) { child.parentTransform = rt; rt.children.Add(child); }
            old.children.Clear();
            g.components[0] = rt;
            old.destroyed = true;
            return rt;
        }

        /// <summary>Brings an object's components up to date with its active state: Awake once, then OnEnable/OnDisable.</summary>
        internal static void RefreshObject(GameObject g)
        {
            if (g.underConstruction) return;
            foreach (Component c in g.components.ToArray()) RefreshComponent(c);
        }

        internal static void RefreshHierarchy(GameObject g)
        {
            foreach (GameObject x in g.Hierarchy().ToArray()) RefreshObject(x);
        }

        internal static void RefreshComponent(Component c)
        {
            GameObject g = c.gameObject;
            if (g == null || g.underConstruction || c.destroyed) return;
            if (!c.awoken && g.activeInHierarchy)
            {
                c.awoken = true;
                c.EngineAwake();
                var mb = c as MonoBehaviour;
                if (mb != null) Messages.Call(mb, Messages.For(mb).Awake);
                if (c.destroyed) return;
            }
            bool shouldEnable = c.awoken && !c.destroyed && g.activeInHierarchy && c.IsEnabledFlag;
            if (shouldEnable == c.enableCalled) return;
            c.enableCalled = shouldEnable;
            var b = c as MonoBehaviour;
            if (shouldEnable)
            {
                c.EngineEnable();
                if (b != null) Messages.Call(b, Messages.For(b).OnEnable);
            }
            else
            {
                c.EngineDisable();
                if (b != null)
                {
                    Messages.Call(b, Messages.For(b).OnDisable);
                    if (!g.activeInHierarchy) Scheduler.StopAll(b);
                }
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (delay > 0f) timedDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
            else if (!destroyQueue.Contains(obj)) destroyQueue.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            var g = obj as GameObject;
            var c = obj as Component;
            if (c is Transform) g = c.gameObject;
            if (g != null)
            {
                GameObject[] all = g.Hierarchy().ToArray();
                foreach (GameObject x in all)
                    foreach (Component comp in x.components.ToArray()) Disable(comp);
                foreach (GameObject x in all)
                    foreach (Component comp in x.components.ToArray()) CallDestroy(comp);
                if (g.transform.parentTransform != null) g.transform.parentTransform.children.Remove(g.transform);
                if (g.sceneData != null) g.sceneData.roots.Remove(g);
                foreach (GameObject x in all) x.OnEngineDestroy();
                gameObjects.RemoveAll(x => x.destroyed);
                behaviours.RemoveAll(b => b.destroyed);
            }
            else if (c != null)
            {
                Disable(c);
                CallDestroy(c);
                c.gameObject.components.Remove(c);
                c.OnEngineDestroy();
                var mb = c as MonoBehaviour;
                if (mb != null) behaviours.Remove(mb);
            }
            else obj.OnEngineDestroy();
        }

        static void Disable(Component c)
        {
            if (!c.enableCalled) return;
            c.enableCalled = false;
            c.EngineDisable();
            var mb = c as MonoBehaviour;
            if (mb != null) Messages.Call(mb, Messages.For(mb).OnDisable);
        }

        static void CallDestroy(Component c)
        {
            var mb = c as MonoBehaviour;
            if (mb != null) Scheduler.StopAll(mb);
            if (!c.awoken || c.destroyed) return;
            c.EngineDestroy();
            if (mb != null) Messages.Call(mb, Messages.For(mb).OnDestroy);
        }

        static void ProcessDestroys()
        {
            for (int i = timedDestroys.Count - 1; i >= 0; i--)
            {
                if (Time.time < timedDestroys[i].Value) continue;
                destroyQueue.Add(timedDestroys[i].Key);
                timedDestroys.RemoveAt(i);
            }
            while (destroyQueue.Count > 0)
            {
                Object o = destroyQueue[0];
                destroyQueue.RemoveAt(0);
                DestroyNow(o);
            }
        }

        // ---------------------------------------------------------------- frames

        /// <summary>Tracks a background task (a network request) that frames wait for before they run.</summary>
        internal static void TrackIO(Task task, Action complete) { lock (pendingIO) pendingIO.Add(new KeyValuePair<Task, Action>(task, complete)); }

        /// <summary>Waits for the transfers started so far and lands their results on the main thread.</summary>
        static void WaitForIO()
        {
            KeyValuePair<Task, Action>[] tasks;
            lock (pendingIO) { tasks = pendingIO.ToArray(); pendingIO.Clear(); }
            foreach (KeyValuePair<Task, Action> t in tasks)
            {
                try { t.Key.Wait(TimeSpan.FromSeconds(NetworkWaitSeconds)); } catch (AggregateException) { }
                if (!t.Key.IsCompleted) { lock (pendingIO) pendingIO.Add(t); continue; }
                try { t.Value(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        /// <summary>Update (or LateUpdate) of every started, enabled behaviour, through delegates bound once.</summary>
        static void RunUpdates(bool late)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (b.destroyed || !b.enableCalled || !b.started) continue;
                Action call = late ? b.lateUpdateCall : b.updateCall;
                if (call == null)
                {
                    System.Reflection.MethodInfo m = late ? Messages.For(b).LateUpdate : Messages.For(b).Update;
                    if (m == null) continue;
                    call = Messages.Bind(b, m);
                    if (late) b.lateUpdateCall = call; else b.updateCall = call;
                }
                call();
            }
        }

        static void RunStarts()
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (b.started || b.destroyed || !b.enableCalled) continue;
                b.started = true;
                System.Reflection.MethodInfo start = Messages.For(b).Start;
                if (start == null) continue;
                object r = Messages.Call(b, start);
                var routine = r as System.Collections.IEnumerator;
                if (routine != null && !b.destroyed && b.gameObject.activeInHierarchy) Scheduler.Start(b, routine);
            }
        }

        /// <summary>Runs one frame in Unity's order.</summary>
        public static void Step()
        {
            Time.Advance(FrameTime);
            // The clock moves by the fixed FrameTime each frame rather than by measured real time
            // as in Unity, so at the default 1/30 s thirty Steps make one virtual second however
            // fast the host runs them.
            WaitForIO();
            Input.BeginFrame();
            RunStarts();
            RunUpdates(false);
            Scheduler.RunFrame();
            RunUpdates(true);
            ProcessDestroys();
            Camera.RenderAll();
            Scheduler.RunEndOfFrame();
            ProcessDestroys();
            // Loads and unloads asked for during the frame run here whole, after the end-of-frame
            // work, so a load's AsyncOperation completes at the end of the frame that requested
            // it; Unity's asynchronous loads can take several frames and report progress
            // meanwhile.
            while (pendingSceneOps.Count > 0)
            {
                Action op = pendingSceneOps[0];
                pendingSceneOps.RemoveAt(0);
                op();
            }
            Input.EndFrame();
        }

        /// <summary>Runs frames until the given game seconds (unscaled) have passed or the app quits.</summary>
        public static void Run(float seconds)
        {
            float end = Time.unscaledTime + seconds;
            while (Time.unscaledTime + FrameTime * 0.5f < end && !QuitRequested) Step();
        }

        /// <summary>Runs frames until the condition holds or the seconds pass; returns whether it held.</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds)
        {
            float end = Time.unscaledTime + maxSeconds;
            while (!condition())
            {
                if (Time.unscaledTime >= end || QuitRequested) return false;
                Step();
            }
            return true;
        }

        /// <summary>Ends the player: OnApplicationQuit, then every object is destroyed.</summary>
        internal static void Quit()
        {
            if (QuitRequested) return;
            QuitRequested = true;
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (!b.destroyed) Messages.Call(b, Messages.For(b).OnApplicationQuit);
            PlayerPrefs.Save();
            foreach (SceneData s in scenes.Where(x => x.isLoaded).ToArray()) UnloadNow(s);
            if (dontDestroyScene != null) foreach (GameObject g in dontDestroyScene.roots.ToArray()) DestroyNow(g);
        }

        // ---------------------------------------------------------------- host input

        /// <summary>Presses a key for the next frame.</summary>
        public static void PressKey(KeyCode key) { Input.Press(key); }

        public static void SetAxis(string axis, float value) { Input.SetAxis(axis, value); }

        /// <summary>Presses the active, interactable button or toggle on the object of that name (or path end, "a/b");
        /// "NAME#N" presses it on the Nth active object of that name, counted in creation order.</summary>
        public static bool Click(string objectName)
        {
            int nth = 0, hash = objectName.LastIndexOf('#');
            if (hash > 0 && int.TryParse(objectName.Substring(hash + 1), out nth)) objectName = objectName.Substring(0, hash);
            foreach (GameObject g in LiveObjects())
            {
                if (!g.activeInHierarchy || !IsAt(g, objectName) || --nth > 0) continue;
                var button = g.GetComponent<UI.Button>();
                if (button != null && button.isActiveAndEnabled && button.interactable) { button.Press(); return true; }
                var toggle = g.GetComponent<UI.Toggle>();
                if (toggle != null && toggle.isActiveAndEnabled && toggle.interactable) { toggle.isOn = !toggle.isOn; return true; }
                if (nth == 0) return false;
            }
            return false;
        }

        /// <summary>The active scene's name and every active Text with its path, as the Player's "show" prints them.</summary>
        public static IEnumerable<string> DescribeScreen()
        {
            yield return "scene: " + (activeScene != null ? activeScene.name : "");
            foreach (GameObject g in LiveObjects())
            {
                if (!g.activeInHierarchy) continue;
                var text = g.GetComponent<UI.Text>();
                if (text != null && text.enabled) yield return PathOf(g) + ": " + text.text;
            }
        }
    }
}
