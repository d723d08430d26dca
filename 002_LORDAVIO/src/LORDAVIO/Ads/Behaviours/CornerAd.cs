/*
 * Drives the shared corner layout ad through cxAds and mirrors its progress as UnityEvents. OnLoad
 * fires when a preload starts and OnLoadComplete when the state reaches AdReady. OnShow fires just
 * before showing, and OnFail when waiting ends in any other state. Coroutines poll the state once
 * per frame while it is Loading.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using LORDAVIO.Ads.API;

namespace LORDAVIO.Ads.Behaviours {
	public class CornerAd : MonoBehaviour {

		[Header("Events")]
		public UnityEvent OnLoad;
		public UnityEvent OnLoadComplete;
		public UnityEvent OnShow;
		public UnityEvent OnFail;

		public bool loadOnStart = true;
		public bool showOnStart = true;
		public bool closeOnDestroy = true;

		void Start() {

			// An ad already ready at start still raises OnLoadComplete, so listeners get it
			// whether or not this component started the load.
			if (loadOnStart && cxAds.GetLayoutAdState(LayoutAdType.CornerAd) == AdState.AdReady) {
				TriggerLoadComplete();
			}

			if (loadOnStart && cxAds.GetLayoutAdState(LayoutAdType.CornerAd) == AdState.NoAd) {
				TriggerLoad();
				cxAds.PreloadLayoutAd(LayoutAdType.CornerAd);
				StartCoroutine(WaitForLoad(showOnStart));
			} else {
				if (showOnStart) {
					ShowAd();
				}
			}
		}

		void OnDestroy() {
			if (closeOnDestroy) {
				CloseAd();
			}
		}
		
		public void ShowAd () {
			// NoAd preloads then shows, Loading waits then shows, AdReady shows at once, and any
			// other state raises OnFail.
			if (cxAds.GetLayoutAdState(LayoutAdType.CornerAd) == AdState.NoAd) {
				TriggerLoad();
				cxAds.PreloadLayoutAd(LayoutAdType.CornerAd);
				StartCoroutine(WaitForLoad(true));
			} else if (cxAds.GetLayoutAdState(LayoutAdType.CornerAd) == AdState.Loading) {
				StartCoroutine(WaitForShow());
			} else if (cxAds.GetLayoutAdState(LayoutAdType.CornerAd) == AdState.AdReady) {
				TriggerShow();	
				cxAds.ShowLayoutAd(LayoutAdType.CornerAd);
			} else {
				TriggerFail();
			}
		}
 		
 		IEnumerator WaitForLoad(bool showWhenLoaded) {
			// If the preload leaves the state other than Loading right away, the loop exits on its
			// first check.
			while (cxAds.GetLayoutAdState(LayoutAdType.CornerAd) == AdState.Loading) {
				yield return new WaitForEndOfFrame();
			}
			if (cxAds.GetLayoutAdState(LayoutAdType.CornerAd) == AdState.AdReady) {
				TriggerLoadComplete();
				if (showWhenLoaded) {
					TriggerShow();
					cxAds.ShowLayoutAd(LayoutAdType.CornerAd);
				}
			} else {
				TriggerFail();
			}
		}

		IEnumerator WaitForShow() {
			while (cxAds.GetLayoutAdState (LayoutAdType.CornerAd) == AdState.Loading) {
				yield return new WaitForEndOfFrame ();
			}
			if (cxAds.GetLayoutAdState (LayoutAdType.CornerAd) == AdState.AdReady) {
				TriggerShow ();
				cxAds.ShowLayoutAd (LayoutAdType.CornerAd);
			} else {
				TriggerFail ();
			}
		}

		public void CloseAd () {
			cxAds.CloseLayoutAd(LayoutAdType.CornerAd);
		}

		void TriggerLoad() {
			OnLoad.Invoke();
		}

		void TriggerLoadComplete() {
			OnLoadComplete.Invoke();
		}

		void TriggerShow() {
			OnShow.Invoke();
		}

		void TriggerFail() {
			OnFail.Invoke();
		}
	}
}
