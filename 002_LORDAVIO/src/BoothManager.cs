/*
 * Plays a queue of videos in a booth scene and uses static fields to carry the selection across
 * scene reloads. OpenBooth stores a channel entry or a direct URL and moves to the booth scene.
 * Start hides every player, optionally enables VR, fades in from black and calls LoadContent,
 * which picks a BoothPlayer and opens the URL either directly or after a YouTube lookup that
 * Update polls. Media player events lead to onReady, onEndVideo or the retry path in
 * IssueErrorMessage. Finishing or skipping a video advances currentContent and reloads the scene,
 * so the next entry starts again through Start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine;
using CoreX;
using Newtonsoft.Json;
using RenderHeads.Media.AVProVideo;

public class BoothManager : MonoBehaviour
{

        public UnityEngine.UI.Text txtPausePlay;
        public UnityEngine.UI.Image imgPause;
        public UnityEngine.UI.Image imgPlay;
        public UnityEngine.UI.Image imgSeedBar;
        public UnityEngine.UI.Image imgFade;
        public GameObject addFavButton;
        public GameObject rootControls;
        public GameObject rootControlsTips;
        public GameObject rootLoading;
        public GameObject rootBackButton;
        public GameObject rootMessage;
        public GameObject videoSphere;
        /// <summary>
        /// Set while a YouTube URL lookup is running. Update polls YoutubeVideo.Instance until it
        /// stops processing, then opens the resolved stream or reports an error.
        /// </summary>
        private bool processingYoutube = false;

        private MediaPlayer _mp;
        /// <summary>
        /// The entry being played. The analytics calls in the click handlers and onEndVideo read
        /// its url, so they assume LoadContent has already set it.
        /// </summary>
        private ContentInfo _ci;
        public float timeStartPlay;

        /// <summary>
        /// Static so the selection survives the scene reload that FadeOut(true) triggers between
        /// videos and between retries. OpenBooth(string) sets it to -1 for a direct-URL session.
        /// </summary>
        private static int currentChannel = 1;
        private static bool playFavs = false;
        /// <summary>
        /// Set by OpenBooth before the booth scene loads. After the load it decides whether Start
        /// enables VR and whether exits go to channels-vr or menu.
        /// </summary>
        public static bool runInVR = true;
        public bool testLoop = false;
        /// <summary>
        /// A non-empty value switches the whole class into direct-URL mode: no channel lookup,
        /// looping playback and search analytics events.
        /// </summary>
        private static string _videoURL = string.Empty;
        private static ContentInfo.PlayerType _playerType = ContentInfo.PlayerType.Surround360;
        private bool playing;
        /// <summary>
        /// True while loading or fading. Update skips the control panel and seek bar until FadeIn
        /// clears it, and FadeOut sets it again.
        /// </summary>
        private bool busy = true;
        /// <summary>
        /// Once a scene change has been requested, Update returns at once and onEndVideo sends its
        /// analytics but does not queue another reload.
        /// </summary>
        private bool exitPending = false;
        /// <summary>
        /// Static retry counter that survives reloads and is reset only by OpenBooth. It stops the
        /// retries once it reaches 5. While it is nonzero, LoadContent leaves the YouTube quality
        /// preference as it is.
        /// </summary>
        private static int errorLoading = 0;
        private static int currentContent = 0;
        private bool shownTrailer = false;
 
        public float testTime = -1.0f;
        /// <summary>
        /// testSeekStart, testQuality and testVideo build the fallback entry in GetContentInfo when
        /// the channel index is outside the fetched list. For testSeekStart, -1 means onReady does
        /// no seek.
        /// </summary>
        public float testSeekStart = -1f;
        public float testSeekEnd = -1f;
        public int testQuality = 720;
        public string testVideo = "https://www.youtube.com/watch?v=NdZ02-Qenso";

        private CoreX.UniversalVRViewer _vr;
        private BoothPlayer[] _players;

        /// <summary>
        /// Resets per-session state for channel playback. Clearing _videoURL is what puts the rest
        /// of the class in channel mode. A randomized channel starts at a random entry: with 4
        /// entries, the int Random.Range gives 0 to 3, because its upper bound is exclusive.
        /// </summary>
        public static void OpenBooth(int channel, bool currentlyInVR = false) {
                playFavs = false;
                _videoURL = string.Empty;
                currentChannel = channel;
                currentContent = 0;
                errorLoading = 0;
                runInVR = currentlyInVR;
                if (channel < FetchContent.channels.Count && FetchContent.channels[channel].randomize)
                        currentContent = UnityEngine.Random.Range(0, FetchContent.channels[channel].content.Count);
                // Analytics is sent only when the channel index exists in the fetched list, since
                // the title lookup needs it.
                if (channel < FetchContent.channels.Count)
                        CoreX.CxApi.Analytics.TrackEvent("select-channel", new Dictionary<string, object>() { 
                                {"channel", channel},
                                {"channel-name", FetchContent.channels[channel].title},
                                {"fromvr", (currentlyInVR ? "true" : "false")} 
                        });
                // Outside VR the booth is reached through a separate loading scene. In VR, AdLogic
                // hands the booth scene to an experience ad if VR is enabled, and otherwise loads
                // it directly with no ad, because is3d is false.
                if (!currentlyInVR)
                {
                        Application.LoadLevel("load-booth");
                }
                else
                {
                        AdLogic.TryShowAdBeforeRide(false, "booth");
                }
        }

        /// <summary>
        /// Direct-URL mode. Channel and content indexes become -1, and the URL and player type are
        /// kept in static fields for GetContentInfo to read after the scene loads.
        /// </summary>
        public static void OpenBooth(string videoURL, bool currentlyInVR = false, ContentInfo.PlayerType playerType = ContentInfo.PlayerType.Surround360) {
                playFavs = false;
                currentChannel = -1;
                currentContent = -1;
                errorLoading = 0;
                runInVR = currentlyInVR;
                _videoURL = videoURL;
                _playerType = playerType;
                if (!currentlyInVR)
                {
                        Application.LoadLevel("load-booth");
                }
                else
                {
                        AdLogic.TryShowAdBeforeRide(false, "booth");
                }
        }

        /// <summary>
        /// Coroutine entry point. The fade image is forced fully opaque before StartContentLoading
        /// fades it away, so nothing is visible until loading starts. Ad caching is started only
        /// after that coroutine has finished.
        /// </summary>
        IEnumerator Start() 
        {
                // -1 is Unity's SleepTimeout.NeverSleep, so the screen stays on during playback.
                Screen.sleepTimeout = -1;

                // All players start hidden. LoadContent later activates only the one that fits the
                // content, or ShowLoadingError keeps them all hidden.
                _players = FindObjectsOfType<BoothPlayer>();
                foreach (BoothPlayer player in _players)
                        player.gameObject.SetActive(false);

                _vr = CoreX.UniversalVRViewer.FindObjectOfType<UniversalVRViewer>();

                rootBackButton.SetActive(false);
                if (playFavs)
                        addFavButton.SetActive(false);

                // Once VR is enabled, the callback unlocks horizontal rotation on the no-gyro head
                // tracker, if one exists.
                if (runInVR)
                        CxApi.VR.EnableVR(true, (Camera ok) => {
                                NoGyroHeadTracking head = UniversalVRViewer.FindObjectOfType<NoGyroHeadTracking>();
                                if (head)
                                {
                                        head.lockHorizontalAxis = false;                                                
                                }
                        });

                rootControls.SetActive(false);
                rootControlsTips.SetActive(false);
                rootMessage.SetActive(false);

                imgFade.gameObject.SetActive(true);
                Color c = imgFade.color;
                c.a = 1f;
                imgFade.color = c;

                // Yaw is applied to the camera's parent. GetStartOrientation gives the channel's
                // orientation, or 180 when no channel matches.
                var p = _vr.transform.parent;
                p.localEulerAngles = new Vector3(0, (float)GetStartOrientation(), 0f);

                yield return StartCoroutine(StartContentLoading());
                yield return StartCoroutine(CacheAds());
        }

        private IEnumerator CacheAds() 
        {
                // Realtime wait of WAIT_RIDE_PRELOAD seconds (2.5 by default) before preloading
                // the during-ride ads.
                yield return new WaitForSecondsRealtime(AdLogic.WAIT_RIDE_PRELOAD);
                AdLogic.PreloadDuringRide(false);
        }

        /// <summary>
        /// Fades in from black at 2 alpha per second, so a full fade takes about half a second; at
        /// 60 fps each frame removes about 0.033. busy stays true; FadeIn clears it after the video
        /// is ready.
        /// </summary>
        private IEnumerator StartContentLoading()
        {
                busy = true;
                yield return new WaitForEndOfFrame();
                rootLoading.SetActive(true);
                Color c = imgFade.color;
                while (c.a > 0f)
                {
                        c.a -= 2 * Time.deltaTime;
                        if (c.a < 0f)
                        {
                                c.a = 0f;
                        }
                        imgFade.color = c;
                        yield return new WaitForEndOfFrame();
                }
                LoadContent();
        }

        /// <summary>
        /// Resolves the current entry and starts loading it. A VRAd entry leaves the booth: if
        /// shownTrailer is set it goes straight to channels or menu, otherwise an experience ad is
        /// loaded with that scene name. Any other entry activates the matching player and opens the
        /// URL. Any exception, for example an index out of range in GetContentInfo, goes to the
        /// retryable error path.
        /// </summary>
        public void LoadContent()
        {
                _mp = GameObject.FindObjectOfType<MediaPlayer>();
                // With no MediaPlayer in the scene, nothing is loaded and no error is shown.
                if (_mp)
                {
                        try
                        {
                                _ci = GetContentInfo();

                                if (_ci.type == ContentInfo.ContentInfoType.VRAd)
                                {
                                        if (shownTrailer)
                                        {
                                                exitPending = true;
                                                if (runInVR)
                                                        Application.LoadLevel("channels-vr");
                                                else
                                                        Application.LoadLevel("menu");
                                        }
                                        else if (runInVR)
                                        {
                                                CxApi.Ads.LoadExperienceAd("channels-vr", false);
                                        }
                                        else
                                        {
                                                CxApi.Ads.LoadExperienceAd("menu", false);
                                        }
                                }
                                else
                                {
                                        BoothPlayer.ActivePlayer(_players, _ci.playerType, _ci.type);
                                        // Only 360 video keeps the channel's start yaw. All other
                                        // content resets the rig to face forward.
                                        if (_ci.type != ContentInfo.ContentInfoType.Video360)
                                        {
                                                var p = _vr.transform.parent;
                                                p.localEulerAngles = Vector3.zero;
                                        }
                                        // Looping is on for direct-URL sessions and for
                                        // single-entry channels. onEndVideo then returns early and
                                        // the video replays instead of advancing.
                                        _mp.m_Loop = IsSingleVideoChannel();
                                        _mp.Events.AddListener(onMediaPlayerEvent);
                                        // Any URL containing youtube is first resolved to a stream
                                        // URL asynchronously. processingYoutube makes Update wait
                                        // for the result.
                                        if (_ci.url.Contains("youtube"))
                                        {
                                                processingYoutube = true;
                                                // The entry's quality is applied only on the first
                                                // attempt. After a failure the preference is left as
                                                // it is, for example the 720 that onMediaPlayerEvent
                                                // sets on a player error.
                                                if (errorLoading == 0) YoutubeVideo.qualityPreference = _ci.quality;
                                                YoutubeVideo.Instance.RequestVideoURLAsync(_ci.url);
                                        }
                                        else
                                        {
                                                _mp.OpenVideoFromFile(RenderHeads.Media.AVProVideo.MediaPlayer.FileLocation.AbsolutePathOrURL, _ci.url);
                                        }
                                        // A nonzero timeStartPlay is what allows ClickPausePlay to
                                        // toggle playback.
                                        timeStartPlay = Time.time;
                                }
                        }
                        catch (Exception)
                        {
                                IssueErrorMessage();
                        }
                }
        }
        /// <summary>
        /// Routes media player events to the handlers; all other event types are ignored. A player
        /// error resets the YouTube quality preference to 720 before it counts as a load error.
        /// </summary>
        public void onMediaPlayerEvent(MediaPlayer plr, MediaPlayerEvent.EventType et, ErrorCode err) {
                if (et == MediaPlayerEvent.EventType.ReadyToPlay) {
                        onReady();
                } else if (et == MediaPlayerEvent.EventType.FinishedPlaying) {
                        onEndVideo();
                } else if (et == MediaPlayerEvent.EventType.Error) {
                        YoutubeVideo.qualityPreference = 720;
                        onError(0,0);
                }
        }
        

        /// <summary>
        /// Returns true in direct-URL mode, with an empty channel list, or with a channel index
        /// past the list. Only a known channel with more or fewer than one entry returns false.
        /// </summary>
        private bool IsSingleVideoChannel()
        {
                if (string.IsNullOrEmpty(_videoURL))
                {
                        if (FetchContent.channels.Count > 0 && currentChannel < FetchContent.channels.Count) {
                                var ci = FetchContent.channels[currentChannel];                            
                                return (ci.content.Count == 1);
                        } 
                }
                return true;
        }

        /// <summary>
        /// Empty when the channel index is outside the fetched list.
        /// </summary>
        private string GetChannelTitle()
        {
                return currentChannel < FetchContent.channels.Count ? FetchContent.channels[currentChannel].title : string.Empty;
        }

        /// <summary>
        /// 180 is the fallback yaw when no channel is selected, for example in direct-URL mode,
        /// where currentChannel is -1.
        /// </summary>
        private int GetStartOrientation()
        {
                var orientation = 180;
                if (FetchContent.channels.Count > 0 && currentChannel >= 0 && currentChannel < FetchContent.channels.Count) {
                        var ci = FetchContent.channels[currentChannel];                            
                        orientation = ci.orientation;
                }
                return orientation;
        }

        /// <summary>
        /// Returns false for favourites, direct URLs and unknown channels. Otherwise it returns the
        /// inverse of the channel's allowad flag.
        /// </summary>
        private bool IsAdBlockedChannel()
        {
                if (playFavs)
                        return false;
                if (!string.IsNullOrEmpty(_videoURL))
                        return false;
                if (FetchContent.channels.Count > 0 && currentChannel < FetchContent.channels.Count) {
                        var ci = FetchContent.channels[currentChannel];                            
                        return (!ci.allowad);
                }
                return false;
        }

        /// <summary>
        /// There are three sources. The first is the channel entry at currentContent. The second is
        /// a fallback built from the test fields when the channel index is outside the list. The
        /// third is a new entry for the direct URL with startSeek 0 and quality 720. Because 0 is
        /// not the -1 marker, direct URLs still get a seek to the start in onReady and the 2.5
        /// second delay before the fade.
        /// </summary>
        private ContentInfo GetContentInfo() 
        {
                ContentInfo ci;
                if (string.IsNullOrEmpty(_videoURL))
                {
                        if (FetchContent.channels.Count > 0 && currentChannel < FetchContent.channels.Count) {
                                var chi = FetchContent.channels[currentChannel];
                                ci = chi.content[currentContent];
                        } else {
                                ci = new ContentInfo();
                                ci.startSeek = testSeekStart;
                                ci.url = testVideo;
                                ci.quality = testQuality;
                        }
                }
                else
                {
                        ci = new ContentInfo();
                        ci.startSeek = 0f;
                        ci.url = _videoURL;
                        ci.playerType = _playerType;
                        ci.quality = 720;
                }
                return ci;
        }

        private void UpdateControls()
        {
                if (playing)
                        txtPausePlay.text = "PAUSE";
                else
                        txtPausePlay.text = "PLAY";
                imgPause.gameObject.SetActive(playing);
                imgPlay.gameObject.SetActive(!playing);
        }

        /// <summary>
        /// Runs on ReadyToPlay. It sends a start event that depends on the mode, seeks if the entry
        /// has a start position, and calls Play right away. FadeOutIn runs as a separate coroutine,
        /// so playback begins before the fade finishes.
        /// </summary>
        public void onReady()
        {
                timeStartPlay = Time.time;
                playing = true;
                UpdateControls();
                if (string.IsNullOrEmpty(_videoURL))
                {
                        if (playFavs)
                                CxApi.Analytics.TrackEvent("video-started-fav", new Dictionary<string, object>() { {"channel", currentChannel}, {"video", _ci.url}});
                        else
                                CxApi.Analytics.TrackEvent("video-started", new Dictionary<string, object>() { {"channel", currentChannel}, {"channel-name", GetChannelTitle()}, {"video", _ci.url}});
                }
                else
                        CxApi.Analytics.TrackEvent("video-started-search");
                
                var hasSeek = false;
                // -1 is the no-seek marker. Any other value, including 0, seeks and delays the
                // fade by 2.5 seconds.
                if (_ci != null && _ci.startSeek != -1)
                {
                        _mp.Control.Seek(_ci.startSeek);                            
                        hasSeek = true;
                }
                if (hasSeek)
                        StartCoroutine(FadeOutIn(2.5f));
                else
                        StartCoroutine(FadeOutIn(0f));
                _mp.Control.Play();
        }

        /// <summary>
        /// Checks run in a fixed order. A pending exit stops everything. Next, a content update or
        /// the Back button may request a scene change. Then the YouTube result is collected. The
        /// control panel and seek bar update only once busy has been cleared.
        /// </summary>
        void Update() {
                if (exitPending)
                        return;

                if (string.IsNullOrEmpty(_videoURL))
                {
                        // Only channel sessions react to a content update, by going to the fetch
                        // scene.
                        if (FetchContent.IsUpdateRequired())
                        {
                                exitPending = true;
                                Application.LoadLevel("fetch-content");
                        }
                }

                if (CxApi.Input.GetButton("Back"))
                {
                        exitPending = true;
                        if (CxApi.VR.IsVREnabled())
                                Application.LoadLevel("exit-vr");
                        else
                                Application.LoadLevel("menu");
                }

                if (processingYoutube)
                {
                        // When the lookup ends, a non-empty URL is opened. If the entry had no
                        // title, it takes the looked-up title cut to 30 characters, so a
                        // 45-character title keeps its first 30. An empty URL, a timeout or an
                        // error goes to the retry path.
                        if (!YoutubeVideo.Instance.isProcessing)
                        {
                                processingYoutube = false;
                                if (!YoutubeVideo.Instance.timeOutOrError)
                                {
                                        var u = YoutubeVideo.Instance.youtubeURL;
                                        if (!string.IsNullOrEmpty(u))
                                        {
                                                if (string.IsNullOrEmpty(_ci.title))
                                                {
                                                        if (!string.IsNullOrEmpty(YoutubeVideo.lastTitle) && YoutubeVideo.lastTitle.Length > 30)
                                                                _ci.title = YoutubeVideo.lastTitle.Substring(0, 30);
                                                        else
                                                                _ci.title = YoutubeVideo.lastTitle;
                                                }
                                                _mp.OpenVideoFromFile(RenderHeads.Media.AVProVideo.MediaPlayer.FileLocation.AbsolutePathOrURL, u);                                              
                                        }
                                        else
                                        {
                                                IssueErrorMessage();
                                        }
                                }  
                                else
                                {
                                        IssueErrorMessage();
                                }
                        }
                }

                if (busy)
                        return;

                // Controls show only while camera pitch is between 45 and 90 degrees, which means
                // looking down. A pitch of 60 shows them; looking up gives angles near 270 to 360
                // and hides them.
                var vrCameraEulerAngles = _vr.GetComponent<Camera>().transform.eulerAngles;
                if (vrCameraEulerAngles.x >= 45f && _vr.GetComponent<Camera>().transform.eulerAngles.x < 90f && !busy)
                        rootControls.SetActive(true);
                else
                        rootControls.SetActive(false);

                // The bar's fill is current time divided by duration, so 30000 ms of 120000 ms
                // gives 0.25. The duration check keeps the division away from zero.
                if (_mp && _mp.Info != null && _mp.Info.GetDurationMs() > 0)
                {
                        var t = _mp.Control.GetCurrentTimeMs();
                        var r = t / _mp.Info.GetDurationMs();
                        imgSeedBar.fillAmount = r;
                }
        }

        /// <summary>
        /// Allows five retries. Each of the first five failures increments the counter, shows the
        /// message for 10 seconds, then reloads the booth scene, and the unchanged static state
        /// replays the same entry. The next failure, with the counter already at 5, goes to the
        /// menu instead.
        /// </summary>
        private void IssueErrorMessage()
        {
                Debug.LogWarning("video loading error");
                if (errorLoading >= 5)
                        Application.LoadLevel("menu");
                else
                {
                        errorLoading++;
                        StartCoroutine(ShowLoadingError("Error loading video. Please make sure you have a Internet connection. VRThrills will retry in a moment.", 10, false));
                }
        }

        public void onError(int errorCode, int errorCodeExtra)
        {
                IssueErrorMessage();
        }

        /// <summary>
        /// Shared by the natural end of a video and by ClickNext, which passes skip as true.
        /// Analytics is sent first. The method then stops if an exit is pending or the player
        /// loops, so skipping a looping video only logs the event. Otherwise it advances to the
        /// next entry, wrapping to 0 so index 2 of 3 becomes 0, and fades out into a scene reload
        /// that plays that entry.
        /// </summary>
        public void onEndVideo(bool skip = false) 
        {
                if (playFavs)
                {
                        var a = "";
                        if (skip)
                                a = "video-skip-fav";
                        else
                                a = "video-completed-fav";
                        CxApi.Analytics.TrackEvent(a, new Dictionary<string, object>() { {"channel", currentChannel}, {"video", _ci.url}});
                }
                else if (string.IsNullOrEmpty(_videoURL))
                {
                        var a = "";
                        if (skip)
                                a = "video-skip";
                        else
                                a = "video-completed";
                        CxApi.Analytics.TrackEvent(a, new Dictionary<string, object>() { {"channel", currentChannel}, {"channel-name", GetChannelTitle()}, {"video", _ci.url}});
                }
                else if (skip)
                        CxApi.Analytics.TrackEvent("video-skip-search");
                else
                        CxApi.Analytics.TrackEvent("video-completed-search");

                if (exitPending)
                        return;
                    
                if (_mp.m_Loop)
                        return;

                exitPending = true;
                currentContent++;
                if (currentContent >= FetchContent.channels[currentChannel].content.Count)
                        currentContent = 0;

                StartCoroutine(FadeOut(true));
        }

        public void ClickRestart()
        {
        }

        public void ClickAddFav()
        {
        }
        /// <summary>
        /// Hides the favourites button two seconds after the coroutine starts.
        /// </summary>
        private IEnumerator RemoveFavButton()
        {
                yield return new WaitForSeconds(2f);
                addFavButton.SetActive(false);
        }

        /// <summary>
        /// Steps back 10% of the duration and clamps at 0. At 50000 ms in a 200000 ms video it
        /// seeks to 30000. At time 0 nothing happens.
        /// </summary>
        public void ClickRewind()
        {
                if (!playFavs && string.IsNullOrEmpty(_videoURL))
                        CxApi.Analytics.TrackEvent("video-rewind", new Dictionary<string, object>() { {"channel", currentChannel}, {"channel-name", GetChannelTitle()}, {"video", _ci.url}});
                var t = _mp.Control.GetCurrentTimeMs();
                var m = _mp.Info.GetDurationMs();
                if (t > 0)
                {
                        t -= _mp.Info.GetDurationMs() * 0.1f;
                        if (t <= 0f)
                                t = 0f;
                        _mp.Control.Seek(t);
                }
        }

        /// <summary>
        /// Steps forward 10% of the duration. If that would reach or pass the end, it moves halfway
        /// to the end instead: at 190000 of 200000 ms it seeks to 195000 rather than 210000.
        /// </summary>
        public void ClickForward()
        {
                if (!playFavs && string.IsNullOrEmpty(_videoURL))
                        CxApi.Analytics.TrackEvent("video-forward", new Dictionary<string, object>() { {"channel", currentChannel}, {"channel-name", GetChannelTitle()}, {"video", _ci.url}});
                var t = _mp.Control.GetCurrentTimeMs();
                var m = _mp.Info.GetDurationMs();
                if (t < m)
                {
                        t += _mp.Info.GetDurationMs() * 0.1f;
                        if (t >= m)
                                t = _mp.Control.GetCurrentTimeMs() + ((_mp.Info.GetDurationMs() - _mp.Control.GetCurrentTimeMs()) / 2);
                        _mp.Control.Seek(t);
                }
        }

        /// <summary>
        /// Ignored until LoadContent or onReady sets timeStartPlay. It toggles the local playing
        /// flag, sends pause or resume analytics only for channel sessions, and refreshes the
        /// button.
        /// </summary>
        public void ClickPausePlay()
        {
                if (timeStartPlay != 0) 
                {
                        playing = !playing;
                        if (playing)
                        {
                                if (!playFavs && string.IsNullOrEmpty(_videoURL))
                                        CxApi.Analytics.TrackEvent("video-resume", new Dictionary<string, object>() { {"channel", currentChannel}, {"channel-name", GetChannelTitle()}, {"video", _ci.url}});
                                _mp.Control.Play();
                        }
                        else
                        {
                                if (!playFavs && string.IsNullOrEmpty(_videoURL))
                                        CxApi.Analytics.TrackEvent("video-pause", new Dictionary<string, object>() { {"channel", currentChannel}, {"channel-name", GetChannelTitle()}, {"video", _ci.url}});
                                _mp.Control.Pause();
                        }
                        UpdateControls();
                }
        }

        public void ClickNext() 
        {
                onEndVideo(true);
        }

        public void ClickChannels()
        {
                StartCoroutine(OpenChannels());
        }

        /// <summary>
        /// Fades to black first, so the scene change happens behind the fade.
        /// </summary>
        private IEnumerator OpenChannels()
        {
                yield return StartCoroutine(FadeOut());
                if (runInVR)
                        Application.LoadLevel("channels-vr");
                else
                        Application.LoadLevel("menu");
        }

        /// <summary>
        /// Fades from black at 1 alpha per second, then clears busy so Update can show controls.
        /// The tips then blink: on for 0.75 s, off for 0.25 s, on for 1.5 s, then off.
        /// </summary>
        private IEnumerator FadeIn(float delay = 0f) 
        {
                rootControls.SetActive(false);
                if (delay > 0f)
                {
                        yield return new WaitForSeconds(delay);
                }
                yield return new WaitForEndOfFrame();
                Color c = imgFade.color;
                while (c.a > 0f)
                {
                        c.a -= 1 * Time.deltaTime;
                        if (c.a < 0f)
                        {
                                c.a = 0f;
                        }
                        imgFade.color = c;
                        yield return new WaitForEndOfFrame();
                }
                busy = false;
                rootControlsTips.SetActive(true);
                yield return new WaitForSeconds(0.75f);
                rootControlsTips.SetActive(false);
                yield return new WaitForSeconds(0.25f);
                rootControlsTips.SetActive(true);
                yield return new WaitForSeconds(1.5f);
                rootControlsTips.SetActive(false);
        }

        /// <summary>
        /// Hides all players and the loading indicator, shows msg for timeToReload seconds, then
        /// fades out. With gotoChannels false the fade reloads the booth scene as a retry;
        /// otherwise it leaves for channels or menu.
        /// </summary>
        private IEnumerator ShowLoadingError(string msg, float timeToReload, bool gotoChannels = false) {
                foreach (BoothPlayer p in _players)
                        p.gameObject.SetActive(false);

                rootLoading.SetActive(false);
                var text = rootMessage.GetComponentInChildren<UnityEngine.UI.Text>(true);
                text.text = msg;
                rootMessage.SetActive(true);
                yield return new WaitForSeconds(timeToReload);
                yield return StartCoroutine(FadeOut(!gotoChannels));
                if (gotoChannels)
                {
                        if (runInVR)
                                Application.LoadLevel("channels-vr");
                        else
                                Application.LoadLevel("menu");
                }
		}

        /// <summary>
        /// Waits for the delay, fades to black, hides the loading indicator behind the black, then
        /// fades back in.
        /// </summary>
        private IEnumerator FadeOutIn(float delay = 0f)
        {
                if (delay > 0f)
                {
                        yield return new WaitForSeconds(delay);
                }
                yield return StartCoroutine(FadeOut());
                rootLoading.SetActive(false);
                yield return StartCoroutine(FadeIn());
        }

        /// <summary>
        /// Sets busy so Update stops updating the controls, and raises alpha at 1 per second, which
        /// takes about a second from clear. It can then reload the current scene, which is how the
        /// booth moves to the next entry or retries.
        /// </summary>
        private IEnumerator FadeOut(bool reloadLevel = false)
        {
                busy = true;
                rootControls.SetActive(false);
                yield return new WaitForEndOfFrame();
                Color c = imgFade.color;
                while (c.a < 1f)
                {
                        c.a += 1 * Time.deltaTime;
                        if (c.a > 1f)
                        {
                                c.a = 1f;
                        }
                        imgFade.color = c;
                        yield return new WaitForEndOfFrame();
                }
                if (reloadLevel)
                {
                        Application.LoadLevel(Application.loadedLevelName);
                }
        }

}
