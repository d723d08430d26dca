/*
 * Opens a ride scene and sets it up in one of three modes. The static OpenRide overloads store a
 * preview flag in a static field before the scene loads, and Start on the scene's instance reads
 * it. In preview the preview camera is shown and the menu hidden; with VR on the ride starts at
 * once; otherwise time is frozen behind the main UI until ClickStartRide is pressed. Update
 * handles the Back button and keeps the preview camera aimed at the ride camera.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using CoreX;

/// <summary>
/// MyPark ride scene, opened for preview or for riding (optionally in VR).
/// </summary>
public class MyParkRideManager : MonoBehaviour
{
    public Canvas mainUI;
    public bool testOpenInPreview;
    public GameObject rootVR;
    public bool previewCamLookAtTarget = true;

    /// <summary>
    /// Static so that the value set by OpenRide before a scene load is still there when the new
    /// scene's Start runs; it stays set until the next OpenRide call.
    /// </summary>
    private static bool _openForPreview;
    private UniversalVRViewer _camera;
    private Camera _camPreview;

    public static AsyncOperation OpenRide(string id, bool openForPreview, bool loadSceneAdditive = false)
    {
        _openForPreview = openForPreview;
        if (loadSceneAdditive)
        {
            return SceneManager.LoadSceneAsync(id, LoadSceneMode.Additive);
        }
        // A single-mode load first passes the park scene to LoadMyParkAssetsManager; the additive
        // path skips that call.
        LoadMyParkAssetsManager.LoadParkScene(id, true);
        return SceneManager.LoadSceneAsync(id, LoadSceneMode.Single);
    }

    /// <summary>
    /// This overload forces riding mode and leaves loading to
    /// LoadMyParkAssetsManager.LoadParkScene, so there is no AsyncOperation to wait on.
    /// </summary>
    public static void OpenRide(string id)
    {
        _openForPreview = false;
        LoadMyParkAssetsManager.LoadParkScene(id, true);
    }

    void Start()
    {
        // The decorated name is tried first and the plain name is the fallback; whichever is found
        // stays hidden for the ride.
        GameObject exitButton = GameObject.Find("@@ExitButton@@");
        if (exitButton == null)
        {
            exitButton = GameObject.Find("ExitButton");
        }
        if (exitButton)
        {
            exitButton.SetActive(false);
        }

        _camera = FindObjectOfType<UniversalVRViewer>();
        GameObject previewCam = GameObject.Find("@@PreviewCam@@");
        if (previewCam)
        {
            _camPreview = previewCam.GetComponent<Camera>();
            // The preview camera is hidden here in every mode and shown again below only when the
            // scene was opened for preview.
            previewCam.SetActive(false);
        }

        if (_openForPreview)
        {
            if (_camPreview)
            {
                _camPreview.gameObject.SetActive(true);
                // The view switches to the preview camera only if one was found; without it the
                // ride camera stays active.
                _camera.gameObject.SetActive(false);
            }
            mainUI.gameObject.SetActive(false);
            Time.timeScale = 1f;
            CxApi.Analytics.TrackEvent("mp_previewRide", new Dictionary<string, object>
            {
                { "ride", Application.loadedLevelName }
            });
        }
        else if (CxApi.VR.IsVREnabled())
        {
            StartRide(true);
        }
        else
        {
            // Time scale 0 pauses the ride while the start menu is shown; StartRide sets it back
            // to 1.
            Time.timeScale = 0f;
            mainUI.gameObject.SetActive(true);
        }
    }

    public Camera GetPreviewCamera()
    {
        return _camPreview;
    }

    void Update()
    {
        if (CxApi.Input.GetButton("Back"))
        {
            if (CxApi.VR.IsVREnabled())
            {
                ExitVR();
            }
            else
            {
                ExitRide();
            }
        }
        if (_openForPreview && previewCamLookAtTarget && _camPreview)
        {
            // Each frame the preview camera turns to face the ride camera, so it follows the ride
            // from its fixed position.
            _camPreview.transform.LookAt(_camera.transform);
        }
    }

    private void StartRide(bool inVR)
    {
        mainUI.gameObject.SetActive(false);
        if (inVR)
        {
            // EnableVR is called only when the mode actually has to change and no switch is
            // already in progress.
            if (!CxApi.VR.IsVREnabled() && !CxApi.VR.IsSwitchingMode())
            {
                CxApi.VR.EnableVR(true, null, null);
            }
            // rootVR is shown after one second of real time, which WaitForSecondsRealtime counts
            // regardless of Time.timeScale.
            StartCoroutine(DelayShowVRObjects());
        }
        else if (CxApi.VR.IsVREnabled() && !CxApi.VR.IsSwitchingMode())
        {
            CxApi.VR.EnableVR(false, null, null);
        }
        Time.timeScale = 1f;
    }

    private IEnumerator DelayShowVRObjects()
    {
        yield return new WaitForSecondsRealtime(1f);
        if (rootVR != null && !CxApi.Settings.HasBuildFlag("noEvmera"))
        {
            rootVR.SetActive(true);
        }
    }

    private void ExitVR()
    {
        // Time scale is global, so it is reset before leaving; otherwise a paused ride would leave
        // the next scene at 0.
        Time.timeScale = 1f;
        Application.LoadLevel("exit-vr");
    }

    private void ExitRide()
    {
        Time.timeScale = 1f;
        Application.LoadLevel("menu");
    }

    public void ClickExitRide()
    {
        ExitRide();
    }

    public void ClickStartRide(bool vrOn)
    {
        // The event records whether the ride was started in VR and which scene it was.
        CxApi.Analytics.TrackEvent("mp_viewRide", new Dictionary<string, object>
        {
            { "vr", vrOn },
            { "ride", Application.loadedLevelName }
        });
        StartRide(vrOn);
    }
}
