/*
 * Loads a scene, either straight from the build when allowed and available, or by first fetching
 * its dependency bundles in order and then the bundle holding the scene, trying local copies first
 * if asked and remote copies otherwise. LoadScene resets the state and starts LoadBundles.
 * LoadBundles runs LoadBundle for each URL and treats an unchanged _loadingBundle count as a
 * failure, which it hands to CheckForAppUpdate. Stage counters, the current Progress handle and a
 * time-based estimate feed the progress property, which Update copies into an optional Image fill.
 * When unloadAssets is set, the loader outlives the scene change and unloads its bundles once that
 * scene is itself unloaded.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using LORDAVIO.AssetBundles.API;
using LORDAVIO.AppUpdates.API;

namespace LORDAVIO.AssetBundles.Behaviours
{
    public class BundleSceneLoader : MonoBehaviour
    {
        //
        //  Public properties.
        //
        public string       sceneName;
        public string       bundleURL;
        /// <summary>
        /// Dependencies are loaded in array order before bundleURL, and each one counts as one
        /// progress stage.
        /// </summary>
        public string[]     bundleDependeciesURL;

        /// <summary>
        /// Only takes effect when the scene can be streamed from the build; in that case no bundle
        /// is fetched at all.
        /// </summary>
        public bool         firstTryLocalScene;
        /// <summary>
        /// When set, each bundle is first tried with LoadLocalBundle, and it falls back to the
        /// remote info plus a remote download only if that fails.
        /// </summary>
        public bool         firstTryLocalBundle;

        /// <summary>
        /// When set, a load failure first runs an update check, and the failure events still fire
        /// whether that check succeeds or fails.
        /// </summary>
        public bool         checkAppUpdateOnFail;

        [Header("Events")]
        public UnityEvent   OnLoading;
        public UnityEvent   OnLoadingBundles;
        public UnityEvent   OnLoadingScene;
        public UnityEvent   OnFailed;
        public UnityEvent   OnAppUpdateRequired;

        public bool         loadOnStart                 = true;
        /// <summary>
        /// Keeps the loader alive across the scene switch so that its bundles can be unloaded when
        /// the loaded scene goes away.
        /// </summary>
        public bool         unloadAssets                  = true;

        //
        //  Events
        //
        public event System.Action  onLoading;
        public event System.Action  onLoadingBundles;
        public event System.Action<AssetBundle>    onLoadedBundle;
        public event System.Action  onLoadingScene;
        public event System.Action<string>     onFailed;
        public event System.Action  onAppUpdateRequired;

        [Header("UI Binding")]
        public Image                bindImageProgress;

        //
        //  Public read only.
        //
        public float                progress
        {
            // Splits the bar into 1 + _bundlesToLoad equal stages and places the stage in progress
            // by its own fraction. Example with two dependencies: the total is 4. While the first
            // bundle is half loaded, (1-1)/4 + 0.5/4 = 0.125. Once all three bundles are done and
            // the scene is at 0.5, _loadingBundle is 4, capped to 3, plus 1 for the scene gives 4,
            // so 3/4 + 0.5/4 = 0.875.
            get
            {
                float       bundleAmount = 0;
                float       totalBundleAmount = 1;

                totalBundleAmount += _bundlesToLoad;

                float       subProgress = 0;

                if (_loadingBundle >= _bundlesToLoad)
                {
                    bundleAmount += _bundlesToLoad;
                }
                else
                {
                    bundleAmount += _loadingBundle;
                }

                // On the local-scene path _bundlesToLoad is 0, so the total is 1, bundleAmount is
                // 1, and the result is just the scene's own fraction.
                if (_loadingScene)
                {
                    bundleAmount += 1;
                }

                // A live download handle takes precedence. It is nulled on success, which leaves
                // _progress from the scene estimate in charge.
                if (_handleThisProgress != null)
                {
                    subProgress = _handleThisProgress.GetProgress();
                }
                else
                {
                    subProgress = _progress;
                }

                float       f = (1f / totalBundleAmount) * (bundleAmount - 1);

                subProgress = f + (subProgress / totalBundleAmount);

                return      subProgress;
            }
        }
        public static List<AssetBundle> lastLoadedDependencies
        {
            get
            {
                return _lastLoadedDependencies;
            }
        }

        public static AssetBundle lastLoadedSceneBundle
        {
            get
            {
                return _lastSceneBundle;
            }
        }

        /// <summary>
        /// These are static, so every loader shares them. Each LoadScene call clears them, so they
        /// reflect only the latest load.
        /// </summary>
        static List<AssetBundle>      _lastLoadedDependencies     = new List<AssetBundle>();
        static AssetBundle            _lastSceneBundle            = null;
        /// <summary>
        /// Per-instance list of the bundles this loader loaded. It is emptied on failure, or
        /// unloaded when the scene unloads.
        /// </summary>
        List<AssetBundle>             _loadedAssetBundles         = new List<AssetBundle>();

        float                         _progress;
        Progress                      _handleThisProgress;

        /// <summary>
        /// Starts at 1 when bundle loading begins and rises by one per successful bundle, so it
        /// ends at _bundlesToLoad + 1 when all succeed.
        /// </summary>
        int                           _loadingBundle;
        int                           _bundlesToLoad;

        bool                          _loadingScene;

        void Start()
        {
            if (loadOnStart)
            {
                LoadScene();
            }
        }

        void Update()
        {
            if (bindImageProgress)
            {
                bindImageProgress.fillAmount = progress;
            }
        }

        //
        //  Public methods.
        //
        public void LoadScene()
        {
            // Resetting everything here lets the same loader be started again, for example after
            // OnFailed.
            _lastLoadedDependencies.Clear();
            _lastSceneBundle            = null;
            _handleThisProgress         = null;
            _progress                   = 0;
            _loadingScene               = false;
            _loadingBundle              = 0;
            _bundlesToLoad              = 0;

            if (firstTryLocalScene && Application.CanStreamedLevelBeLoaded(sceneName))
            {
                TriggerLoading();

                TriggerLoadingScene();

                AsyncOperation      ao = SceneManager.LoadSceneAsync(sceneName);

                StartCoroutine(ProgressLocalScene(ao));
            }
            else
            {
                // One stage per dependency plus one for the scene bundle.
                _bundlesToLoad          = bundleDependeciesURL.Length + 1;

                TriggerLoading();

                StartCoroutine(LoadBundles());
            }
        }

        IEnumerator CheckForAppUpdate(string triggerFail = null)
        {
            if (checkAppUpdateOnFail)
            {
                yield return new WaitForEndOfFrame();;

                // Either callback reports the original failure first. An UpdateRequired result
                // then also raises the app-update events.
                cxAppUpdates.CheckForUpdates((UpdateStatus check) =>
                {
                    if (!string.IsNullOrEmpty(triggerFail))
                    {
                        TriggerFailed(triggerFail);
                    }

                    if (check == UpdateStatus.UpdateRequired)
                    {
                        TriggerAppUpdateRequired();
                    }
                },
                (string fail) =>
                {
                    if (!string.IsNullOrEmpty(triggerFail))
                    {
                        TriggerFailed(triggerFail);
                    }
                });
            }
            else if (!string.IsNullOrEmpty(triggerFail))
            {
                TriggerFailed(triggerFail);
            }
        }

        //
        //  Coroutines.
        //
        IEnumerator LoadBundles()
        {
            TriggerLoadingBundles();

            // LoadBundles runs synchronously up to its first yield, so this count is in place
            // before any Update reads progress.
            _loadingBundle          = 1;

            int         loadCount   = _loadingBundle;

            foreach (string url in bundleDependeciesURL)
            {
                yield return StartCoroutine(LoadBundle(url, true));

                // LoadBundle increments _loadingBundle only in its success callbacks, so an
                // unchanged count means the local and remote attempts both failed. Loading stops
                // at the first such bundle.
                if (_loadingBundle == loadCount)
                {
                    yield return StartCoroutine(CheckForAppUpdate("Failed to load bundle (" + url + ")"));

                    yield break;
                }

                loadCount = _loadingBundle;
            }

            loadCount = _loadingBundle;

            yield return StartCoroutine(LoadBundle(bundleURL, false));

            if (_loadingBundle == loadCount)
            {
                yield return StartCoroutine(CheckForAppUpdate("Failed to load bundle (" + bundleURL + ")"));

                yield break;
            }

            if (unloadAssets)
            {
                // DontDestroyOnLoad only applies to root objects, hence the detach first.
                if (transform.parent)
                {
                    transform.SetParent(null);
                }

                DontDestroyOnLoad(gameObject);
            }

            TriggerLoadingScene();

            AsyncOperation      ao = SceneManager.LoadSceneAsync(sceneName);

            StartCoroutine(ProgressLocalScene(ao));

            if (unloadAssets)
            {
                // Subscribed only in this mode, and the handler unsubscribes itself once it has
                // run.
                SceneManager.sceneUnloaded += SceneManager_sceneUnloaded;
            }
        }

        IEnumerator LoadBundle(string url, bool dependency)
        {
            yield return new WaitForEndOfFrame();

            bool                completed = false;

            if (firstTryLocalBundle)
            {
                // The returned Progress handle drives the progress property while this load runs.
                _handleThisProgress = cxAssetBundles.LoadLocalBundle(url,
                (AssetBundle done) =>
                {
                    _handleThisProgress         = null;

                    _progress                   = 0;
                    ++_loadingBundle;

                    _loadedAssetBundles.Add(done);

                    if (dependency)
                    {
                        _lastLoadedDependencies.Add(done);
                    }
                    else
                    {
                        _lastSceneBundle        = done;
                    }

                    TriggerLoadedBundle(done);

                    completed = true;
                },
                delegate (string failed)
                {
                    // A local failure falls back to fetching the remote info, whose crc is passed
                    // to the remote download. A failure at either remote step ends the wait
                    // without counting a bundle.
                    cxAssetBundles.LoadRemoteBundleInfo(url, (RemoteBundleInfo info) => _handleThisProgress = cxAssetBundles.LoadRemoteBundle(url, info.crc,
                    (AssetBundle done) =>
                    {
                        _handleThisProgress = null;
                        _progress = 0;
                        ++_loadingBundle;

                        _loadedAssetBundles.Add(done);

                    if (dependency)
                        {
                            _lastLoadedDependencies.Add(done);
                        }
                        else
                        {
                            _lastSceneBundle = done;
                        }

                        TriggerLoadedBundle(done);

                        completed = true;
                    },
                    (string remoteFailed) =>
                    {
                        completed = true;
                    }), (string remoteFailed) => completed = true);
                });
            }
            else
            {
                cxAssetBundles.LoadRemoteBundleInfo(url, (RemoteBundleInfo info) => _handleThisProgress = cxAssetBundles.LoadRemoteBundle(url, info.crc,
                (AssetBundle done) =>
                {
                    _handleThisProgress = null;

                    _progress = 0;
                    ++_loadingBundle;

                    _loadedAssetBundles.Add(done);

                    if (dependency)
                    {
                        _lastLoadedDependencies.Add(done);
                    }
                    else
                    {
                        _lastSceneBundle = done;
                    }

                    TriggerLoadedBundle(done);

                    completed = true;
                },
                (string failed) =>
                {
                    completed = true;
                }), (string failed) => completed = true);
            }

            // Holds the calling coroutine until a success or failure callback sets completed.
            yield return new WaitUntil(() =>
            {
                return completed;
            });
        }

        void SceneManager_sceneUnloaded(Scene scene)
        {
            // Unloading with true also destroys objects loaded from the bundles. The loader then
            // removes itself, since its work ends with the scene.
            if (scene.name == sceneName)
            {
                foreach (AssetBundle ab in _loadedAssetBundles)
                {
                    ab.Unload(true);
                }

                SceneManager.sceneUnloaded -= SceneManager_sceneUnloaded;

                Destroy(gameObject);
            }
        }

        IEnumerator ProgressLocalScene(AsyncOperation ao)
        {
            _progress = 0;

            // No real progress is read from the AsyncOperation. The value rises linearly over one
            // second of unscaled time, for example 0.25 after 0.25 s, then holds at 0.99 until
            // isDone, and is then set to 1.
            float           estimate  = 1f;
            float           timeSpent = 0;

            while (!ao.isDone)
            {
                timeSpent += Time.unscaledDeltaTime;

                if (timeSpent < estimate)
                {
                    _progress = timeSpent / estimate;
                }
                else
                {
                    _progress = 0.99f;
                }

                yield return new WaitForEndOfFrame();
            }

            _progress = 1;
        }

        //
        //  Triggers.
        //
        void TriggerFailed(string err)
        {
            // Bundles loaded before the failure are unloaded, so a retry can load them again.
            foreach (AssetBundle ab in _loadedAssetBundles)
            {
                ab.Unload(true);
            }

            _loadedAssetBundles.Clear();

            OnFailed.Invoke();

            if (onFailed != null)
            {
                onFailed(err);
            }
        }

        void TriggerLoading()
        {
            OnLoading.Invoke();

            if (onLoading != null)
            {
                onLoading();
            }
        }

        void TriggerLoadingBundles()
        {
            OnLoadingBundles.Invoke();

            if (onLoadingBundles != null)
            {
                onLoadingBundles();
            }
        }

        void TriggerLoadedBundle(AssetBundle ab)
        {
            if (onLoadedBundle != null)
            {
                onLoadedBundle(ab);
            }
        }
        
        void TriggerLoadingScene()
        {
            // Makes progress count the scene as the final stage.
            _loadingScene = true;

            OnLoadingScene.Invoke();

            if (onLoadingScene != null)
            {
                onLoadingScene();
            }
        }

        void TriggerAppUpdateRequired()
        {
            OnAppUpdateRequired.Invoke();

            if (onAppUpdateRequired != null)
            {
                onAppUpdateRequired();
            }
        }
    }
}
