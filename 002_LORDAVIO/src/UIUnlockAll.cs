/*
 * Shows the price of the unlock-all purchase and handles buying it. Update waits for CloudManager
 * to finish initialising, and starts initialisation if it is idle. It then shows the price and
 * enables the buy button. A successful purchase unlocks all rides and loads fetch-content; a
 * failure hides the purchasing overlay.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

using ZenFulcrum.Track;

using PlayFab.ClientModels;


public class UIUnlockAll : MonoBehaviour
{

	public Text txtPrice;
	public Button butBuy;

	public GameObject rootPurchasing;

	CloudManager _cm;
	bool _initDone;

	// Use this for initialization
	void Start ()
	{
		_cm = FindObjectOfType<CloudManager>();

		butBuy.interactable = false;

		rootPurchasing.SetActive(false);
	}

	// Update is called once per frame
	void Update ()
	{
		// This branch runs while _initDone is false and a CloudManager was found; otherwise the
		// text reads loading and the button stays disabled.
		if (_initDone == false && _cm != null)
		{
			if (_cm.isInitialized == true)
			{
				txtPrice.text = _cm.GetDisplayPrice("thrills_unlock_all");
				butBuy.interactable = true;
			}
			else if (_cm.isInitializing == false)
			{
				txtPrice.text = "loading...";
				butBuy.interactable = false;

				_cm.Initialize(null, null);
			}
		}
		else
		{
			txtPrice.text = "loading...";
			butBuy.interactable = false;
		}
	}

	public void ClickClose()
	{
		gameObject.SetActive(false);
	}


	public void ClickBuy()
	{
		// The overlay stays up until the purchase fails or the unlock changes the scene.
		rootPurchasing.SetActive(true);

		_cm.Purchase("thrills_unlock_all", itm =>
		{
			ProcessUnlock(); 
		}, 
		failed => 
		{
			rootPurchasing.SetActive(false);
		});
	}
	public void ClickPlay()
	{
		SceneManager.LoadScene("mythemepark");
	}

	void ProcessUnlock()
	{
		gameObject.SetActive(false);

		MyParkManager.UnlockAllRidesForViewing();

		SceneManager.LoadScene("fetch-content");
	}
}
