/*
 * Shows a live camera view of a ride by loading that ride's scene additively and pointing its
 * preview camera at a RawImage. The loading state and the loaded-scene name are static, so every
 * preview panel shares one loaded preview scene and one in-progress load. ClickPreview starts the
 * load coroutine, Update hides any panel whose ride is no longer the target, and ClickClose or
 * AttachItem unload the scene when it belongs to this panel's ride.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;

public class UIPreviewRide : MonoBehaviour
{
    #region Inspector

    public Button butPreview;
    public GameObject rootRendering;
    public RawImage imgRenderer;
    public Text txtLoading;

    #endregion

    #region Static API

    private string _id;

    /// <summary>
    /// Shared by all instances: the ride most recently asked for, the ride whose scene is loaded
    /// now, and whether a load is running.
    /// </summary>
    private static string _targetRide;
    private static string _loadedRide;
    private static bool _loading;

    #endregion

    #region MonoBehaviour implementation

    void Start()
    {
        ShowRendering(false);
        butPreview.gameObject.SetActive(false);
    }

    /// <summary>
    /// If another panel has started a preview, this panel hides its own render. Only the target
    /// panel shows the loading text, and every panel disables its preview button while any load
    /// runs.
    /// </summary>
    void Update()
    {
        if (rootRendering.activeSelf == true && _id != _targetRide)
        {
            ShowRendering(false);
        }
        txtLoading.gameObject.SetActive(_loading == true && _targetRide == _id);
        butPreview.interactable = (_loading == false);
    }

    #endregion

    #region Private

    /// <summary>
    /// Marks the load as started, unloads any earlier preview scene and waits for it, then loads
    /// this ride's scene and waits. After that it wires the camera and records the scene as loaded.
    /// The unload comes first so only one preview scene exists at a time.
    /// </summary>
    private IEnumerator _LoadPreview()
    {
        _loading = true;
        _targetRide = _id;

        if (string.IsNullOrEmpty(_loadedRide) == false)
        {
            AsyncOperation opsUnload = SceneManager.UnloadSceneAsync(_loadedRide);
            while (!opsUnload.isDone)
            {
                yield return new WaitForEndOfFrame();
            }
            _loadedRide = null;
        }

        AsyncOperation ops = MyParkRideManager.OpenRide(_id, true, true);
        while (!ops.isDone)
        {
            yield return new WaitForEndOfFrame();
        }

        AssignRenderTexture();

        _loadedRide = _id;
        _loading = false;
    }

    /// <summary>
    /// Makes the preview scene the active scene while it looks up the ride manager and its preview
    /// camera, then restores the previous active scene. The cast requires the RawImage's texture to
    /// be a RenderTexture.
    /// </summary>
    private void AssignRenderTexture()
    {
        var saveScene = SceneManager.GetActiveScene();
        var previewScene = SceneManager.GetSceneByName(_id);
        SceneManager.SetActiveScene(previewScene);
        var rideManager = GameObject.FindObjectOfType<MyParkRideManager>();
        Camera cam = rideManager.GetPreviewCamera();
        SceneManager.SetActiveScene(saveScene);

        cam.targetTexture = (RenderTexture)imgRenderer.texture;                                 
    }

    #endregion

    #region Static API

    private void ShowRendering(bool on)
    {
        txtLoading.gameObject.SetActive(on);
        butPreview.gameObject.SetActive(!on);
        rootRendering.SetActive(on);
    }

    public bool IsPreviewActive()
    {
        return rootRendering.activeSelf;
    }

    /// <summary>
    /// Binding a new id unloads the shared preview scene only when it is already this ride's scene;
    /// a preview of another ride stays loaded.
    /// </summary>
    public void AttachItem(string id)
    {
        _id = id;
        if (_loadedRide == _id)
        {
            ShowRendering(false);
            SceneManager.UnloadSceneAsync(_id);
            _loadedRide = null;
        }
    }

    public void ClickPreview()
    {
        if (string.IsNullOrEmpty(_id) == false)
        {
            ShowRendering(true);
            StartCoroutine(_LoadPreview());
        }
    }

    public void ClickClose()
    {
        ShowRendering(false);
        if (_loadedRide == _id)
        {
            SceneManager.UnloadSceneAsync(_id);
            _loadedRide = null;
        }
    }

    #endregion
}
