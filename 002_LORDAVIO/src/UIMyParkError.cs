using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows an error code with options to retry or return to the main menu.
/// </summary>
public class UIMyParkError : MonoBehaviour
{

    public Text txtErrorCode;

	void Start()
	{ }	
	
    public void ActivateWithErrorCode(string error)
	{
        txtErrorCode.text = "Error code: " + error;
        gameObject.SetActive(true);
	}
	
    public void ClickRetry()
	{
        // Retry reloads the current scene from scratch.
        Application.LoadLevel(Application.loadedLevelName);
	}
	
    public void ClickMainMenu()
	{
        Application.LoadLevel("menu");
    }
}
