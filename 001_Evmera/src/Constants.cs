/*
 * Builds the server host from the application keys, lazily and once for each environment. It also
 * holds the endpoint paths and retry limits. HOST_ADDRESS_TEMPLATE picks the sandbox or release
 * host and returns a template of the form host/{0}, into which callers format an endpoint path.
 */
using System;
using System.Text;
using UnityEngine;

namespace Evmera
{
	public static partial class Constants
	{
		public static class CommunicationManager
		{
			/// <summary>
			/// Caches for the decoded hosts. An empty value counts as unset, so a key that fails to
			/// decode is tried again on every access.
			/// </summary>
			private static string hostReleaseAddress;
			private static string hostSandboxAddress;

			public const string POST_VIDEO_IMPRESSION_URL = "api/video-viewed";
			public const string POST_IMPRESSION_URL = "api/postImpression";
			public const string POST_SUMMARY_IMPRESSION_URL = "api/postImpressionSummary";
			public const string POST_SIGN_IN = "api/signin";
			public const string POST_HEART_BEAT = "api/heartbeat";
			public const string POST_DESTROY_UNITS = "api/destroyUntis";
			public const string GET_AD_URL = "api/getAd";
			public const int MULTIPLYING_FACTOR = 10000;

			/// <summary>
			/// A failed request is retried every 30 seconds, at most 3 times.
			/// </summary>
			public const float REQUEST_RETRY_IN_SECONDS = 30f;
			public const int MAX_REQUEST_RETRIES_COUNT = 3;

			public const string VIDEO_PAGE_URL_TEMPLATE = "api/video/{0}/{1}";
			public const string APPLICATION_PAGE_URL_TEMPLATE = "api/application/{0}/{1}";

			private static string HostReleaseAddress
			{
				get
				{
					if (string.IsNullOrEmpty(hostReleaseAddress))
					{
						hostReleaseAddress = GetUrlFromAppKey(SettingsData.Instance.releaseApplicationKey);
					}

					return hostReleaseAddress;
				}
			}

			private static string HostSandboxAddress
			{
				get
				{
					if (string.IsNullOrEmpty(hostSandboxAddress))
					{
						hostSandboxAddress = GetUrlFromAppKey(SettingsData.Instance.sandboxApplicationKey);
					}

					return hostSandboxAddress;
				}
			}

			public static float HEARTBEAT_DELAY
			{
				get
				{
					return (float)Session.Settings.heartbeatDelay;
				}
			}

			/// <summary>
			/// The editor always uses the sandbox host. Builds pick the host by the environment
			/// setting, and an unknown value falls back to the sandbox.
			/// </summary>
			public static string HOST_ADDRESS_TEMPLATE
			{
				get
				{
					if (Application.isEditor)
					{
						return HostSandboxAddress;
					}
					else
					{
						switch (SettingsData.Instance.environment)
						{
							case Environment.RELEASE:
								return HostReleaseAddress;
							case Environment.SANDBOX:
								return HostSandboxAddress;
						}
					}

					return HostSandboxAddress;
				}
			}

			/// <summary>
			/// Base64 decoding, then UTF-8 text, then a split on '$'; the second part becomes the
			/// host. A decoded key "a$h" gives "h/{0}", and formatting it with "api/getAd" gives
			/// "h/api/getAd". A null key, bad Base64 or a key without '$' is logged and gives an
			/// empty string.
			/// </summary>
			private static string GetUrlFromAppKey(string appKey)
			{
				try
				{
					byte[] fromBase64 = Convert.FromBase64String(appKey);
					string decodedKey = Encoding.UTF8.GetString(fromBase64);

					string[] evmeraKeyParts = decodedKey.Split(new char[] { '$' });

					if (evmeraKeyParts.Length > 1)
					{
						return string.Format("{0}/{1}", decodedKey.Split(new char[] { '$' })[1], "{0}");
					}
					else
					{
						Debug.LogError(Constants.Warnings.INCORRECT_APP_KEY);

						return string.Empty;
					}
				}
				catch
				{
					Debug.LogError(Constants.Warnings.INCORRECT_APP_KEY);

					return string.Empty;
				}
			}
		}
	}
}
