/*
 * Billboard provider that hands placement settings to a sibling AnzuBillboardTexture, which later
 * reports fill through completedEvent; LoadAd only stores the callback and activates the object.
 */
using UnityEngine;

public class AnzuBillboard : LORDAVIO.Ads.Behaviours.BillboardAdProvider {

	private AnzuBillboardTexture anzuBillboardTexture;
	private bool _interactable = true;
	public System.Action<bool> completedEvent;

	public override int Init(LORDAVIO.Ads.Behaviours.BillboardAd container)  {

		// Without an app key the provider declines with -1 and the texture is never initialized.
		if (string.IsNullOrEmpty(CoreX.CxApi.Settings.BuildProfile.anzuAppKey)) {
			return -1;
		}

		anzuBillboardTexture = GetComponent<AnzuBillboardTexture>();
		anzuBillboardTexture.Init(this, container.placementTag, container.allowVideo, container.allowInteraction);

		_interactable = container.allowInteraction;
		return GetCpmConfig(1);
    }

	public override void LoadAd(System.Action<bool> completed) { 
		completedEvent = completed;
		gameObject.SetActive (true);
	}

	public override bool IsInteractable() {
		return _interactable && anzuBillboardTexture.IsClickable();
	}

	public override string GetProviderName() {
		return "anzu";
	}
}
