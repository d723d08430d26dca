/*
 * Fetches the build profile's online settings XML and compares the app version with entries under
 * versions. The status, matched store link and check time are cached in static fields.
 * CheckForUpdates runs the fetch on the shared runtime behaviour and reports through null-guarded
 * callbacks. OpenStorePage opens only a link set by a successful match.
 */
using System;
using System.Collections;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.Networking;
using CoreX;
using LORDAVIO.Internal;

namespace LORDAVIO.AppUpdates.API {
	public static class cxAppUpdates {

		private static UpdateStatus _latestUpdateStatus;
		public static UpdateStatus latestUpdateStatus {
			get { return _latestUpdateStatus; }
		}

		private static DateTime _lastCheck;
		public static DateTime lastCheck {
			get { return _lastCheck; }
		}

		private static string _storeURL;
		public static string storeURL {
			get { return _storeURL; }
		}

		public static void CheckForUpdates(Action<UpdateStatus> checkCompleted, Action<string> checkFailed) {
			MonoBehaviour runtimeMB = InternalUtil.GetRuntimeBehaviour();
			runtimeMB.StartCoroutine(_CheckVersion((ok) => {
				if (checkCompleted != null) {
					checkCompleted(ok);
				}
			}, fail => {
				if (checkFailed != null) {
					checkFailed(fail);
				}
			}));

		}

		public static void OpenStorePage() {
			if (!string.IsNullOrEmpty(_storeURL)) { 
				Application.OpenURL(_storeURL);
			}
		}

		static IEnumerator _CheckVersion(Action<UpdateStatus> checkCompleted, Action<string> checkFailed) {

			// Reset before fetching, so a failed check or one matching no entry leaves the status
			// at Unknown.
			_latestUpdateStatus = UpdateStatus.Unknown;
            _lastCheck = DateTime.Now;
            
            BuildProfile bp = CxApi.Settings.BuildProfile;
            bool completed = false;
 
			if (bp != null && bp.onlineSettings) {
				string url = bp.onlineSettingsURL;
				if (!string.IsNullOrEmpty(url)) {
					
					// Each @@rnd@@ token becomes a random non-negative number, so each request URL
					// differs.
					url = url.Replace("@@rnd@@", string.Empty + UnityEngine.Random.Range(0, int.MaxValue));

					WWW w = new WWW(url);
					while (!w.isDone) {
						yield return new WaitForSeconds(1f);
					}
					if (string.IsNullOrEmpty(w.error)) {
						ParseVersionInfo(w.text);
						completed = true;
					}
					w.Dispose();
				}
			} 

			// Completed means the download had no error, even if the XML was invalid or nothing
			// matched; the failure message separates missing settings from a failed download.
			if (completed) {
				checkCompleted.Invoke(_latestUpdateStatus);
			} else if (bp == null || bp.onlineSettings == false || string.IsNullOrEmpty(bp.onlineSettingsURL)) {
				checkFailed.Invoke("Version checking requires valid online settings configured in the BuildProfile");
			} else {
				checkFailed.Invoke("Failed to load online version info");
			}
		}

		/// <summary>
		/// Reads right to left: digits within a segment get place values 1, 10, 100, and each dot
		/// multiplies the segment weight by 1000; other characters are skipped. "1.2.3" gives 3 +
		/// 2*1000 + 1*1000000 = 1002003. Ordering holds while each segment stays below 1000.
		/// </summary>
		private static int ConvertToNumericVersion(string v) {

			int res = 0;
			int multiplyer3 = 1;
			int multiplyer2 = 1;

			for (int i = v.Length - 1; i >= 0; i--) {
				char c = v[i];
				if (IsNumeric(c)) {
					res += int.Parse("" + c) * multiplyer2 * multiplyer3;
					multiplyer2 *= 10;
				} else if (c == '.') {
					multiplyer3 *= 1000;
					multiplyer2 = 1;
				}
			}
			return res;
		}

		private static bool IsNumeric(char c) {
			if (c == '0') { return true; }
			if (c == '1') { return true; }
			if (c == '2') { return true; }
			if (c == '3') { return true; }
			if (c == '4') { return true; }
			if (c == '5') { return true; }
			if (c == '6') { return true; }
			if (c == '7') { return true; }
			if (c == '8') { return true; }
			if (c == '9') { return true; }
			return false;
		}

		static void ParseVersionInfo(string config) {

			XDocument xDocument = null;
			if (!string.IsNullOrEmpty(config)) {
				bool parsedOk = false;
				try {
					xDocument = XDocument.Parse(config);
					// A document whose root is not settings is handled like a parse error and
					// ignored.
					parsedOk = xDocument.Root.Name.ToString().Equals("settings");
				} catch(Exception) {
                    parsedOk = false;
				}	
					if (!parsedOk) {
						Debug.LogWarning ("[core-x] online settings file was invalid!");
						xDocument = null;
					}
			}

			if (xDocument != null) {
				XElement versionsElem = xDocument.Root.Element("versions");
				if (versionsElem != null) {	
					var versions = versionsElem.Elements("version");
					if (versions != null) {
						foreach (var v in versions) {
							if (v.Attributes() != null) {
								var storeUrlElem = v.Attribute("store_url");
								var versionElem = v.Attribute("version");
								var minVersionElem = v.Attribute("min_version");
								var platform = v.Attribute("platform");
								var profile = v.Attribute("profile");

								if (storeUrlElem != null && versionElem != null) {

									string plat = platform == null ? string.Empty : platform.Value;
									string prof = profile == null ? string.Empty : profile.Value;
									bool filter = true;

									// Profile and platform filter only when present: profile
									// matches the build profile name ignoring case, and platform
									// is lowered before comparing with CxApi.GetPlatformString.
									if (!string.IsNullOrEmpty(prof)) {
										if (prof.ToLower() != CxApi.Settings.BuildProfile.name.ToLower()) {
											filter = false;
										}
									}

									if (filter) {
										if (!string.IsNullOrEmpty(plat)) {
											if (plat.ToLower() != CxApi.GetPlatformString()) {
												filter = false;
											}
										}
									}

									// Each passing entry overwrites status and store link, so the
									// last match wins.
									if (filter) {
										int onlineVersion = ConvertToNumericVersion(versionElem.Value);
										int appVersion = ConvertToNumericVersion(CxApi.Settings.GetAppVersion());
										if (appVersion < onlineVersion) {
											// App 1.2.0, online 1.3.0 and min_version 1.2.5 give
											// 1002000 < 1003000 and 1002000 < 1002005, so
											// UpdateRequired; without min_version,
											// UpdateAvailable.
											if ( minVersionElem != null && appVersion < ConvertToNumericVersion(minVersionElem.Value)) {
												_latestUpdateStatus = UpdateStatus.UpdateRequired;
											} else {
												_latestUpdateStatus = UpdateStatus.UpdateAvailable;
											}
										} else {
											_latestUpdateStatus = UpdateStatus.LatestVersion;
										}

										_storeURL = storeUrlElem.Value;
									}
								}
							}
						}
					}
				}
			}
		}
    }
}
