// Stand-in for Unity's Time (a virtual clock the host advances), Input (fed by the host), Debug
// (writes to the console), Application, Screen and SystemInfo of a stand-in Android device, and
// UnityEngine.Random.
using System;
using System.Collections.Generic;
using UnityEngine.Hosting;

namespace UnityEngine
{
    public static class Time
    {
        static float scale = 1f;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static float smoothDeltaTime { get; private set; }
        public static int frameCount { get; private set; }

        public static float timeScale
        {
            get { return scale; }
            set
            {
                if (value < 0f) throw new ArgumentException("Time.timeScale can't be negative.");
                scale = value;
            }
        }

        internal static void Reset()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = realtimeSinceStartup = smoothDeltaTime = 0f;
            frameCount = 0;
            scale = 1f;
        }

        internal static void Advance(float step)
        {
            frameCount++;
            unscaledDeltaTime = step;
            unscaledTime += step;
            // Advances by the host's step rather than by wall-clock time as in Unity, so it never
            // moves between frames.
            realtimeSinceStartup += step;
            deltaTime = step * scale;
            time += deltaTime;
            // No smoothing here: Unity averages over recent frames, this stub copies the last
            // delta.
            smoothDeltaTime = deltaTime;
        }
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        Menu = 319,
        Mouse0 = 323, Mouse1, Mouse2,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> pending = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        internal static void Reset() { pending.Clear(); down.Clear(); axes.Clear(); }
        internal static void Press(KeyCode key) { pending.Add(key); }
        internal static void SetAxis(string axis, float value) { axes[axis] = value; }

        internal static void BeginFrame()
        {
            down.Clear();
            foreach (KeyCode k in pending) down.Add(k);
            pending.Clear();
        }

        internal static void EndFrame() { down.Clear(); }

        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        /// <summary>
        /// True only in the frame after Press, like GetKeyDown; Unity's GetKey stays true for as
        /// long as the key is held.
        /// </summary>
        public static bool GetKey(KeyCode key) { return down.Contains(key); }

        public static float GetAxis(string axisName)
        {
            float v;
            // An axis never set gives 0 here; Unity throws an ArgumentException for an axis that
            // is not set up.
            return axes.TryGetValue(axisName, out v) ? v : 0f;
        }
    }

    public enum LogType
    {
        Error = 0,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public static class Debug
    {
        static void Write(LogType type, string message, string stackTrace)
        {
            string prefix = type == LogType.Log ? "" : type == LogType.Warning ? "Warning: " : type == LogType.Exception ? "Exception: " : "Error: ";
            Console.WriteLine(prefix + message);
            // Log, warning and error pass an empty stack trace to listeners, whereas Unity passes
            // the calling stack.
            Application.RaiseLog(message, stackTrace, type);
        }

        public static void Log(object message) { Write(LogType.Log, message == null ? "Null" : message.ToString(), ""); }
        public static void LogWarning(object message) { Write(LogType.Warning, message == null ? "Null" : message.ToString(), ""); }
        public static void LogError(object message) { Write(LogType.Error, message == null ? "Null" : message.ToString(), ""); }
        public static void LogException(Exception exception) { Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? ""); }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);

        public static event LogCallback logMessageReceived;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            if (logMessageReceived != null) logMessageReceived(condition, stackTrace, type);
        }

        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static bool isEditor { get { return false; } }
        public static string version { get; set; } = "1.0";
        public static string identifier { get; set; } = "com.standin.app";
        public static string dataPath { get { return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'); } }
        public static string streamingAssetsPath { get { return System.IO.Path.Combine(dataPath, "StreamingAssets"); } }

        [Obsolete("Use SceneManager.LoadScene")]
        public static void LoadLevel(string name) { SceneManagement.SceneManager.LoadScene(name); }

        [Obsolete("Use SceneManager.GetActiveScene().name")]
        public static string loadedLevelName { get { return SceneManagement.SceneManager.GetActiveScene().name; } }

        /// <summary>A scene can be loaded when the host has registered its builder.</summary>
        public static bool CanStreamedLevelBeLoaded(string levelName) { return Engine.HasScene(levelName); }

        /// <summary>Opening a URL is logged; the host has no browser.</summary>
        public static void OpenURL(string url)
        {
            Engine.OpenedUrls.Add(url);
            Console.WriteLine("OpenURL: " + url);
        }

        public static void Quit() { Engine.Quit(); }

        public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback delegateMethod)
        {
            // The callback runs at once, before this returns, where Unity calls it later.
            if (delegateMethod != null) delegateMethod(SystemInfo.deviceUniqueIdentifier, true, "");
            return true;
        }
    }

    public enum ScreenOrientation
    {
        LandscapeLeft = 3
    }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    /// <summary>The screen of the stand-in Android device (1920x1080 in landscape, 420 dpi).</summary>
    public static class Screen
    {
        public static int width { get; private set; }
        public static int height { get; private set; }
        public static float dpi { get { return 420f; } }
        public static ScreenOrientation orientation { get; set; }
        public static int sleepTimeout { get; set; }

        static Screen() { Reset(); }

        internal static void Reset()
        {
            width = 1920;
            height = 1080;
            orientation = ScreenOrientation.LandscapeLeft;
            sleepTimeout = SleepTimeout.SystemSetting;
        }
    }

    public enum DeviceType
    {
        Handheld = 1
    }

    /// <summary>The stand-in Android device: it supports compute shaders and has a gyroscope.</summary>
    public static class SystemInfo
    {
        public static string deviceModel { get { return "StandIn Android Phone"; } }
        public static DeviceType deviceType { get { return DeviceType.Handheld; } }
        public static string deviceUniqueIdentifier { get { return "standin-device-0001"; } }
        public static string operatingSystem { get { return "Android OS 9 / API-28"; } }
        public static string processorType { get { return "ARMv8 (StandIn)"; } }
        public static int graphicsDeviceID { get { return 1; } }
        public static string graphicsDeviceName { get { return "StandIn GPU"; } }
        public static bool supportsComputeShaders { get { return true; } }
        public static bool supportsGyroscope { get { return true; } }
    }

    public static class Random
    {
        static System.Random rng = new System.Random();

        /// <summary>
        /// Seeding gives a repeatable sequence, but not Unity's for the same seed, since
        /// System.Random draws the numbers.
        /// </summary>
        public static void InitState(int seed) { rng = new System.Random(seed); }

        /// <summary>Min inclusive, max exclusive (or min when max is not greater).</summary>
        public static int Range(int min, int max) { return max > min ? rng.Next(min, max) : min; }

        /// <summary>Min and max inclusive.</summary>
        public static float Range(float min, float max) { return min + (float)rng.NextDouble() * (max - min); }
    }
}
