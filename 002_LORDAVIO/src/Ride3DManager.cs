/*
 * Runs a 3D ride scene. The cart stays frozen while the player picks VR or non-VR mode; the ride
 * then starts, and an end-of-ride menu appears when the cart reaches rideCompleteTrack. Update
 * polls the Back button, the cart's current track and the static autoStartInVR flag.
 * _menuActivated and _menuArming gate the menu so that it shows once per arrival.
 * AllowMenuActivationAgainIn rearms the menu 20 seconds after CartManager reports that the ride
 * has started. Closing the menu releases the cart and starts ad preloading.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

using Admix;
using CoreX;
using ZenFulcrum.Track;



public class Ride3DManager : MonoBehaviour
{
	public InSceneAdCube adCube;
	public InSceneAdCube adCubeDuringUI;

	public Track rideCompleteTrack;
	public GameObject rootCompleteMenu;



	GameObject _rootSelectModeUI;
	GameObject _rootSelectBackUI;


	bool _menuActivated = false;
	bool _menuArming = false;

	/// <summary>
	/// Number of arrivals that pass without the menu; it drops on every arrival, so it goes below
	/// zero once the menu starts showing.
	/// </summary>
	public int skipComplete = 0;

	/// <summary>
	/// Static so that it can be set before this scene runs; Update consumes it once and starts a VR
	/// ride.
	/// </summary>
	public static bool autoStartInVR = false;


	TrackCart _cart;
	NoGyroHeadTracking _accel;

	// Use this for initialization
	void Start ()
	{
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		// Find and scene selecetion UI
		_rootSelectModeUI = GameObject.Find("@@select-mode@@");
		// The back UI is looked up before it is hidden, since GameObject.Find returns only active
		// objects.
		_rootSelectBackUI = GameObject.Find("@@back@@");
		_rootSelectBackUI.SetActive(false);

		_cart = FindObjectOfType<TrackCart>();


		UITileAd[] tiles = FindObjectsOfType<UITileAd>();
		foreach (UITileAd tile in tiles)
		{
			// remove tile ads if there's no gyro. No VR will
			// be possible. 
			if (SystemInfo.supportsGyroscope == false)
			{
				tile.gameObject.SetActive(false);
			}
		}


		rootCompleteMenu.SetActive(false);

		// Unless the remote setting is exactly "on", adCube is cleared, and _StartRide then
		// releases the cart directly instead of showing the cube.
		string cubetype = CxApi.Settings.GetVariable("3dadcube_mode", "off");
		if (cubetype != "on")
		{
			adCube = null;
		}

		// lock cart and track
		TrackCart cart = _cart;
		// Freezing the position holds the cart still while the mode selection UI is showing.
		cart.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezePosition;


		if (adCubeDuringUI != null) adCubeDuringUI.gameObject.SetActive(true);
	}

	/// <summary>
	/// Waits AdLogic.WAIT_RIDE_PRELOAD seconds of real time, unaffected by timeScale, then starts
	/// preloading ads.
	/// </summary>
	System.Collections.IEnumerator CacheAds()
	{

		yield return new WaitForSecondsRealtime(AdLogic.WAIT_RIDE_PRELOAD);


		AdLogic.PreloadDuringRide(true);
	}


	void OnDestroy()
	{
		// Restores normal time so that a changed timeScale does not carry into the next scene.
		Time.timeScale = 1f;
	}

	// Update is called once per frame
	void Update ()
	{
		// In VR, Back loads the exit-vr scene; otherwise it leaves through ExitRide.
		if (CxApi.Input.GetButton("Back"))
		{
			if (CxApi.VR.IsVREnabled())
			{
				Application.LoadLevel("exit-vr");
			}
			else
			{
				ExitRide();
			}
		}


		// Checked every frame; _menuActivated stops repeated activation while the cart stays on
		// the completion track.
		if (_menuActivated == false)
		{
			if (_cart.CurrentTrack == rideCompleteTrack)
			{
				ActivateEndOfRideMenu();
			}
		}

		if (autoStartInVR == true)
		{
			autoStartInVR = false;

			StartRide(true);
		}

	}


	public void StartRidingCart()
	{
		CloseEndOfRideMenu();

		StartCoroutine(CacheAds());
	}


	void ActivateEndOfRideMenu()
	{
		// Set first so that the menu logic runs once per arrival; only AllowMenuActivationAgainIn
		// clears the flag.
		_menuActivated = true;

		// The first skipComplete arrivals skip the menu, and the cart keeps moving. With 2, the
		// first two arrivals skip it and the third shows it. A skip arms it again unless an
		// arming is already under way.
		if (skipComplete <= 0)
		{
			rootCompleteMenu.SetActive(true);
		
			// lock cart and track
			TrackCart cart = _cart;
			cart.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezePosition;

			CxApi.VR.EnableReticle(true);
		}
		else if (!_menuArming)
		{
			StartCoroutine(AllowMenuActivationAgainIn(20));
		}

		// This runs on every call, including calls where the menu is shown.
		skipComplete--;
	}

	void CloseEndOfRideMenu()
	{
		rootCompleteMenu.SetActive(false);

		// unlock cart and track
		TrackCart cart = _cart;
		cart.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;

		CxApi.VR.EnableReticle(false);

		// The next arrival can show the menu only after the ride has restarted and a further 20
		// seconds have passed.
		StartCoroutine(AllowMenuActivationAgainIn(20));
	}

	/// <summary>
	/// Holds _menuArming for its whole run. It waits frame by frame until
	/// CartManager.rideHasStarted is true, then waits tm scaled seconds before clearing both flags.
	/// </summary>
	IEnumerator AllowMenuActivationAgainIn(float tm = 20f)
	{
		_menuArming = true;
		CartManager cm = FindObjectOfType<CartManager>();
		while (cm.rideHasStarted == false)
		{
			yield return new WaitForEndOfFrame();
		}



		// WaitForSeconds uses scaled time, so while timeScale is 0 this wait does not finish.
		yield return new WaitForSeconds(tm);

		_menuActivated = false;
		_menuArming = false;
	}



	public void ContinueRide()
	{
		CloseEndOfRideMenu();
	}

	public void ExitRide()
	{
		if (CoreX.CxApi.VR.IsVREnabled())
		{
			Application.LoadLevel("channels-vr");
		}
		else
		{
			Application.LoadLevel("menu");
		}
	}



	public void StartRide(bool inVR)
	{
		StartCoroutine(_StartRide(inVR));
	}


	/// <summary>
	/// Hides the selection UI, sends analytics, resets the viewer, switches to VR if needed and
	/// loads the manual billboards. Only after all of that does it start the cart through
	/// CartManager.
	/// </summary>
	IEnumerator _StartRide(bool inVR)
	{
		_rootSelectModeUI.SetActive(false);
		// remove select ad cube
		if (adCubeDuringUI != null) adCubeDuringUI.gameObject.SetActive(false);



		if (inVR)
		{
			CxApi.Analytics.TrackEvent("start-vr");
		}
		else
		{
			CxApi.Analytics.TrackEvent("start-nonvr");
		}
		CxApi.Analytics.TrackEvent("select-3dride", new System.Collections.Generic.Dictionary<string, object>
                {
					{"ride", Application.loadedLevelName},
					{"vr", inVR == true ? "true" : "false"}
                }
        );


		// Real-time waits still run if timeScale is 0 before it is set to 1 further down.
		yield return new WaitForSecondsRealtime(0.1f);

		// reset camera (NGUI buttons thing)
		UniversalVRViewer viewer = GameObject.FindObjectOfType<UniversalVRViewer>();
		viewer.transform.localPosition = Vector3.zero;
		viewer.transform.localEulerAngles = Vector3.zero;


		bool alreadyVR = false;
		if (inVR)
		{
			// If VR is already on, head tracking is unlocked now; otherwise it is unlocked in the
			// EnableVR callback.
			alreadyVR = CxApi.VR.IsVREnabled();
			if (alreadyVR == true)
			{
				_accel = GameObject.FindObjectOfType<NoGyroHeadTracking>();
				if (_accel)
				{
					_accel.lockHorizontalAxis = false;
				}
			}
			else
			{
				CxApi.VR.EnableVR(true, (ok) =>
				{
					_accel = GameObject.FindObjectOfType<NoGyroHeadTracking>();
					if (_accel)
					{
						_accel.lockHorizontalAxis = false;
					}
				}, null);
			}

			_rootSelectBackUI.SetActive(false);
		}

		LoadBillboardAds(inVR);


		yield return new WaitForSecondsRealtime(0.1f);

		// wait for camera and head tracking time to delay
		if (inVR && alreadyVR == false) yield return new WaitForSecondsRealtime(4f);

		Time.timeScale = 1f;


		// With an ad cube, the cart stays frozen until StartRidingCart or ContinueRide closes the
		// menu; without one, the cart is released here.
		if (adCube != null)
		{
			adCube.gameObject.SetActive(true);
		}
		else
		{
			CloseEndOfRideMenu();
		}

		CartManager cm = FindObjectOfType<CartManager>();
		cm.OnStartRide();
	}

	void LoadBillboardAds(bool vrEnabled)
	{
		// only init billboard ads?
		LORDAVIO.Ads.Behaviours.BillboardAd[] ads = FindObjectsOfType<LORDAVIO.Ads.Behaviours.BillboardAd>();
		foreach (LORDAVIO.Ads.Behaviours.BillboardAd ad in ads)
		{
			// Only billboards whose showMode is Manual are loaded here.
			if (ad.showMode == LORDAVIO.Ads.Behaviours.ShowBillboard.Manual) ad.LoadBillboard();
		}
	}
}
