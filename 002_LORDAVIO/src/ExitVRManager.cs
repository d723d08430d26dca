/*
 * Disables VR, waits 1.7 real-time seconds, then loads the menu scene directly, or, when setting
 * interstitialOnExitVR is exactly "true", makes an experience ad call with "menu" instead.
 */
using CoreX;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ExitVRManager : MonoBehaviour {

	// Use this for initialization
	IEnumerator Start () {
		CxApi.VR.EnableVR (false);
		yield return new WaitForSecondsRealtime (1.7f);

        if (CxApi.Settings.GetVariable("interstitialOnExitVR", "false") == "true")
        {
            CxApi.Ads.LoadExperienceAd("menu", false);
        }
        else
        {
            SceneManager.LoadScene("menu");
        }
    }
}
