/*
 * Loads a park scene by way of the "load-park" scene. LoadParkScene saves the target in a static
 * field that survives the scene change. In "load-park", Start loads the target at once if a scene
 * bundle was already loaded; otherwise it shows the downloading view and gives the name to the
 * scene's BundleSceneLoader.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadMyParkAssetsManager : MonoBehaviour {

  public GameObject rootDownloading;
  static string _sceneName;

  public static void LoadParkScene(string scene, bool allowAd = true) {
    _sceneName = scene;

    if (allowAd) {
      CoreX.CxApi.Ads.LoadExperienceAd("load-park", true);
    } else {
      SceneManager.LoadScene("load-park");
    }
  }

  // Start is called before the first frame update
  void Start() {
    rootDownloading.SetActive(false);

    if (LORDAVIO.AssetBundles.Behaviours.BundleSceneLoader.lastLoadedSceneBundle != null) {
      SceneManager.LoadScene(_sceneName);
    } else {

      rootDownloading.SetActive(true);

      // Needs a BundleSceneLoader in the load-park scene.
      var loader = FindObjectOfType<LORDAVIO.AssetBundles.Behaviours.BundleSceneLoader>();

      loader.sceneName = _sceneName;
      loader.LoadScene();
    }

  }

  public void ClickMainMenu() {
    SceneManager.LoadScene("menu");
  }

  public void ClickRetry() {
    SceneManager.LoadScene(SceneManager.GetActiveScene().name);
  }

}
