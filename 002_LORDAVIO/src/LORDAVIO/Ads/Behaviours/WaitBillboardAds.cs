/*
 * Raises OnStart, then holds OnReady until the listed billboards have reported ready or failed, or
 * timeOut seconds pass. With no billboards set in the inspector, it gathers all BillboardAd
 * objects in the scene; with none at all, OnReady fires at once.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace LORDAVIO.Ads.Behaviours {

	public class WaitBillboardAds : MonoBehaviour {

		public BillboardAd[] billboards;

		[Header("Events")]
		public UnityEvent OnStart;
		public UnityEvent OnReady;
		public float timeOut = 8f;
		private int readyCount;

		void Awake() {
			if (billboards.Length == 0) {
				billboards = FindObjectsOfType<BillboardAd> ();
			}

			foreach (var b in billboards) {
				b.OnAdFailed.AddListener(OnCompleted);
				b.OnAdReady.AddListener(OnCompleted);
			}
		}

		IEnumerator Start() { 

			float tm = 0;

			OnStart.Invoke();

			if (billboards.Length > 0) {
				while (readyCount < billboards.Length) {
					yield return new WaitForEndOfFrame ();
					tm += Time.deltaTime;
					if(tm >= timeOut) {
						break;
					}
				}
			}
			TriggerReady();
		}

		void TriggerReady() {
			OnReady.Invoke();
		}

		void OnCompleted() {
			// Counts events rather than distinct billboards, so a billboard raising both events
			// counts twice.
			readyCount++;
		}
	}
}
