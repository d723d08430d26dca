/*
 * Schedules and runs the overlap and visibility checks on a hidden camera that follows the main
 * camera, and stores their per-target results in ResultsManager. Activate builds one hidden
 * singleton, and once Session reports activation a Timer coroutine counts down to the next due
 * entry in a small delta queue. Update then dequeues that entry and runs the overlap check, either
 * alone or as a filter for the visibility check. The visibility check is armed in one frame: it
 * renders on the next render-image event, runs AfterExecute after rendering, and is harvested in
 * the following Update. activeCheck holds the state between those phases and is reset to the empty
 * check.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

namespace Evmera.Checks
{
    /// <summary>
    /// Manager that handles all checks
    /// </summary>
    [RequireComponent(typeof(Camera))]
    internal sealed class ChecksManager : MonoBehaviour
    {
        #region Fields

        /// <summary>
        /// ChecksManager singleton instance
        /// </summary>
        private static ChecksManager instance;

        /// <summary>
        /// Empty post effect check used as default value for the post effect check
        /// </summary>
        private static EmptyPostEffectCheck emptyCheck;

        /// <summary>
        /// Overlap check
        /// </summary>
        private static OverlapCheck overlapCheck;

        /// <summary>
        /// Camera for rendering
        /// </summary>
        private static Camera camera;

        /// <summary>
        /// Flag that indicates whether the application quits.
        /// </summary>
        private bool isQuitting;

        /// <summary>
        /// Visibility check used for the visibility check
        /// </summary>
        private VisibilityCheck visibilityCheck;

        /// <summary>
        /// Currently active post effect check
        /// </summary>
        private PostEffectCheck activeCheck;

        /// <summary>
        /// Priority queue for the next checks
        /// </summary>
        private CheckQueue checkPriorityQueue;

        /// <summary>
        /// Current timer for checks
        /// </summary>
        private float checkTimer;

        /// <summary>
        /// Describes whether the checks are paused
        /// </summary>
        private static bool isPaused;

        #endregion

        #region Properties

        /// <summary>
        /// Checks whether there is an active camera
        /// </summary>
        private static bool isCameraActive
        {
            // Update does nothing unless a camera tagged as main exists and is enabled, because
            // UpdateCamera copies its transform and projection.
            get { return Camera.main != null && Camera.main.enabled; }
        }

        /// <summary>
        /// Returns, whether the checks manager is initialized
        /// </summary>
        private static bool isInitialized
        {
            get { return instance != null; }
        }

        #endregion

        #region Public-Methods

        /// <summary>
        /// Returns whether the checkmanager is active.
        /// </summary>
        public static bool IsActive
        {
            get { return Session.IsActive && isInitialized && !isPaused; }
        }

        /// <summary>
        /// Initializes the checkmanager if it is not initialized.
        /// </summary>
        public static void Activate()
        {
            // Repeat calls do nothing once the instance exists, even if StartSession refused to
            // start, so a failed start is not retried here.
            if (!isInitialized)
                Init();
        }

        #endregion

        #region Private-Methods

        /// <summary>
        /// initializes the checkmanager.
        /// </summary>
        private static void Init()
        {
            isPaused = false;

            // Clears targets and results left over from any earlier run before the new session
            // starts.
            TargetsManager.Clear();
            ResultsManager.Clear();

            GameObject obj = new GameObject("EvmeraCamera");
            // Because of RequireComponent, adding the manager also adds the Camera that is fetched
            // a few lines below.
            instance = obj.AddComponent<ChecksManager>();
            obj.AddComponent<MonoBehaviourEventsHandler>();
            instance.gameObject.hideFlags = HideFlags.HideInHierarchy;
            camera = obj.GetComponent<Camera>();
            // A disabled camera is not rendered by Unity each frame on its own.
            camera.enabled = false;
            obj.AddComponent<Timer>();
            instance.StartSession();
        }

        internal static void Pause()
        {
            // Only stops Update; the Timer coroutine keeps counting down and reloading while
            // paused.
            isPaused = true;
        }

        internal static void Resume()
        {
            isPaused = false;
        }

        /// <summary>
        /// Starts the session
        /// </summary>
        private void StartSession()
        {
            // If the platform checks fail, no checks are created and the session is never
            // activated.
            if (CheckStartSession())
            {
                visibilityCheck = new VisibilityCheck(camera);
                emptyCheck = new EmptyPostEffectCheck();
                overlapCheck = OverlapCheck.Create(camera);

                // The empty check is the idle state, so Render and AfterExecute can always be
                // called on activeCheck.
                activeCheck = emptyCheck;

                CustomUpdateManager.onAfterRenderingUpdateEvent += OnAfterRendering;
                Session.onActivated += OnSessionActivated;
                Session.Activate();
            }
        }

        /// <summary>
        /// Checks special conditions before starting the session
        /// </summary>
        private bool CheckStartSession()
        {
            // An undefined mode fails at once, and VR mode also needs VR enabled; every mode that
            // gets past this still needs compute shader support.
            switch (Mode.mode)
            {
                case SDKMode.Undefined:
                    WarningsHandler.LogWarning("Application platform is undefined, please set application platform under Evmera/Settings");
                    return false;
                case SDKMode.VR:
                    if (!VRSettings.enabled)
                    {
                        WarningsHandler.LogWarning("VR-settings is not enabled");
                        return false;
                    }
                    break;
            }
            if (!SystemInfo.supportsComputeShaders)
            {
                WarningsHandler.LogWarning("Your device does not support compute shaders");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Initializes the checks.
        /// </summary>
        /// <param name="isActivated">Checks, whether the session is activated</param>
        private void OnSessionActivated(bool isActivated)
        {
            // Unsubscribes at once, so the handler runs for one activation only.
            Session.onActivated -= OnSessionActivated;
            if (!isActivated)
                return;
            // The queue and the countdown are created only after a successful activation; until
            // then checkTimer stays 0, which never passes the below-zero test in Update.
            checkPriorityQueue = new CheckQueue();
            checkPriorityQueue.Enqueue(overlapCheck, Constants.ChecksManager.OVERLAP_CHECK_INTERVAL);
            checkPriorityQueue.Enqueue(visibilityCheck, Constants.ChecksManager.VISIBILITY_CHECK_INTERVAL);
            StartCoroutine(Timer());
        }

        /// <summary>
        /// Unity update loop
        /// </summary>
        private void Update()
        {
            if (!isCameraActive || !IsActive)
                return;
            TargetsManager.Target[] targets;
            if (GetTargets(out targets))
            {
                UpdateCamera();
                // Collects the visibility results armed in an earlier frame before a new check may
                // replace activeCheck.
                if (activeCheck is VisibilityCheck)
                    activeCheck = HandleVisibilityResults(activeCheck as VisibilityCheck);
                // checkTimer goes below zero only after the Timer decrement; the coroutine reloads
                // it at the end of the frame, after this dequeue. If Update returns early instead,
                // the reload reads the same head entry, so the due check waits that entry's
                // remaining time again.
                if (checkTimer < 0)
                {
                    // Each check is enqueued again at its full interval after it runs, so the
                    // queue always holds both entries.
                    CheckQueue.QueueEntry entry = checkPriorityQueue.Dequeue();
                    if (entry.check is VisibilityCheck)
                    {
                        activeCheck = ExecutePostEffectCheck(visibilityCheck, targets, entry.checkInterval);
                        // Rendering is deferred to the next render-image event;
                        // PerformVisibilityCheck removes itself after one call.
                        CustomUpdateManager.onRenderImageEvent += PerformVisibilityCheck;
                        checkPriorityQueue.Enqueue(visibilityCheck, Constants.ChecksManager.VISIBILITY_CHECK_INTERVAL);
                    }
                    else
                    {
                        activeCheck = HandleOverlapCheck(targets, entry.checkInterval);
                        checkPriorityQueue.Enqueue(overlapCheck, Constants.ChecksManager.OVERLAP_CHECK_INTERVAL);
                    }
                }
            }
        }

        private static OverlapResults[] ExecuteOverlapCheck(TargetsManager.Target[] targets)
        {
            overlapCheck.BeforeExecute(targets);
            overlapCheck.Execute();
            return overlapCheck.GetResults();
        }

        private static PostEffectCheck HandleOverlapCheck(TargetsManager.Target[] targets, float checkInterval)
        {
            OverlapResults[] results = ExecuteOverlapCheck(targets);
            for (int i = 0; i < targets.Length; ++i)
            {
                // Results are matched to targets by index.
                ResultsManager.Add(targets[i].id, results[i], checkInterval);
            }
            return emptyCheck;
        }

        private static PostEffectCheck ExecutePostEffectCheck(PostEffectCheck currentCheck, TargetsManager.Target[] targets, float checkInterval)
        {
            OverlapResults[] results = ExecuteOverlapCheck(targets);
            List<TargetsManager.Target> filteredVisibilityTargets = new List<TargetsManager.Target>();
            List<OverlapResults> filteredOverlapResults = new List<OverlapResults>();
            for (int i = 0; i < results.Length; ++i)
            {
                // Only targets for which ResultsManager.Add returns true go on to the visibility
                // check, each with its own overlap result.
                if (ResultsManager.Add(targets[i].id, results[i], checkInterval))
                {
                    filteredVisibilityTargets.Add(targets[i]);
                    filteredOverlapResults.Add(results[i]);
                }
            }
            if (filteredVisibilityTargets.Count > 0)
            {
                currentCheck.BeforeExecute(filteredVisibilityTargets.ToArray(), filteredOverlapResults.ToArray());
                return currentCheck;
            }
            // If no target passes, the empty check stays active and the armed Render call does
            // nothing.
            return emptyCheck;
        }

        /// <summary>
        /// Updates the position and projection matrix of the internal rendering camera.
        /// </summary>
        private static void UpdateCamera()
        {
            Camera mainCamera = Camera.main;
            Transform cameraT = camera.transform;
            // Parenting the camera and zeroing its local transform makes it follow the main
            // camera's pose exactly.
            cameraT.SetParent(mainCamera.transform);
            cameraT.localRotation = Quaternion.identity;
            cameraT.localScale = Vector3.one;
            cameraT.localPosition = Vector3.zero;
            camera.cullingMask = mainCamera.cullingMask;
            camera.fieldOfView = mainCamera.fieldOfView;
            camera.renderingPath = RenderingPath.Forward;
            camera.stereoTargetEye = StereoTargetEyeMask.None;
            camera.farClipPlane = mainCamera.farClipPlane;
            camera.nearClipPlane = mainCamera.nearClipPlane;

            camera.allowMSAA = false;
            camera.enabled = false;
            camera.allowHDR = true;
            // ResetAspect makes the aspect follow the screen again instead of a fixed value.
            camera.ResetAspect();
        }

        private static PostEffectCheck HandleVisibilityResults(VisibilityCheck check)
        {
            TargetsManager.Target[] targets;
            VisibilityResults[] results = check.GetResults(out targets);
            for (int i = 0; i < targets.Length; ++i)
            {
                // Visibility results use the frame time as their interval, not the queue interval.
                ResultsManager.Add(targets[i].id, results[i], Time.deltaTime);
            }
            return emptyCheck;
        }

        /// <summary>
        /// Gets the targets.
        /// </summary>
        /// <param name="target">The target adverts</param>
        /// <returns>Checks whether target was found</returns>
        private bool GetTargets(out TargetsManager.Target[] target)
        {
            if (TargetsManager.IsEmpty())
            {
                target = null;
                return false;
            }
            target = TargetsManager.GetTargets();
            return true;
        }

        private void PerformVisibilityCheck()
        {
            activeCheck.Render();
            CustomUpdateManager.onRenderImageEvent -= PerformVisibilityCheck;
        }

        private void OnAfterRendering()
        {
            activeCheck.AfterExecute();
        }

        private void OnApplicationQuit()
        {
            isQuitting = true;
        }

        /// <summary>
        /// Unity method destroy
        /// </summary>
        private void OnDestroy()
        {
            // Skips cleanup during application shutdown, when OnApplicationQuit has already set
            // the flag.
            if(!isQuitting)
            {
                Cache.Clear();
                Session.Deactivate();
                CustomUpdateManager.onAfterRenderingUpdateEvent -= OnAfterRendering;
            }
        }

        /// <summary>
        /// timer for the checks
        /// </summary>
        private IEnumerator Timer()
        {
            // Each reload follows Update's dequeue in the same frame, so it reads the delta of the
            // new head entry.
            checkTimer = checkPriorityQueue.TimeUntilNextCheck();
            while (enabled)
            {
                checkTimer -= Time.deltaTime;
                yield return new WaitForEndOfFrame();
                if (checkTimer < 0)
                {
                    checkTimer = checkPriorityQueue.TimeUntilNextCheck();
                }
            }
        }
        private void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
        }

        #region Inner-Classes

        /// <summary>
        /// A delta queue sorted by interval, where each entry's interval counts from the last
        /// dequeue.
        /// </summary>
        private class CheckQueue
        {
            internal class QueueEntry
            {
                public BaseCheck check;
                public float checkInterval;
                public QueueEntry(BaseCheck check, float checkInterval)
                {
                    this.check = check;
                    this.checkInterval = checkInterval;
                }
            }

            private List<QueueEntry> list = new List<QueueEntry>();

            public void Enqueue(BaseCheck check, float checkInterval)
            {
                list.Add(new QueueEntry(check, checkInterval));
                // List.Sort is not stable, so entries with equal intervals may come out in either
                // order.
                list.Sort(
                    delegate (QueueEntry entry1, QueueEntry entry2)
                    {
                        return entry1.checkInterval.CompareTo(entry2.checkInterval);
                    }
                );
            }

            public QueueEntry Dequeue()
            {
                QueueEntry entry = list.First();
                list.RemoveAt(0);
                // Keeps the stored intervals relative to the current dequeue. With overlap 1 and
                // visibility 3, dequeuing overlap leaves visibility 2, and re-adding overlap 1
                // gives [1, 2]. The interval returned to Update is the time since the previous
                // dequeue, not the configured interval.
                list.ForEach(e => e.checkInterval -= entry.checkInterval);
                return entry;
            }

            public float TimeUntilNextCheck()
            {
                // First throws on an empty list, but Update re-adds every entry it takes out.
                return list.First().checkInterval;
            }
        }

        #endregion

        #endregion
    }
}
