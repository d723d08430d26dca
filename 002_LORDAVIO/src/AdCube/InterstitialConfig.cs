using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The 360 interstitial's settings: exiting goes on to the scene after it.
/// </summary>
public class InterstitialConfig : MonoBehaviour {

    public string nextScene;

    public void ExitInterstitial() {
        SceneManager.LoadScene(nextScene);
    }
}
