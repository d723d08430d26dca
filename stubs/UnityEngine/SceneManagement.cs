// Stand-in for UnityEngine.SceneManagement: scenes load at the end of the frame from the builder
// the host registered under their name; additive loads, unloads and the scene events.
using System;
using UnityEngine.Events;
using UnityEngine.Hosting;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        readonly SceneData data;

        internal Scene(SceneData data) { this.data = data; }

        public string name { get { return data != null ? data.name : null; } }
        public int handle { get { return data != null ? data.handle : 0; } }
        public bool isLoaded { get { return data != null && data.isLoaded; } }
        internal SceneData Data { get { return data; } }

        public static bool operator ==(Scene a, Scene b) { return a.handle == b.handle; }
        public static bool operator !=(Scene a, Scene b) { return a.handle != b.handle; }
        public override bool Equals(object other) { return other is Scene && this == (Scene)other; }
        public override int GetHashCode() { return handle; }
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        internal static void ClearEvents()
        {
            sceneLoaded = null;
            sceneUnloaded = null;
            activeSceneChanged = null;
        }

        internal static void RaiseLoaded(Scene scene, LoadSceneMode mode)
        {
            if (sceneLoaded != null) sceneLoaded(scene, mode);
        }

        internal static void RaiseUnloaded(Scene scene)
        {
            if (sceneUnloaded != null) sceneUnloaded(scene);
        }

        public static Scene GetActiveScene() { return new Scene(Engine.ActiveScene); }

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            Scene old = GetActiveScene();
            Engine.ActiveScene = scene.Data;
            if (activeSceneChanged != null && old != scene) activeSceneChanged(old, scene);
            return true;
        }

        public static Scene GetSceneByName(string name) { return new Scene(Engine.FindScene(name)); }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

        public static void LoadScene(string sceneName, LoadSceneMode mode) { Engine.RequestLoad(sceneName, mode); }

        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return Engine.RequestLoad(sceneName, mode); }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            SceneData s = Engine.FindScene(sceneName);
            if (s == null) throw new ArgumentException("Scene to unload is invalid");
            return Engine.RequestUnload(s);
        }
    }
}
