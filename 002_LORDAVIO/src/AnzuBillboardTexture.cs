/*
 * Configures an AnimatedTexture for one billboard and turns its placement callbacks into a single
 * success or failure report to the owning AnzuBillboard. Init must run before any callback, since
 * NotifyEvent uses the stored billboard.
 */
using System.Collections;
using UnityEngine;
using anzu;
using UnityEngine.UI;

public class AnzuBillboardTexture : AnimatedTexture {
	
	private AnzuBillboard _anzuBillboard;
	public Button clickButton;
	private bool eventFired = false;
	private bool _interactionsAllowed;

	public void Init(AnzuBillboard anzuBillboard, string placementTag, bool vidAllowed, bool allowInteraction) {

		// The channel is the active scene name plus "V" when video is allowed and "I" when
		// interaction is allowed, so scene "Lobby" with both gives "LobbyVI".
		string chanName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;

		if (vidAllowed) {
			chanName += "V";
		}
		
		if (allowInteraction) {
			chanName += "I";
		}

		_anzuBillboard = anzuBillboard;
		channelName = chanName;
		channelTags = placementTag;
		allowsVideos = vidAllowed;
		allowsInteractive = allowInteraction;
		_interactionsAllowed = allowInteraction;

		clickButton.gameObject.SetActive(false);
	}
	
	public override void OnPlacementEmptyEvent (int index)
	{
		base.OnPlacementEmptyEvent (index);
	
		Debug.Log("$$$$$$$$$$$$$$$$$$$$$$$$$$$ANZU EMPTY");

		NotifyEvent(false);
	}
	
	public override void OnFallbackTimeoutEvent ()
	{
		base.OnFallbackTimeoutEvent ();
		Debug.Log("$$$$$$$$$$$$$$$$$$$$$$$$$$$ANZU TIMEOUT");

		NotifyEvent(false);
	}
	
	public override void OnPlaybackInitiated ()
	{
		base.OnPlaybackInitiated ();

		NotifyEvent(true);
		if (_interactionsAllowed) {
			StartCoroutine(CheckClickable());
		}

		Debug.Log("$$$$$$$$$$$$$$$$$$$$$$$$$$$ANZU PLAYBACK");
	}

	IEnumerator CheckClickable() {
		// After 0.1 seconds of unscaled time the button is scaled to 0.7 in VR or 1 otherwise, and
		// shown only if IsClickable is true.
		yield return new WaitForSecondsRealtime(0.1f);
		if (CoreX.CxApi.VR.IsVREnabled()) {
			clickButton.GetComponent<RectTransform>().localScale = new Vector3(0.7f, 0.7f, 0.7f);
		} else {
			clickButton.GetComponent<RectTransform>().localScale = Vector3.one;
		}
		clickButton.gameObject.SetActive(IsClickable());
	}

	void NotifyEvent(bool succes) {
		// Only the first of empty, timeout or playback is reported; a failure also deactivates
		// this object.
		if (!eventFired) {
			eventFired = true;
			if (!succes) {
				gameObject.SetActive(false);
			}
			_anzuBillboard.completedEvent.Invoke(succes);
		}
	}

	public void OnClick() {
		Interact (0);
	}
}
