/*
 * Gives the app one static facade over build settings, analytics, notifications, ads, VR mode and
 * input, with a single component kept alive across scenes. Settings are looked up with
 * Resources.Load on each access and fall back to the engine's version and identifier when the
 * AppSettings asset is absent. Ads keep module-wide state: one cached-ad flag and a set of
 * prepared experience-ad modes, each consumed when shown before a scene load. A VR switch sets a
 * switching flag, and a coroutine on InternalUtil's runtime behaviour applies the mode one frame
 * later, updates the scene's viewer and reports its camera. Analytics and notifications only write
 * to the log.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using LORDAVIO.Internal;

namespace CoreX
{
    /// <summary>
    /// Ads.PrepareExperienceAd resolves Current to VR or Normal from the present VR flag, so only
    /// those two are ever stored.
    /// </summary>
    public enum PrepareExperienceAdMode
    {
        Normal,
        VR,
        Current
    }

    /// <summary>
    /// The app's framework entry: a component the first scene creates and keeps across scenes. Its
    /// APIs are static; the object also runs their coroutines.
    /// </summary>
    public class CxApi : MonoBehaviour
    {
        /// <summary>
        /// Holds the first CxApi to wake; any later copy destroys its own GameObject, so one
        /// instance survives scene loads.
        /// </summary>
        static CxApi _instance;

        void Awake()
        {
            // A later CxApi removes its whole GameObject, components included, and returns before
            // touching _instance.
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }
            _instance = this;
            // Keeps the object, and any coroutine it runs, alive through scene loads.
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// Lower case, as the online settings compare it with their platform attribute.
        /// </summary>
        public static string GetPlatformString()
        {
            // For example, RuntimePlatform.Android gives "android" and WindowsPlayer gives
            // "windowsplayer".
            return Application.platform.ToString().ToLower();
        }

        public static void QuitApp()
        {
            Application.Quit();
        }

        /// <summary>
        /// Build settings, read from the settings resource; values set on the loaded asset last
        /// until the engine reloads its resources.
        /// </summary>
        public static class Settings
        {
            /// <summary>
            /// Resources-relative path of the AppSettings asset, without a file extension.
            /// </summary>
            const string SETTINGS_PATH = "CoreX/Settings";
            /// <summary>
            /// Joined with AppSettings.buildProfile, so a profile named "Dev" loads
            /// "CoreX/Profiles/Dev".
            /// </summary>
            const string PROFILES_PATH = "CoreX/Profiles/";

            static AppSettings Data
            {
                // Null when no AppSettings asset exists at the path; every member below that reads
                // Data checks for that.
                get { return Resources.Load<AppSettings>(SETTINGS_PATH); }
            }

            public static BuildProfile BuildProfile
            {
                get
                {
                    AppSettings data = Data;
                    // With no asset or an empty profile name, null is returned instead of loading
                    // the bare folder path.
                    if (data == null || string.IsNullOrEmpty(data.buildProfile))
                    {
                        return null;
                    }
                    // Also null when no BuildProfile resource has that name.
                    return Resources.Load<BuildProfile>(PROFILES_PATH + data.buildProfile);
                }
            }

            public static string GetAppVersion()
            {
                // Falls back to the player's version only when the asset is missing; an empty
                // appVersion on the asset is returned as is.
                return Data != null ? Data.appVersion : Application.version;
            }

            public static string GetAppID()
            {
                // Same rule: the bundle identifier is used only when there is no asset.
                return Data != null ? Data.appId : Application.identifier;
            }

            public static int GetDeviceType()
            {
                // The DeviceType integer: Unknown 0, Handheld 1, Console 2, Desktop 3, the order
                // DeviceClass follows.
                return (int)SystemInfo.deviceType;
            }

            public static bool HasBuildFlag(string flag)
            {
                // An exact, case-sensitive match against the array; with no asset, every flag
                // reads as absent.
                return Data != null && Data.buildFlags.Contains(flag);
            }

            public static string GetVariable(string name, string defaultValue = null)
            {
                AppSettings data = Data;
                if (data != null)
                {
                    foreach (AppSettings.Variable v in data.variables)
                    {
                        // The first variable with that name wins, so a later duplicate in the
                        // array is never reached.
                        if (v.name == name)
                        {
                            return v.value;
                        }
                    }
                }
                // Also reached when there is no asset, so callers get defaultValue, which is null
                // unless they pass one.
                return defaultValue;
            }
        }

        /// <summary>
        /// Analytics log what they are given.
        /// </summary>
        public static class Analytics
        {
            public static void TrackEvent(string name, Dictionary<string, object> parameters = null)
            {
                // For example, {"level": 3} with the name "start" logs "Analytics: start level=3";
                // null parameters log the name alone.
                string details = parameters == null ? string.Empty
                    : " " + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value).ToArray());
                Debug.Log("Analytics: " + name + details);
            }

            public static void TrackAdImpression(string provider, int placement, bool shown)
            {
                Debug.Log("Analytics: ad-impression " + provider + " placement=" + placement + " shown=" + shown);
            }
        }

        /// <summary>
        /// Local notifications log what they are given.
        /// </summary>
        public static class Notifications
        {
            public static void ScheduleNotification(float delaySeconds, string title, string text, int id)
            {
                // Nothing is scheduled; the id, delay, title and text only go to the log.
                Debug.Log("Notification " + id + " in " + delaySeconds + " s: " + title + " - " + text);
            }
        }

        /// <summary>
        /// Experience ads: prepared per mode and shown before the next scene; the next scene loads
        /// whether an ad was ready or not.
        /// </summary>
        public static class Ads
        {
            /// <summary>
            /// Holds at most one entry per resolved mode; preparing twice counts once, and one show
            /// clears it.
            /// </summary>
            static readonly HashSet<PrepareExperienceAdMode> _prepared = new HashSet<PrepareExperienceAdMode>();
            /// <summary>
            /// One-shot flag: CacheAd sets it and ShowAd clears it.
            /// </summary>
            static bool _cached;

            public static void CacheAd()
            {
                _cached = true;
            }

            public static bool CanShowAd()
            {
                return _cached;
            }

            public static void ShowAd(bool is3d)
            {
                // Shows only when an ad is cached and consumes the flag, so a second ShowAd
                // without a new CacheAd does nothing; is3d only changes the log text.
                if (_cached)
                {
                    _cached = false;
                    Debug.Log("Ads: ad shown" + (is3d ? " (3D)" : string.Empty));
                }
            }

            public static void PrepareExperienceAd(PrepareExperienceAdMode mode)
            {
                if (mode == PrepareExperienceAdMode.Current)
                {
                    // Resolved now, not at show time: an ad prepared under Current while VR is off
                    // is stored as Normal, so it is not shown once VR is on.
                    mode = VR.IsVREnabled() ? PrepareExperienceAdMode.VR : PrepareExperienceAdMode.Normal;
                }
                _prepared.Add(mode);
            }

            static void ShowExperienceAd(string nextScene)
            {
                // Always the present VR state; a Current entry is never looked up here.
                PrepareExperienceAdMode mode = VR.IsVREnabled() ? PrepareExperienceAdMode.VR : PrepareExperienceAdMode.Normal;
                // Remove both tests and consumes the entry, so each prepare yields at most one
                // shown ad.
                if (_prepared.Remove(mode))
                {
                    Debug.Log("Ads: experience ad (" + mode + ") shown before " + nextScene);
                }
            }

            public static void LoadExperienceAd(string nextScene, bool useCooldown)
            {
                // The ad check finishes before the load begins, and the scene loads whether or not
                // a mode was prepared.
                ShowExperienceAd(nextScene);
                SceneManager.LoadScene(nextScene);
            }

            public static void LoadExperienceAdAsync(string nextScene, bool useCooldown)
            {
                ShowExperienceAd(nextScene);
                // The AsyncOperation is not kept, so the scene activates as soon as it has loaded.
                SceneManager.LoadSceneAsync(nextScene);
            }
        }

        /// <summary>
        /// VR mode, switched on the scene's UniversalVRViewer; the switch completes on a later
        /// frame and calls back with the viewer's camera.
        /// </summary>
        public static class VR
        {
            /// <summary>
            /// Set only by the coroutine, one frame after EnableVR, so IsVREnabled reports the old
            /// mode until then.
            /// </summary>
            static bool _enabled;
            static bool _switching;
            /// <summary>
            /// Kept so the reticle setting is put back on the viewer each time a switch completes,
            /// even if it was set before a viewer existed.
            /// </summary>
            static bool _reticle;

            public static bool IsVREnabled()
            {
                return _enabled;
            }

            public static bool IsSwitchingMode()
            {
                return _switching;
            }

            public static void EnableReticle(bool enable)
            {
                _reticle = enable;
                UniversalVRViewer viewer = FindObjectOfType<UniversalVRViewer>();
                // With no viewer in the scene, only the stored value changes.
                if (viewer)
                {
                    viewer.reticle = enable;
                }
            }

            public static void EnableVR(bool enable, Action<Camera> completed = null, Action<string> failed = null)
            {
                // Raised at once so that IsSwitchingMode is true during the frame wait; the
                // coroutine clears it.
                _switching = true;
                InternalUtil.GetRuntimeBehaviour().StartCoroutine(SwitchMode(enable, completed));
            }

            static IEnumerator SwitchMode(bool enable, Action<Camera> completed)
            {
                // Waits one frame before applying the mode.
                yield return null;
                _enabled = enable;
                UnityEngine.XR.XRSettings.enabled = enable;
                _switching = false;
                UniversalVRViewer viewer = FindObjectOfType<UniversalVRViewer>();
                // The main camera by default, replaced by the viewer's own camera when there is a
                // viewer; completed gets null if neither exists.
                Camera cam = Camera.main;
                if (viewer)
                {
                    viewer.SetVRMode(enable);
                    viewer.reticle = _reticle;
                    cam = viewer.GetComponent<Camera>();
                }
                Debug.Log("VR mode " + (enable ? "on" : "off"));
                if (completed != null)
                {
                    completed(cam);
                }
            }
        }

        /// <summary>
        /// Logical input: "Back" is Android's back button, the Escape key.
        /// </summary>
        public static class Input
        {
            public static bool GetButton(string name)
            {
                // Any name other than "Back" is always false; "Back" is true on every frame Escape
                // is held.
                return name == "Back" && UnityEngine.Input.GetKey(KeyCode.Escape);
            }

            public static bool GetButtonDown(string name)
            {
                // True only on the frame Escape goes down.
                return name == "Back" && UnityEngine.Input.GetKeyDown(KeyCode.Escape);
            }

            public static float GetAxis(string name)
            {
                // Passes the name straight to the engine, which throws for axis names not set up
                // in the Input Manager.
                return UnityEngine.Input.GetAxis(name);
            }
        }
    }
}
