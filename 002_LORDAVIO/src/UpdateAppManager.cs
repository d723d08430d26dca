/*
 * Shows an update-app screen in either required or recommended form. OpenUpdateManager stores the
 * mode and URL in static fields and loads the update-app scene, whose instance reads them in
 * Start. The buttons open the URL or return to the menu, and Escape quits.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

using CoreX;



public class UpdateAppManager : MonoBehaviour
{
	/// <summary>
	/// Static so that the values survive the scene load started by OpenUpdateManager.
	/// </summary>
	static bool _required = false;
	static string _url = string.Empty;

	public GameObject rootRequired;
	public GameObject rootRecommended;



	public static void OpenUpdateManager(bool required, string url)
	{
		_required = required;
		_url = url;

		Application.LoadLevel("update-app");
	}

	// Use this for initialization
	void Start ()
	{
		CxApi.Analytics.TrackEvent("request-app-update");

		rootRequired.SetActive(_required);
		rootRecommended.SetActive(_required == false);
	}

	// Update is called once per frame
	void Update ()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			Application.Quit();
		}
	}

	public void ClickUpdate()
	{
		CxApi.Analytics.TrackEvent("app-update-selected");

		Application.OpenURL(_url);
	}

	public void ClickSkip()
	{
		CxApi.Analytics.TrackEvent("app-update-skip");

		Application.LoadLevel("menu");
	}
}
