/*
 * Wraps each backend call in a small private command object that builds a request model, formats
 * the endpoint URL from the host template and sends it through Request on the CoroutinesHandler
 * singleton. Most calls retry 3 times, 30 seconds apart. Most requests carry Session.AccessToken,
 * which this class reads but never sets; the sign-in call only passes the token it receives to its
 * callback. Ad activation requests ads for every unit group and then prepares each returned
 * resource: an image comes from the cache or a download, HTML markup is used directly. It
 * activates the units that point at that resource and calls onComplete once every resource has
 * reported. Telemetry posts go through SendRequest, which gives no callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Evmera.Communication.Models;

namespace Evmera.Communication
{
	/// <summary>
	/// Has a private constructor and only static entry points, so it is never instantiated.
	/// </summary>
	internal sealed class CommunicationManager
    {
        #region Fields

        /// <summary>
        /// Stays empty until the Android advertising-identifier callback arrives, and on other
        /// platforms it stays empty; a sign-in sent before the callback arrives sends the empty
        /// value.
        /// </summary>
        private static string deviceAdvertisingId;
		/// <summary>
		/// Defaults to false and is set together with deviceAdvertisingId by
		/// OnAdvertisingIdentifier.
		/// </summary>
		private static bool limitedAdTracking;

		#endregion

		/// <summary>
		/// Runs once, before the class is first used, so the advertising-id lookup starts no later
		/// than the first call into this class.
		/// </summary>
		static CommunicationManager()
		{
            deviceAdvertisingId = string.Empty;
            if(Application.platform == RuntimePlatform.Android)
            {
                // The result arrives later through OnAdvertisingIdentifier and overwrites the two
                // static fields.
                Application.RequestAdvertisingIdentifierAsync(OnAdvertisingIdentifier);
            }			
		}

        #region Constructor

        private CommunicationManager() { }
        #endregion

        /// <summary>
        /// Collects device details, posts them with the application key to api/signin, and turns
        /// the outcome into a single (success, token, settings) callback.
        /// </summary>
        private class HardwareInformation
        {
            private Action<bool, string, Models.Settings> onResponse;

            public HardwareInformation(Action<bool, string, Models.Settings> onResponse)
            {
                this.onResponse = onResponse;
            }

            public void Execute()
            {
                PostHardwareInformation requestModel = new PostHardwareInformation();
                requestModel.hardwareDescription = new PostHardwareInformation.Hardware();

                requestModel.hardwareDescription.os = SystemInfo.operatingSystem;
                requestModel.hardwareDescription.platform = Application.platform.ToString();
                requestModel.hardwareDescription.deviceModel = SystemInfo.deviceModel;
                requestModel.hardwareDescription.deviceType = SystemInfo.deviceType.ToString();
                requestModel.hardwareDescription.gpuName = SystemInfo.graphicsDeviceName;
                requestModel.hardwareDescription.gpuID = SystemInfo.graphicsDeviceID;
                requestModel.hardwareDescription.cpu = SystemInfo.processorType;
                requestModel.hardwareDescription.advertisingID = deviceAdvertisingId;
				requestModel.hardwareDescription.limitedAdTracking = limitedAdTracking;
                requestModel.hardwareDescription.hmd = VRSettings.model;
                requestModel.hardwareDescription.supportsComputeShaders = SystemInfo.supportsComputeShaders;

                // The client key is read from the SettingsData singleton at send time, not when
                // the object is built.
                requestModel.clientKey = SettingsData.Instance.applicationKey;

                string url = string.Format(Constants.CommunicationManager.HOST_ADDRESS_TEMPLATE,
                    "api/signin");

			    // With 3 retries and a 30 second delay, a sign-in that keeps failing is sent 4
			    // times, with at least 90 seconds of waiting, before OnError reports failure.
			    Request<PostHardwareInformation, HardwareInformationResponse> requestTask = 
				    new Request<PostHardwareInformation, HardwareInformationResponse>(url, requestModel, OnResponse, OnError, CoroutinesHandler.Instance, 3, 30.0f);

			    requestTask.SendAsync();
            }

            private void OnResponse(HardwareInformationResponse response)
            {
                // Needs data and data.settings in the parsed body; a null there throws inside
                // Request's handler after the response counts as answered, so the error is only
                // logged, not retried, and the caller's callback never runs.
                onResponse.Invoke(true, response.data.accessToken, response.data.settings.fields);
            }

            private void OnError()
            {
                // On failure the token is empty and the settings are null, so callers must check
                // the flag before using either.
                onResponse.Invoke(false, string.Empty, null);
            }
        }

		#region Methods

		/// <summary>
		/// The error argument is ignored, and the tracking flag is stored inverted, so
		/// trackingEnabled false gives limitedAdTracking true.
		/// </summary>
		private static void OnAdvertisingIdentifier(string advertisingId, bool trackingEnabled, string error)
		{
			deviceAdvertisingId = advertisingId;
			limitedAdTracking = !trackingEnabled;
		}

        /// <summary>
        ///     Sends user info request to server
        /// </summary>
        public static void PostHardwareData(Action<bool, string, Models.Settings> onResponse)
        {
            // Each call uses its own command object; its callback runs at most once, after the
            // retries in Request are used up or a response arrives.
            var hardwareInformation = new HardwareInformation(onResponse);
            hardwareInformation.Execute();
        }

        /// <summary>
        /// Holds the state of one activation call: the request maps dictionary position j to
        /// response.data.ads[j], and each returned resource reports exactly once through
        /// ActivateUnits or OnError(int) to drive the completion counter.
        /// </summary>
        private class UnitActivation
		{
            /// <summary>
            /// Enumeration order matters: the same ElementAt positions are used when building the
            /// request and when matching units against response.data.ads.
            /// </summary>
            private Dictionary<string, List<Unit>> unitGroups;
			private Action onComplete;
			/// <summary>
			/// Set on arrival and read by every later handler, including download callbacks that
			/// finish after OnResponse returns.
			/// </summary>
			private ResponseAd response;
			/// <summary>
			/// Counts resources that have finished, successfully or not, and is compared with the
			/// number of returned resources.
			/// </summary>
			private int resourceReponseCount;

			public UnitActivation(Dictionary<string, List<Unit>> unitGroups, Action onComplete)
			{
                this.unitGroups = unitGroups;
                this.onComplete = onComplete;
			}

			public void Execute()
			{
				var requestModel = new RequestAd();
				requestModel.accessToken = Session.AccessToken;
				requestModel.applicationType = Mode.mode.ToString();
                // One UnitGroup is sent per dictionary entry, in the dictionary's enumeration
                // order.
                requestModel.adUnits = new RequestAd.UnitGroup[unitGroups.Count];


                for (int i = 0; i < unitGroups.Count; i++)
                {
                    List<Unit> units = unitGroups.ElementAt(i).Value;

                    // The group's first unit supplies the configuration for the whole group, and
                    // an empty unit list throws here.
                    Unit unit = units[0];

                    requestModel.adUnits[i] = new RequestAd.UnitGroup();

                    requestModel.adUnits[i].ratioId = unit.configuration.ratioID;
                    // tagsIndexies is indexed by AdTag values; the integer at each slot is sent as
                    // it is or cast to its enum and sent as that name.
                    requestModel.adUnits[i].adUnitSizeId = unit.configuration.tagsIndexies[(int)AdTag.adUnitSizeId];
                    requestModel.adUnits[i].type = unit.configuration.adType.ToString();
                    // Casting an integer that the enum does not define still works, but ToString
                    // then yields the number as text instead of a name.
                    requestModel.adUnits[i].timePeriod = ((TimePeriod)unit.configuration.tagsIndexies[(int)AdTag.timePeriod]).ToString();
                    requestModel.adUnits[i].setting = ((AdSetting)unit.configuration.tagsIndexies[(int)AdTag.setting]).ToString();
                    requestModel.adUnits[i].lighting = ((SceneLighting)unit.configuration.tagsIndexies[(int)AdTag.lighting]).ToString();
                    requestModel.adUnits[i].time = ((SceneTime)unit.configuration.tagsIndexies[(int)AdTag.time]).ToString();
                    // amount tells the server how many units the group holds, which is how many ad
                    // entries the response is matched against for that group.
                    requestModel.adUnits[i].amount = units.Count;

                    var locationType = typeof(Location);

                    var locationNames = Enum.GetNames(locationType);
                    List<string> enabledLocationNames = new List<string>();

                    for (int j = 0; j < locationNames.Length; j++)
                    {
                        // Bit j of the location mask selects the j-th name that Enum.GetNames
                        // returns, which is in value order. For example, a mask of 5 (binary 101)
                        // sends the names at positions 0 and 2. This relies on the j-th name
                        // standing for the flag 1 << j.
                        bool locationEnabled = ((1 << j) & (int)unit.configuration.location) > 0;
                        if (locationEnabled)
                        {
                            enabledLocationNames.Add(locationNames[j].ToString());
                        }
                    }

                    requestModel.adUnits[i].locations = enabledLocationNames.ToArray();
                }

                string url = string.Format(Constants.CommunicationManager.HOST_ADDRESS_TEMPLATE,
					"api/getAd");

				// If every attempt fails, the parameterless OnError completes the call without
				// touching any unit.
				Request<RequestAd, ResponseAd> requestTask = 
					new Request<RequestAd, ResponseAd>(url, requestModel, OnResponse, OnError, CoroutinesHandler.Instance, 3, 30.0f);

				requestTask.SendAsync();
            }           

			private void HandleResource(int resourceIndex, ResponseAd.UnitResource resource)
			{
				// An unknown type string throws here. A content type outside Image and Html can't be
				// shown, so its units leave their pending state as for a failed download.
				AdType adType = (AdType)Enum.Parse(typeof(AdType), resource.type);
				// IsDefined with a string needs the exact, case-sensitive name, so the Parse below
				// cannot fail once this check passes.
				if (!Enum.IsDefined(typeof(ContentType), resource.contentType))
				{
					OnError(resourceIndex);
					return;
				}
				ContentType contentType = (ContentType)Enum.Parse(typeof(ContentType), resource.contentType);

				switch (contentType)
				{
					case ContentType.Image:
						HandleImageResource(resourceIndex, adType, resource);
						break;
					case ContentType.Html:
						HandleHtmlResource(resourceIndex, adType, resource);
						break;
				}
			}

			/// <summary>
			/// HTML needs no download, so its units are activated at once, inside the OnResponse
			/// loop.
			/// </summary>
			private void HandleHtmlResource(int resourceIndex, AdType type, ResponseAd.UnitResource resource)
			{
				ResourceData data = ResourceData.Create(type, ContentType.Html, resource.markup); 
				ActivateUnits(resourceIndex, data);				
			}

			/// <summary>
			/// Textures are cached by URL. A cache hit completes synchronously; a miss downloads
			/// with 3 retries and sends a final failure to OnError for this resource index.
			/// </summary>
			private void HandleImageResource(int resourceIndex, AdType type, ResponseAd.UnitResource resource)
			{
				if (Cache.Contains(resource.url))
				{
					Texture2D cachedTexture = Cache.Get<Texture2D>(resource.url);
					OnTextureReady(resourceIndex, type, cachedTexture);
				}
				else
				{
					TextureRequest.Get(
						resource.url, 
						CoroutinesHandler.Instance, 
						x => OnTextureDownloaded(resourceIndex, type, resource, x), 
						()=> OnError(resourceIndex),
                        3);
				}
			}

			/// <summary>
			/// The response is stored before any handler runs, because the handlers index into it.
			/// </summary>
			private void OnResponse(ResponseAd response)
			{
				this.response = response;

				// With no resources IterateResourceReponseCount is never reached, so completion
				// has to be signalled here.
				if (response.data.resources.Length == 0)
				{
					onComplete.Invoke();
					return;
				}

				// Cached images and HTML finish during this loop, so onComplete can fire before
				// the loop ends, or later from download callbacks.
				for (int i = 0; i < response.data.resources.Length; i++)
				{
					var resource = response.data.resources[i];
					HandleResource(i, resource);
				}
			}

			/// <summary>
			/// For example, with 3 resources of which 2 are cached images and 1 is downloaded, the
			/// count reaches 1 and 2 during OnResponse and 3 when the download finishes, and only
			/// then does onComplete fire.
			/// </summary>
			private void IterateResourceReponseCount()
			{
				resourceReponseCount++;
				if (resourceReponseCount >= response.data.resources.Length)
				{
					onComplete.Invoke();
				}
			}

			/// <summary>
			/// Request-level failure after all retries: no unit is activated, but onComplete still
			/// runs so callers are not left waiting.
			/// </summary>
			private void OnError()
			{				
				onComplete.Invoke();
			}

			/// <summary>
			/// Marks as failed every unit whose ad entry points at the failed resource.
			/// response.data.ads must hold one entry per group in request order, each with at least
			/// as many items as the group has units, or the indexing throws.
			/// </summary>
			private void OnError(int index)
			{
                for (int j = 0; j < unitGroups.Count; j++)
                {
                    List<Unit> units = unitGroups.ElementAt(j).Value;
                    var adDatas = response.data.ads[j];
                    // A null ad list skips the whole group, and its units are left as they were.
                    if (adDatas == null) continue;

                    for (int i = 0; i < units.Count; i++)
                    {
                        var u = units[i];
                        if (index == adDatas[i].resourceIndex)
                        {
                            if (u == null) continue;
                            // A unit with no activations yet is activated; one already active is
                            // reactivated. Either way it gets a failure flag, an empty ad id and
                            // no data.
                            int activeCount = UnitsManager.UnitActivationCount(u);
                            if (activeCount == 0)
                            {
                                UnitsManager.ActivateUnit(u, false, string.Empty, null);
                            }
                            else
                            {
                                UnitsManager.ReActivateUnit(u, false, string.Empty, null);
                            }
                        }
                    }
                }               
				// A failed resource counts toward completion just like a successful one.
				IterateResourceReponseCount();
			}

			private void OnTextureDownloaded(int resourceIndex, AdType type, ResponseAd.UnitResource resource, Texture2D texture)
			{
				// Two resources with the same URL can both miss the cache and download; this check
				// makes sure only the first texture to arrive is stored.
				if (!Cache.Contains(resource.url))
					Cache.Add(resource.url, texture);

				OnTextureReady(resourceIndex, type, texture);
			}

			private void OnTextureReady(int resourceIndex, AdType type, Texture2D texture)
			{
				ResourceData data = ResourceData.Create(type, ContentType.Image, texture); 
				ActivateUnits(resourceIndex, data);
			}

			/// <summary>
			/// One resource can serve several units across groups. For example, if ads[0][0] and
			/// ads[1][2] both carry resourceIndex 1, both units receive the same ResourceData
			/// together with their own adId.
			/// </summary>
			private void ActivateUnits(int resourceIndex, ResourceData resourceData)
			{
                for (int j = 0; j < unitGroups.Count; j++)
                {
                    List<Unit> units = unitGroups.ElementAt(j).Value;
                    var adDatas = response.data.ads[j];
                    if (adDatas == null) continue;

                    for (int i = 0; i < units.Count; i++)
                    {
                        var u = units[i];
                        if (resourceIndex == adDatas[i].resourceIndex)
                        {
                            if (u == null) continue;
                            int activeCount = UnitsManager.UnitActivationCount(u);
                            if (activeCount == 0)
                            {
                                UnitsManager.ActivateUnit(u, true, adDatas[i].adId, resourceData);
                            }
                            else
                            {
                                UnitsManager.ReActivateUnit(u, true, adDatas[i].adId, resourceData);
                            }
                        }
                    }
                }
				IterateResourceReponseCount();
			}           
		}

        /// <summary>
        ///     Requests units from server and prepares resources for them
        /// </summary>
        public static void Activate(Dictionary<string, List<Unit>> units, Action onComplete)
        {			
			// Each call gets a fresh UnitActivation, so the response and counter of concurrent
			// activations are never shared.
			var unitActivation = new UnitActivation(units, onComplete);
			unitActivation.Execute();
        }        

        /// <summary>
        /// Asks the server to remove the given ad ids; success is not reported, and after the last
        /// failed retry the same ids go back to the caller's onError.
        /// </summary>
        private class UnitDeactivation
        {
            private string[] ids;
            private Action<string[]> onError;

            public UnitDeactivation(string[] ids, Action<string[]> onError)
            {
                this.ids = ids;
                this.onError = onError;
            }

            public void Execute()
            {
                string url = string.Format(Constants.CommunicationManager.HOST_ADDRESS_TEMPLATE,
                    "api/destroyUntis");

                DeactivateAd deactivateAd = new DeactivateAd();
                deactivateAd.accessToken = Session.AccessToken;
                deactivateAd.adIds = ids;

                // No response callback is given, so a successful deactivation is silent.
                Request<DeactivateAd, DefaultResponse> deactivateRequest = 
                    new Request<DeactivateAd, DefaultResponse>(url, deactivateAd, null, () => OnError(ids), CoroutinesHandler.Instance, 3, 30.0f);

                deactivateRequest.SendAsync();
            }

            private void OnError(string[] ids)
            {
                onError.Invoke(ids);
            }
        }

        /// <summary>
        /// Deactivates advert objects on server
        /// </summary>
        /// <param name="ids">advert objects ids</param>
        /// <param name="onError">Callback is called if error occured while sending request or executing the request on server</param>
        public static void Deactivate(string[] ids, Action<string[]> onError)
        {
            var unitDeactivation = new UnitDeactivation(ids, onError);
            unitDeactivation.Execute();
        }

        /// <summary>
        /// Sends a viewing measurement for one ad. overlap is sent as fovCoverage and lightFactor
        /// as lightCondition, each converted by Converter.ToRequestInt into the long fields of the
        /// model.
        /// </summary>
        private class ImageImpression
        {
            private string id;
            private float blockingOpacity;
            private float overlap;
            private float lightFactor;

            public ImageImpression(string id, float blockingOpacity, float overlap, float lightFactor)
            {
                this.id = id;
                this.blockingOpacity = blockingOpacity;
                this.overlap = overlap;
                this.lightFactor = lightFactor;
            }

            public void Execute()
            {
                RequestPostImpression impression = new RequestPostImpression();

                impression.accessToken = Session.AccessToken;
                impression.adId = id;
                impression.fovCoverage = Converter.ToRequestInt(overlap);
                impression.blockingOpacity = Converter.ToRequestInt(blockingOpacity);
                impression.lightCondition = Converter.ToRequestInt(lightFactor);

                string url = string.Format(Constants.CommunicationManager.HOST_ADDRESS_TEMPLATE,
                    "api/postImpression");

                // Fire-and-forget: results and final failures are discarded.
                SendRequest<RequestPostImpression, DefaultResponse>(url, impression);
            }
        }

        /// <summary>
        /// sends to server image impression info 
        /// </summary>
        public static void PostImageImpression(string id, float blockingOpacity, float overlap, float lightFactor)
        {
            var imageImpression = new ImageImpression(id, blockingOpacity, overlap, lightFactor);
            imageImpression.Execute();
        }

        /// <summary>
        /// Reports that a video ad was viewed, posting only the token and the ad id to
        /// api/video-viewed without callbacks.
        /// </summary>
        private class VideoImpression
        {
            private string id;

            public VideoImpression(string id)
            {
                this.id = id;
            }

            public void Execute()
            {

                PostVideoImpression postVideoImpression = new PostVideoImpression();

                postVideoImpression.accessToken = Session.AccessToken;
                postVideoImpression.adId = id;

                string url = string.Format(Constants.CommunicationManager.HOST_ADDRESS_TEMPLATE, 
                    "api/video-viewed");

                SendRequest<PostVideoImpression, DefaultResponse>(url, postVideoImpression);
            }
        }

        /// <summary>
        /// send event about video ended playing
        /// </summary>
        public static void PostVideoImpression(string id)
        {
            var videoImpression = new VideoImpression(id);
            videoImpression.Execute();
        }      

        /// <summary>
        /// Posts to the same endpoint as image impressions, but the body carries a click type
        /// instead of view metrics.
        /// </summary>
        private class ClickImpression
        {
            private string id;
            private ClickType clickType;

            public ClickImpression(string id, ClickType clickType)
            {
                this.id = id;
                this.clickType = clickType;
            }

            public void Execute()
            {
                PostClickImpression postClickImpression = new PostClickImpression();
                postClickImpression.accessToken = Session.AccessToken;
                postClickImpression.adId = id;
                postClickImpression.clickType = clickType;

                string url = string.Format(Constants.CommunicationManager.HOST_ADDRESS_TEMPLATE, 
                    "api/postImpression");

                SendRequest<PostClickImpression, DefaultResponse>(url, postClickImpression);
            }
        }

        /// <summary>
        /// The click type is fixed to ON_BUTTON, and buttonType says which button was pressed.
        /// </summary>
        private class ButtonClickImpression
        {
            private string id;
            private ClickType clickType;
            private ClickButtonType buttonType;

            public ButtonClickImpression(string id, ClickButtonType buttonType)
            {
                this.id = id;
                this.clickType = ClickType.ON_BUTTON;
                this.buttonType = buttonType;
            }

            public void Execute()
            {
                PostButtonClickImpression postButtonClickImpression = new PostButtonClickImpression();
                postButtonClickImpression.accessToken = Session.AccessToken;
                postButtonClickImpression.adId = id;
                postButtonClickImpression.clickType = clickType;
                postButtonClickImpression.buttonType = buttonType;

                string url = string.Format(Constants.CommunicationManager.HOST_ADDRESS_TEMPLATE, 
                    "api/postImpression");

                SendRequest<PostButtonClickImpression, DefaultResponse>(url, postButtonClickImpression);
            }
        }

        /// <summary>
        /// send user click at content in advert object which video was played
        /// </summary>
        public static void PostVideoClickImpression(string id)
        {
            // ON_VIDEO marks a click on the content of a unit that played a video.
            var clickImpression = new ClickImpression(id, ClickType.ON_VIDEO);
            clickImpression.Execute();
        }

        /// <summary>
        /// send user click at content in advert object which image was displayed
        /// </summary>
        public static void PostImageClickImpression(string id)
        {
            // ON_IMAGE marks a click on the content of a unit that showed an image.
            var clickImpression = new ClickImpression(id, ClickType.ON_IMAGE);
            clickImpression.Execute();
        }

        /// <summary>
        /// send user click at close button on video player
        /// </summary>
        public static void PostVideoCloseClickImpression(string id)
        {
            // VIDEO_CLOSE records the close button of the video player.
            var clickImpression = new ButtonClickImpression(id, ClickButtonType.VIDEO_CLOSE);
            clickImpression.Execute();
        }

        /// <summary>
        /// send user click at close button on webview player
        /// </summary>
        public static void PostWebViewCloseClickImpression(string id)
        {
            // WEB_VIEW_CLOSE records the close button of the web view.
            var clickImpression = new ButtonClickImpression(id, ClickButtonType.WEB_VIEW_CLOSE);
            clickImpression.Execute();
        }

        /// <summary>
        /// send user click at install button on webview player
        /// </summary>
        public static void PostWebViewInstallClickImpression(string id)
        {
            // WEB_VIEW_INSTALL records the install button of the web view.
            var clickImpression = new ButtonClickImpression(id, ClickButtonType.WEB_VIEW_INSTALL);
            clickImpression.Execute();
        }

        /// <summary>
        /// Posts the per-ad summaries collected over a scene session to api/postImpressionSummary
        /// in one fire-and-forget request.
        /// </summary>
        private class ResultSummary
        {
            private RequestSummaryPostImpression.Summary[] unitsSummary;

            public ResultSummary(RequestSummaryPostImpression.Summary[] unitsSummary)
            {
                this.unitsSummary = unitsSummary;
            }

            public void Execute()
            {
                RequestSummaryPostImpression summaryRequest = new RequestSummaryPostImpression();
                summaryRequest.accessToken = Session.AccessToken;
                summaryRequest.impressions = unitsSummary;

                string url = string.Format(Constants.CommunicationManager.HOST_ADDRESS_TEMPLATE, 
                    "api/postImpressionSummary");

                SendRequest<RequestSummaryPostImpression, DefaultResponse>(url, summaryRequest);
            }
        }

        /// <summary>
        /// sends telemetry information into the server about advert units which were in scene during scene session
        /// </summary>
        public static void PostSummary(RequestSummaryPostImpression.Summary[] summaries)
        {
            var resultSummary = new ResultSummary(summaries);
            resultSummary.Execute();
        }

        /// <summary>
        /// Sends one heartbeat after waiting HEARTBEAT_DELAY and reports success or failure through
        /// an optional callback.
        /// </summary>
        private class Heartbeat
        {
            /// <summary>
            /// The token is passed in by the caller instead of read from Session, so a heartbeat
            /// can carry a token other than the current session's.
            /// </summary>
            private string accessToken;
            private Action<bool> onComplete;

            public Heartbeat(string accessToken, Action<bool> onComplete)
            {
                this.accessToken = accessToken;
                this.onComplete = onComplete;
            }

            public void Execute()
            {
                PostHeartbeat postHeartbeat = new PostHeartbeat();
                postHeartbeat.accessToken = accessToken;
                string url = string.Format(Constants.CommunicationManager.HOST_ADDRESS_TEMPLATE, 
                    "api/heartbeat");

                Request<PostHeartbeat, DefaultResponse> sendHeartbeat = new Request<PostHeartbeat, DefaultResponse>(url, postHeartbeat, OnResponse, OnError, 
                    CoroutinesHandler.Instance, 3, 30.0f);

                // The delay comes only before the first attempt; the retries use the 30 second
                // delay inside Request. A heartbeat that keeps failing therefore reports false
                // after HEARTBEAT_DELAY plus 3 waits of 30 seconds, plus the request times.
                CoroutinesHandler.Instance.StartCoroutine(ExecuteAfterDelay(Constants.CommunicationManager.HEARTBEAT_DELAY, sendHeartbeat.SendAsync));
            }

            private IEnumerator ExecuteAfterDelay(float delay, Action executable)
            {
                yield return new WaitForSeconds(delay);

                executable.Invoke();
            }

            private void OnResponse(DefaultResponse response)
            {
                // onComplete may be null, so both outcomes check it before invoking.
                if (onComplete != null)
                    onComplete.Invoke(true);
            }

            private void OnError()
            {
                if (onComplete != null)
                    onComplete.Invoke(false);
            }
            
        }

        /// <summary>
        /// sends heartbeat into server
        /// </summary>
        public static void Hearbeat(string accessToken, Action<bool> onComplete)
        {
            // Each call sends exactly one heartbeat; to send another, the caller has to call
            // again, for example from onComplete.
            var heartbeat = new Heartbeat(accessToken, onComplete);
            heartbeat.Execute();            
        }          

        /// <summary>
        /// Both callbacks are null, so the outcome and any final failure after the 3 retries are
        /// dropped; Request checks for null before invoking either.
        /// </summary>
        private static void SendRequest<T,W>(string url, T requestModel)
        {
            Request<T, W> requestTask = new Request<T, W>(url, requestModel, null, null, CoroutinesHandler.Instance, 3, 30.0f);
            requestTask.SendAsync();
        }
		#endregion
	}
}
