/*
 * Wraps an AdMix request object as a billboard provider. Init picks the container's video or image
 * request and activates this object, and LoadAd starts a coroutine that reports fill through
 * completedEvent. In the right VR mode, the coroutine activates the request and polls it each
 * frame until a bid id appears, the waiting time reaches 3 seconds, or attempts exceed maxAttempts
 * (capped at 3).
 */
using UnityEngine;

public class AdMixBillboard : LORDAVIO.Ads.Behaviours.BillboardAdProvider {

	public bool video;
	private Admix.AdmixCore.advirRequest admixRequest;
	public System.Action<bool> completedEvent;

	public override int Init(LORDAVIO.Ads.Behaviours.BillboardAd container)  {

		// When video is wanted but the container disallows it, admixRequest is not assigned here,
		// so with no earlier value Init returns -1.
		if (video) {
			if (container.allowVideo) {
				admixRequest = container.adMixVideo;
			}
		} else {
			admixRequest = container.adMixImage;
		}

		if (admixRequest == null) {
			return -1;
		}

		gameObject.SetActive(true);
		return GetCpmConfig(video ? 10 : 5);
    }

	public override void LoadAd(System.Action<bool> completed) { 
		completedEvent = completed;
		StartCoroutine(_HandleRequest());
	}

	public override bool IsInteractable() {
		return false;
	}

	public override string GetProviderName() {
		if (video) {
			return "admixvid";
		}
		return "admix";
	}

	private bool IsRequiredMode() {
		// True when VR enabled and mode switching differ: enabled and not switching, or disabled
		// and switching; both true or both false gives false.
		if (CoreX.CxApi.VR.IsVREnabled() && !CoreX.CxApi.VR.IsSwitchingMode()) {
			return true;
		} else if(!CoreX.CxApi.VR.IsVREnabled() && CoreX.CxApi.VR.IsSwitchingMode()) {
			return true;
		}
		return false;
	}

	private System.Collections.IEnumerator _HandleRequest() {

		float timeBusy = 0;
		bool adFilled = false;

		if (IsRequiredMode()) {
			
			if (admixRequest.maxAttempts > 3) {
				admixRequest.maxAttempts = 3;
			}

			admixRequest.gameObject.SetActive(true);
			yield return new WaitForEndOfFrame();

			while(admixRequest.attempts <= admixRequest.maxAttempts) { 
				
				while(admixRequest.isRequesting) {
					yield return new WaitForEndOfFrame();
					timeBusy += Time.deltaTime;
				}

				if (!string.IsNullOrEmpty(admixRequest.bidId)) {
					adFilled = true;
					break;
				}

				yield return new WaitForEndOfFrame();
				timeBusy += Time.deltaTime;
				// timeBusy grows only by frame deltas spent waiting, so after about 3 seconds the
				// loop gives up even if attempts remain.
				if (timeBusy >= 3f) {
					break;
				}
			}
		} 
		
		// Unfilled requests, including when the VR mode check failed and nothing was polled, have
		// their object switched off before the result is reported.
		if (!adFilled) {
			admixRequest.gameObject.SetActive(false);
		}

		Debug.Log("*********************** AM fill = " + adFilled);

		completedEvent.Invoke(adFilled);
	}
}
