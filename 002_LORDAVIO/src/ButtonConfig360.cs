using UnityEngine;

public class ButtonConfig360 : MonoBehaviour {

	public InterstitialConfig config;
	public Texture buttonTriggeredTexture;
	public NotificationCubeMode notificationManager;
	public GameObject loadingBar;

	// Use this for initialization
	void Start () {
		// Subscribes in Start, so the GazeButton must exist on the same object or this throws.
		GetComponent<GazeButton>().OnGazeFinished += On360ButtonPressed;
	}

	void On360ButtonPressed(){
		loadingBar.SetActive (false);
		notificationManager.Notify ();
		// Accessing material creates a per-renderer copy, so only this button changes texture.
		GetComponent<Renderer>().material.mainTexture = buttonTriggeredTexture;

		//Setting button image dimensions (seems to be working without this as well)
		float newScalingFactor = (buttonTriggeredTexture.width*1.0f)/(buttonTriggeredTexture.height*1.0f);
		// Keeps the height and matches the width to the texture aspect; a 200x100 texture with y
		// scale 0.5 gives x scale 1.0.
		Vector3 buttonScale = transform.localScale;
		buttonScale.x = (buttonScale.y * newScalingFactor);
		transform.localScale = buttonScale;

		//Exiting the interstitial a few seconds after the button is pressed.
		Invoke("PostButtonPressed", 4.0f);
	}

	/// <summary>
	/// Called by name through Invoke, so renaming this method silently breaks the delayed exit.
	/// </summary>
	void PostButtonPressed(){
		config.ExitInterstitial ();
	}
}
