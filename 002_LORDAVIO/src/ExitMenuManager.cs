using CoreX;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ExitMenuManager : MonoBehaviour {

	// Use this for initialization
	void Start () {

        CxApi.Analytics.TrackEvent("exit-menu");
	}
	

	public void ClickExit(){
        
        CxApi.Analytics.TrackEvent("exit-menu-quit");
        CxApi.QuitApp();
	}

	public void ClickCancel(){
        
        CxApi.Analytics.TrackEvent("exit-menu-cancel");
        SceneManager.LoadScene ("menu");
	}

    // Update is called once per frame
    void Update () {

		// Check for gamepad Back key
		if (CxApi.Input.GetButtonDown("Back")) {
			
			// Back behaves like Cancel, logging the cancel event and returning to the menu.
			ClickCancel ();
		}
	}
}
