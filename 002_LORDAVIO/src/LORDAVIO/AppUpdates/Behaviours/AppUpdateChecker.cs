/*
 * Runs app update checks at most once per checkInterval seconds of real time and turns the status
 * into UnityEvents. Between checks it replays the last cached status instead of fetching again.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using LORDAVIO.AppUpdates.API;

namespace LORDAVIO.AppUpdates.Behaviours {
	public class AppUpdateChecker : MonoBehaviour {

		public bool checkOnStart = true;
		public float checkInterval = 720f;

		[Header("Events")]
		public UnityEvent OnCheck;
		public UnityEvent OnUpToDate;
		public UnityEvent OnUpdateAvailable;
		public UnityEvent OnUpdateRequired;
		public UnityEvent OnCompleted;
		public UnityEvent OnFailed;

		/// <summary>
		/// Static, so the interval is shared by every instance of this component.
		/// </summary>
		private static float _lastCheck = 0f;
		
		void Start() {
			if (checkOnStart) {
				 CheckForUpdates();
			}
		}

		public void OpenStorePage() {
			cxAppUpdates.OpenStorePage();
		}

		public void CheckForUpdates(bool ignoreInterval = false) {
			
			// OnCheck fires on every call, including ones answered from the cached status.
			TriggerCheck();

			if (IsIntervalExpired() || ignoreInterval) {

				cxAppUpdates.CheckForUpdates (
					check => {
						_lastCheck = Time.realtimeSinceStartup;
						TriggerCompleted(check);	
					}, 
					fail => {
						// Resetting to zero makes the next call fetch again regardless of the
						// interval.
						_lastCheck = 0f;
						TriggerFailed(fail);
					}
				);

			} else {
				TriggerCompleted(cxAppUpdates.latestUpdateStatus);
			}
		}

		bool IsIntervalExpired() {
			if (_lastCheck <= 0f) {
				return true;
			}
			// With the default 720 and a success at 100 seconds, calls before 820 seconds reuse
			// the cached status.
			return Time.realtimeSinceStartup > (_lastCheck + checkInterval);
		}

		void TriggerCheck() {
			OnCheck.Invoke();
		}

		void TriggerFailed(string err) {
			OnFailed.Invoke();
		}

		void TriggerUpToDate() {
			OnUpToDate.Invoke();
		}

		void TriggerUpdateAvailable() {
			OnUpdateAvailable.Invoke();
		}

		void TriggerUpdateRequired() {
			OnUpdateRequired.Invoke();
		}

		void TriggerCompleted(UpdateStatus status) {
			// OnCompleted always fires first; Unknown raises no further event.
			OnCompleted.Invoke();
			if (status == UpdateStatus.UpdateAvailable) {
				TriggerUpdateAvailable();
			} else if (status == UpdateStatus.UpdateRequired) {
				TriggerUpdateRequired();
			} else if (status == UpdateStatus.LatestVersion) {
				TriggerUpToDate();
			}
		}
	}
}
