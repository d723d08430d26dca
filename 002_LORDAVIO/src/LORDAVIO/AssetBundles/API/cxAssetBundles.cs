/*
 * Loads asset bundles from a remote server or StreamingAssets and reads CRC values from remote
 * .manifest files. Each loader starts a coroutine on the shared runtime behaviour and returns at
 * once. Loaders return a Progress object polling the request, or start the manifest download
 * without one. Results arrive through ready and error callbacks that the public methods guard
 * against null. Relative URLs get the build profile's asset bundle server URL as prefix.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using LORDAVIO.Internal;
using CoreX;

namespace LORDAVIO.AssetBundles.API {
	/// <summary>
	/// Lets callers poll a web download and a file load the same way.
	/// </summary>
	public abstract class Progress {
		public abstract float GetProgress();
	}

	public class LoadFileProgress : Progress {
		AssetBundleCreateRequest _r;
		public LoadFileProgress(AssetBundleCreateRequest r) {
			_r = r;
		}
		public override float GetProgress () {
			return _r.progress;
		}
	}

	public class DownloadProgress : Progress {
		UnityWebRequest _wr;
		public DownloadProgress(UnityWebRequest wr) {
			_wr = wr;
		}
		public override float GetProgress () {
			return _wr.downloadProgress;
		}
	}
	
	public static class cxAssetBundles {

		/// <summary>
		/// Passes a crc of 0, which Unity treats as no CRC check.
		/// </summary>
		public static Progress LoadRemoteBundle(string url, Action<AssetBundle> ready, Action<string> error = null) {
			return LoadRemoteBundle(url, 0, ready, error);
		}

		public static Progress LoadRemoteBundle(string url, uint crc, Action<AssetBundle> ready, Action<string> error = null) {
			
			url = PatchURL(url);
			uint cacheVersion = GetCacheVersion();

			UnityWebRequest req;
			// A positive cacheWithVersion stores the bundle in Unity's cache under that version;
			// zero or negative sends the request without a version.
			if (cacheVersion > 0) {
				req = UnityWebRequest.GetAssetBundle(url, cacheVersion, crc);
			} else {
				req = UnityWebRequest.GetAssetBundle(url, crc);
			}

            // These headers ask servers and proxies not to answer with a cached copy.
            req.SetRequestHeader("Cache-Control", "no-cache, no-store, must-revalidate");
            req.SetRequestHeader("Pragma", "no-cache");
            req.SetRequestHeader("Expires", "0");

			StartCoroutine(
				DownloadBundleCoroutine(req, 
					(done) => {
						if (ready != null) {
							ready(done);
						}
					},
					(failed) => {
						if (error != null) {
							error(failed);
						}
					}
				)
			);

			// Wraps the same request, so it can be polled from 0 to 1 while the coroutine runs.
			return new DownloadProgress(req);
		}

		public static bool IsBundleCached(string url) {
			url = PatchURL(url);
			return Caching.IsVersionCached(url, (int)GetCacheVersion());
		}

		private static uint GetCacheVersion() {
			// The cast runs first and is replaced by 0 when the setting is negative, so -1 gives
			// 0.
			uint cacheVersion = (uint)CxApi.Settings.BuildProfile.cacheWithVersion;
            if (CxApi.Settings.BuildProfile.cacheWithVersion < 0) {
                cacheVersion = 0u;
            }
			return cacheVersion;
		}

		public static void ClearCache() {
			Caching.ClearCache();
		}

		static Coroutine StartCoroutine(IEnumerator r) {
			MonoBehaviour runtimeMB = InternalUtil.GetRuntimeBehaviour();
			return runtimeMB.StartCoroutine(r);
		}

		static string PatchURL(string url) {
			// Any URL starting with http, including https, is kept; "bundles/ui" becomes the
			// server URL directly followed by "bundles/ui", with no separator added.
			if (url.StartsWith("http")) {
                 //  Don't patch if url is absolute.
				return url;
			}
			return CxApi.Settings.BuildProfile.assetBundleServerURL + url;
		}

		public static void LoadRemoteBundleInfo(string bundleURL, Action<RemoteBundleInfo> ready, Action<string> error = null) {
			bundleURL = PatchURL(bundleURL);
			// The manifest is expected at the bundle URL plus .manifest.
			StartCoroutine(
				DownloadManifestCoroutine(bundleURL + ".manifest", 
					(done) => {
						if (ready != null) {
							ready(done);
						}
					},
					(failed) => {
						if (error != null) {
							error(failed);
						}
					}
				)
			);
		}

		static IEnumerator DownloadManifestCoroutine(string manifelURL, Action<RemoteBundleInfo> ready, Action<string> error = null) {
			using (WWW www = new WWW(manifelURL))
			{
			    yield return www;
				if (!string.IsNullOrEmpty(www.error)) {
					error(www.error);
					yield break;
				}

				string crc = ParseCRC(www.text);
				string version = ParseVersion(www.text);

				if (string.IsNullOrEmpty(crc)) {	
					error("Failed to parse CRC");
				} else {
                    RemoteBundleInfo rbi = new RemoteBundleInfo();
                    rbi.crc = uint.Parse(crc);
                    // The bundle URL is the manifest URL with .manifest removed, so
                    // ".../ui.manifest" becomes ".../ui"; uint.Parse accepts the leading space
                    // ParseCRC keeps.
                    rbi.url = manifelURL.Replace(".manifest", string.Empty);
                    ready(rbi);
				}

				yield return null;
			}
		}

		static string ParseCRC(string manifest) {
			string res = string.Empty;

			// Takes characters after "CRC:" while they are spaces or digits, so "CRC: 2749\n"
			// yields " 2749"; a missing label yields an empty string.
			int start = manifest.IndexOf("CRC:");
			if (start < 0) { return res; } else {
				start = start + 4;
			}

			int end = start;
			while(end < manifest.Length && (manifest[end] == ' ' || IsNumeric(manifest[end]))	) {
				end++;
			}

			res = manifest.Substring(start, end - start);

			return res;
		}

		static string ParseVersion(string manifest) {
			string res = string.Empty;

			int start = manifest.IndexOf("serializedVersion:");
			if (start < 0) { return res; } else {
				start = start + 18;
			}

			int end = start;
			
			while(end < manifest.Length && (manifest[end] == ' ' || IsNumeric(manifest[end]))	) {
				end++;
			}
			res = manifest.Substring(start, end - start);
			return res;
		}

		static string ParseHash(string manifest) {
			string res = string.Empty;

			int start = manifest.IndexOf(" Hash:");

			if (start < 0) { return res; } else {
				start = start + 6;
			}

			int end = start;

			// A space is never a newline, so this stops only at the first newline: the result is
			// the rest of the line after " Hash:".
			while(end < manifest.Length && (manifest[end] == ' ' || manifest[end] != '\n') ) {
				end++;
			}
			res = manifest.Substring(start, end - start);
			return res;
		}
		
		static bool IsNumeric(char c) {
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

		static IEnumerator DownloadBundleCoroutine(UnityWebRequest wr, Action<AssetBundle> ready, Action<string> error) {

			yield return wr.Send();

			// Only network errors stop here; other outcomes reach the null bundle check.
			if (wr.isNetworkError) {
				error(wr.error);
				yield break;
			}

			AssetBundle bundle = ((DownloadHandlerAssetBundle) wr.downloadHandler).assetBundle;
			if (bundle == null) {
				error("Error loading bundle, probably another bundle with same files is already loaded.");
				yield break;
			}
			ready(bundle);
		}

		public static Progress LoadLocalBundle(string name, Action<AssetBundle> ready, Action<string> error) {

			// The name is appended to the StreamingAssets path with a slash, so "ui" loads
			// StreamingAssets/ui.
			AssetBundleCreateRequest r = AssetBundle.LoadFromFileAsync(Application.streamingAssetsPath + "/" + name);
			StartCoroutine(LoadLocalBundleCoroutine(r, name, ready, fail => {
				if (error != null) { 
					error(fail);
				}
			}));
			return new LoadFileProgress (r);
		}

		static IEnumerator LoadLocalBundleCoroutine(AssetBundleCreateRequest r, string bundleName, Action<AssetBundle> ready, Action<string> error) {

			yield return r;

			if (r.assetBundle == null) {
				if (error != null) {
					error("Failed to load local asset bundle");
				}
			} else {
				if (ready != null) {
					ready(r.assetBundle);
				}
			}
		}

		static string CurrentPlatformString() {
			RuntimePlatform rp = Application.platform;
			
			switch(rp) {

				// Editor and player share one name, and any other platform gives "unknown".
				case(RuntimePlatform.OSXEditor) : { return "macOS"; }
				case(RuntimePlatform.OSXPlayer) : { return "macOS"; }
				case(RuntimePlatform.Android) : { return "Android"; }
				case(RuntimePlatform.IPhonePlayer) : { return "iOS"; }
				case(RuntimePlatform.WindowsPlayer) : { return "StandaloneWindows"; }
				case(RuntimePlatform.WindowsEditor) : { return "StandaloneWindows"; }
			}
			return "unknown";
		}
	}
}
