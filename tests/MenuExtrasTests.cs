// The menu's extras (jobs 9, 18, 19): the corner banner and ride ads, the app update check against
// online settings served from a local HTTP server, and the surveys.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using CoreX;
using GoogleMobileAds.Api;
using LORDAVIO.Ads.API;
using LORDAVIO.Ads.Behaviours;
using LORDAVIO.AppUpdates.API;
using LORDAVIO.AppUpdates.Behaviours;
using UnityEngine;
using UnityEngine.Hosting;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The constructor points the build profile's online settings at this instance's own
    /// SettingsServer. As a result, every update check in these tests reads whatever XML the test
    /// last put in server.Xml.
    /// </summary>
    public class MenuExtrasTests : EngineTest
    {
        /// <summary>
        /// This is the default store_url for Version entries. The update screen's Update button is
        /// expected to open exactly this URL.
        /// </summary>
        const string Store = "https://play.example.com/app";
        /// <summary>
        /// Each test instance owns one server, and Dispose closes it before the base teardown runs.
        /// </summary>
        readonly SettingsServer server = new SettingsServer();

        public MenuExtrasTests()
        {
            // Static state the code keeps across engine resets.
            SurveyListener.resetStatus();
            // Preloading and then closing the corner ad leaves its shared slot closed. That way no
            // test inherits an ad that is already loading or ready from the test before it.
            cxAds.PreloadLayoutAd(LayoutAdType.CornerAd);
            cxAds.CloseLayoutAd(LayoutAdType.CornerAd);
            // The checker skips going online within checkInterval of its last check, so zeroing
            // this private static makes the first check of every test reach the server.
            typeof(AppUpdateChecker).GetField("_lastCheck", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0f);
            BuildProfile profile = CxApi.Settings.BuildProfile;
            profile.onlineSettings = true;
            // The @@rnd@@ token is replaced before each request; AnUpdateOpensTheUpdateScreen
            // asserts that no raw token ever reaches the server.
            profile.onlineSettingsURL = server.Url + "settings.xml?r=@@rnd@@";
        }

        public override void Dispose()
        {
            // Closing the listener first makes a pending EndGetContext throw, and Answer catches
            // that and returns.
            server.Dispose();
            base.Dispose();
        }


        /// <summary>
        /// Counts exact matches only, so the tests can assert 1 to catch a duplicated event and 0
        /// to catch one that should not happen.
        /// </summary>
        int Logged(string message) { return Logs.Count(l => l == message); }

        /// <summary>The menu after its first half second (the corner ad and survey have loaded).</summary>
        static void OpenMenu()
        {
            StartApp();
            Engine.Run(0.5f);
        }

        /// <summary>
        /// This is a substring test over the screen description, so the "path: text" line given
        /// here also matches a longer line that contains it.
        /// </summary>
        static bool Shown(string line) { return Engine.DescribeScreen().Contains(line); }

        static string Versions(params string[] entries)
        {
            // The settings/versions wrapping is what makes a file valid; the invalid-file test
            // serves XML that lacks this shape.
            return "<settings><versions>" + string.Join("", entries) + "</versions></settings>";
        }

        static string Version(string version, string min = null, string store = Store, string platform = null, string profile = null)
        {
            // Single-quoted attributes are built by hand, and a null min, platform or profile
            // attribute is left out entirely. An entry without them applies everywhere, as
            // Version("2.10.0") alone still gives UpdateAvailable. For example, Version("3.0.0",
            // "2.4.1") yields a version element with store_url, version='3.0.0' and
            // min_version='2.4.1'.
            return "<version store_url='" + store + "' version='" + version + "'" + (min == null ? "" : " min_version='" + min + "'")
                + (platform == null ? "" : " platform='" + platform + "'") + (profile == null ? "" : " profile='" + profile + "'") + "/>";
        }

        /// <summary>Runs an update check; gives its status, or its error.</summary>
        static string Check()
        {
            string result = null;
            // Both callbacks write the same variable, so whichever fires first ends the wait. A
            // status arrives as its enum name, such as UpdateAvailable, and an error as its
            // message text; if neither fires within ten seconds, the test fails.
            cxAppUpdates.CheckForUpdates(s => result = s.ToString(), e => result = e);
            Assert.True(Engine.RunUntil(() => result != null, 10));
            return result;
        }

        // ------------------------------------------------------------------ jobs

        [Fact]
        public void CornerBannerLoadsAndShowsInTheMenuAndClosesWithIt()
        {
            OpenMenu();
            Assert.Equal(AdState.AdReady, cxAds.GetLayoutAdState(LayoutAdType.CornerAd));
            // Half a second of menu time must produce exactly one impression, not one per frame.
            Assert.Equal(1, Logged("Analytics: ad-impression admob placement=6 shown=True"));

            Engine.PressKey(KeyCode.Escape);
            // Escape leaves through exit-menu, and leaving the menu closes the corner ad back to
            // NoAd.
            RunUntilScene("exit-menu", 1);
            Assert.Equal(AdState.NoAd, cxAds.GetLayoutAdState(LayoutAdType.CornerAd));
        }

        [Fact]
        public void AnUpdateOpensTheUpdateScreenAndTheMenuCheckerReportsIt()
        {
            // The version tests pin the running version at 2.4.0. Here 2.5.0 is newer and min
            // 2.0.0 is older, so an update is recommended rather than required. The lowercase
            // platform and profile still match.
            server.Xml = Versions(Version("2.5.0", "2.0.0", platform: "android", profile: "googleplay"));
            Engine.LoadFirstScene("fetch-content");
            // fetch-content checks online at startup and, on finding an update, moves to
            // update-app.
            RunUntilScene("update-app", 20);
            Assert.True(Shown("Canvas/Recommended/Message: A new version is available."));
            Assert.True(Engine.Click("Recommended/Update"));
            Assert.Equal(new[] { Store }, Engine.OpenedUrls);

            // Skip goes on to the menu, whose own check makes the second request and shows the
            // UpdateAvailable banner.
            Assert.True(Engine.Click("Skip"));
            Assert.True(Engine.RunUntil(() => Shown("Canvas/UpdateAvailable: A new version is available."), 5));
            Assert.Equal("menu", ActiveScene);
            Assert.Equal(2, server.Requests.Count);
            Assert.DoesNotContain(server.Requests, r => r.Contains("@@rnd@@"));
        }

        [Fact]
        public void ACompletedSurveyUnlocksAllChannelsInTheReloadedMenu()
        {
            OpenMenu();
            // Channel 7 stays hidden until a completed survey unlocks every channel.
            Assert.False(Shown("Canvas/List/7/Tile/Title: Sponsored Ride"));
            Assert.True(Engine.Click("SurveyButton"));
            Pollfish.HostCompleteSurvey();

            // Completion reloads the content by way of fetch-content, then returns to the menu.
            RunUntilScene("fetch-content", 1);
            RunUntilScene("menu", 20);
            // One more frame lets the rebuilt list fill its tiles.
            Engine.Step();
            Assert.True(Shown("Canvas/List/7/Tile/Title: Sponsored Ride"));
            Assert.True(Shown("Canvas/List/8/Tile/Title: Ocean Dive"));
            // The default of 1 means a missing key would fail the assert. The stored 0 is the same
            // value that DisabledSurveysUnlockEveryChannelAndRequestNone uses to turn surveys off.
            Assert.Equal(0, PlayerPrefs.GetInt("survey_unlock", 1));
            Assert.Null(GameObject.Find("SurveyButton"));
        }

        // ------------------------------------------------------------------ corner banner and ride ads

        [Fact]
        public void CornerAdLoadsOnceAndShowsOnlyWhenReady()
        {
            cxAds.PreloadLayoutAd(LayoutAdType.CornerAd);
            // Showing while the ad is still loading neither displays it nor logs anything; the
            // load takes two frames.
            cxAds.ShowLayoutAd(LayoutAdType.CornerAd);
            Assert.Equal(AdState.Loading, cxAds.GetLayoutAdState(LayoutAdType.CornerAd));
            Engine.Step();
            Engine.Step();
            Assert.Equal(AdState.AdReady, cxAds.GetLayoutAdState(LayoutAdType.CornerAd));
            Assert.Empty(Logs);

            // Preloading an ad that is already ready keeps it ready rather than restarting the
            // load.
            cxAds.PreloadLayoutAd(LayoutAdType.CornerAd);
            Assert.Equal(AdState.AdReady, cxAds.GetLayoutAdState(LayoutAdType.CornerAd));
            cxAds.ShowLayoutAd(LayoutAdType.CornerAd);
            // Showing twice adds no second impression.
            cxAds.ShowLayoutAd(LayoutAdType.CornerAd);
            Assert.Equal(1, Logged("Analytics: ad-impression admob placement=6 shown=True"));
        }

        [Fact]
        public void CornerAdFailsWithoutFillOrWithoutAnAdUnitId()
        {
            // With no fill, the component's own preload fails once and raises OnFail, and the slot
            // returns to NoAd.
            BannerView.HostNoFill = true;
            int fails = 0;
            var ad = new GameObject("Ad").AddComponent<CornerAd>();
            ad.OnFail.AddListener(() => fails++);
            Engine.Run(0.5f);
            Assert.Equal(1, fails);
            Assert.Equal(AdState.NoAd, cxAds.GetLayoutAdState(LayoutAdType.CornerAd));

            // Blanking the ad unit id makes preload report Unavailable instead of loading. ShowAd
            // then fails at once, which is the second OnFail, and neither failure logs anything.
            Resources.Load<AppSettings>("CoreX/Settings").variables.First(v => v.name == "cx_ca_admob").value = "";
            cxAds.PreloadLayoutAd(LayoutAdType.CornerAd);
            Assert.Equal(AdState.Unavailable, cxAds.GetLayoutAdState(LayoutAdType.CornerAd));
            ad.ShowAd();
            Assert.Equal(2, fails);
            Assert.Empty(Logs);
        }

        [Fact]
        public void RideAdsAreExperienceAdsInVRAndSceneAdsOutsideIt()
        {
            AdLogic.PreloadStartup();
            // Outside VR the ride ad is a scene ad. It logs the 3D line and still moves on to the
            // target scene.
            AdLogic.TryShowAdBeforeRide(true, "fetch-failed");
            Engine.Step();
            Assert.Equal("fetch-failed", ActiveScene);
            Assert.Equal(new[] { "Ads: ad shown (3D)" }, Logs);
            try
            {
                VR(true);
                AdLogic.PreloadStartup();
                AdLogic.TryShowAdBeforeRide(true, "fetch-failed");
                AdLogic.PreloadDuringRide(false);
                AdLogic.TryShowAdBeforeRide(true, "fetch-failed");
                // Each VR preload-and-show pair logs one experience ad, while the 3D count stays
                // at 1, so VR never falls back to a scene ad.
                Assert.Equal(2, Logged("Ads: experience ad (VR) shown before fetch-failed"));
                Assert.Equal(1, Logged("Ads: ad shown (3D)"));

                VR(false);
                // Preloading outside VR does not prepare a VR experience ad, so the later show in
                // VR adds nothing and the count stays at 2.
                AdLogic.PreloadDuringRide(false);
                VR(true);
                AdLogic.TryShowAdBeforeRide(true, "fetch-failed");
                Assert.Equal(2, Logged("Ads: experience ad (VR) shown before fetch-failed"));
            }
            finally { VR(false); }
        }

        static void VR(bool on)
        {
            CxApi.VR.EnableVR(on);
            // Switching VR takes frames. This waits up to one second for both the requested mode
            // and the end of the switch, and fails otherwise.
            Assert.True(Engine.RunUntil(() => CxApi.VR.IsVREnabled() == on && !CxApi.VR.IsSwitchingMode(), 1));
        }

        // ------------------------------------------------------------------ update check

        [Fact]
        public void VersionsCompareNumericallyPerDotGroupAndAHigherMinVersionRequiresTheUpdate()
        {
            // Each dot group compares as a number against 2.4.0, so 2.10.0 is newer because 10 >
            // 4, although "2.10" sorts before "2.4" as text. A min_version only matters when the
            // version is newer: min 9.0.0 on 2.4.0 is still LatestVersion, while min 2.4.1 on
            // 3.0.0 makes the update required.
            var expected = new Dictionary<string, string>
            {
                { Version("2.10.0"), "UpdateAvailable" },
                { Version("2.3.99"), "LatestVersion" },
                { Version("2.4.0", "9.0.0"), "LatestVersion" },
                { Version("3.0.0", "2.4.0"), "UpdateAvailable" },
                { Version("3.0.0", "2.4.1"), "UpdateRequired" },
            };
            foreach (var e in expected)
            {
                server.Xml = Versions(e.Key);
                Assert.Equal(e.Value, Check());
            }
        }

        [Fact]
        public void OtherPlatformsAndProfilesAreSkippedAndTheLastMatchWins()
        {
            // Positional arguments fill store before platform. The ios entry is therefore skipped
            // by its platform and the amazon one by its profile; either would otherwise require an
            // update. "Android" and "GooglePlay" match despite their case, and "match" overrides
            // the earlier "first".
            server.Xml = Versions(
                Version("2.0.0", store: "first"),
                Version("3.0.0", store: "match", platform: "Android", profile: "GooglePlay"),
                Version("9.0.0", "9.0.0", "ios", "ios"),
                Version("9.0.0", "9.0.0", "amazon", profile: "amazon"));
            Assert.Equal("UpdateAvailable", Check());
            Assert.Equal("match", cxAppUpdates.storeURL);
        }

        [Fact]
        public void AnInvalidFileLeavesTheStatusUnknownAndMissingSettingsFail()
        {
            server.Xml = Versions(Version("3.0.0", store: "kept"));
            Check();
            // Truncated XML and a wrong root both log the invalid-file line and give Unknown,
            // keeping the store URL from the last valid file.
            server.Xml = "<settings><versions>";
            Assert.Equal("Unknown", Check());
            server.Xml = "<config/>";
            Assert.Equal("Unknown", Check());
            Assert.Equal(2, Logged("[core-x] online settings file was invalid!"));
            Assert.Equal("kept", cxAppUpdates.storeURL);

            // A null Xml makes the server answer 404, which surfaces as a load error.
            server.Xml = null;
            Assert.Equal("Failed to load online version info", Check());
            // With online settings off, the check fails before any request is made.
            CxApi.Settings.BuildProfile.onlineSettings = false;
            Assert.Equal("Version checking requires valid online settings configured in the BuildProfile", Check());
        }

        [Fact]
        public void CheckerRaisesItsEventsAndChecksOnlineOncePerIntervalUnlessItFailed()
        {
            var events = new List<string>();
            var checker = new GameObject("Checker").AddComponent<AppUpdateChecker>();
            checker.checkInterval = 60f;
            checker.OnCheck.AddListener(() => events.Add("check"));
            checker.OnCompleted.AddListener(() => events.Add("completed"));
            checker.OnUpToDate.AddListener(() => events.Add("latest"));
            checker.OnUpdateAvailable.AddListener(() => events.Add("available"));
            checker.OnUpdateRequired.AddListener(() => events.Add("required"));
            checker.OnFailed.AddListener(() => events.Add("failed"));

            server.Xml = Versions(Version("3.0.0"));
            // The checker checks once on its own when it starts. The explicit call within the
            // interval then replays the cached result, raising all three events again without a
            // second request.
            Engine.Run(1.5f);
            checker.CheckForUpdates();
            Assert.Equal(new[] { "check", "completed", "available", "check", "completed", "available" }, events);
            Assert.Single(server.Requests);

            events.Clear();
            server.Xml = Versions(Version("3.0.0", "3.0.0"));
            // After 61 seconds the 60-second interval has passed, so the unforced call goes
            // online. Passing true then forces a third request inside the new interval.
            Engine.Run(61f);
            checker.CheckForUpdates();
            Engine.Run(1.5f);
            server.Xml = Versions(Version("2.4.0"));
            checker.CheckForUpdates(true);
            Engine.Run(1.5f);
            Assert.Equal(new[] { "check", "completed", "required", "check", "completed", "latest" }, events);
            Assert.Equal(3, server.Requests.Count);

            events.Clear();
            server.Xml = null;
            // A failed check raises only check and failed. Because it does not restart the
            // interval, the following unforced call still goes online, making five requests in
            // all.
            checker.CheckForUpdates(true);
            Engine.Run(1.5f);
            server.Xml = Versions(Version("2.4.0"));
            checker.CheckForUpdates();
            Engine.Run(1.5f);
            Assert.Equal(new[] { "check", "failed", "check", "completed", "latest" }, events);
            Assert.Equal(5, server.Requests.Count);
        }

        // ------------------------------------------------------------------ surveys

        [Fact]
        public void ASurveyClosedUnfinishedDropsTheCallbackAndANewOneIsRequested()
        {
            OpenMenu();
            Assert.True(Engine.Click("SurveyButton"));
            // Closing an unfinished survey removes the button at once, and a new survey brings it
            // back within a second.
            Pollfish.HostCloseSurvey();
            Engine.Step();
            Assert.Null(GameObject.Find("SurveyButton"));

            Assert.True(Engine.RunUntil(() => GameObject.Find("SurveyButton") != null, 1));
            // A completion arriving after the close reaches no callback. Nothing unlocks, the menu
            // stays, and survey_unlock keeps its 1.
            UnityEngine.Object.FindObjectOfType<SurveyListener>().surveyCompleted("false,100");
            Engine.Run(1f);
            Assert.Equal("menu", ActiveScene);
            Assert.Equal(0, Logged("UnlockRides"));
            Assert.Equal(1, PlayerPrefs.GetInt("survey_unlock", 1));
        }

        [Fact]
        public void NoSurveyAvailableStopsRequests()
        {
            // One unavailable answer stops further requests. Making surveys available again before
            // the menu opens does not bring the button back or produce a received survey.
            Pollfish.HostSurveyAvailable = false;
            Engine.LoadFirstScene("fetch-content");
            Engine.Run(1f);
            Pollfish.HostSurveyAvailable = true;
            RunUntilScene("menu", 20);
            Engine.Run(1f);
            Assert.Null(GameObject.Find("SurveyButton"));
            Assert.Equal(0, Logged("PollfishEventListener: Survey was received - Playful Survey: false with survey Price: 100"));
        }

        [Fact]
        public void DisabledSurveysUnlockEveryChannelAndRequestNone()
        {
            // A stored 0 disables surveys, so all channels show and no survey is requested.
            PlayerPrefs.SetInt("survey_unlock", 0);
            OpenMenu();
            Assert.True(Shown("Canvas/List/8/Tile/Title: Ocean Dive"));
            Assert.Null(GameObject.Find("SurveyButton"));
            Assert.Equal(0, Logged("PollfishEventListener: Survey was received - Playful Survey: false with survey Price: 100"));
        }

        [Fact]
        public void QuickSurveyRestoresTheStoredChoiceAndTracksOnlyARealOne()
        {
            // The stored index is zero-based, so 1 restores option2 and shows the thanks object.
            PlayerPrefs.SetInt("survey1", 1);
            OpenMenu();
            var quick = UnityEngine.Object.FindObjectOfType<QuickSurvey>();
            Assert.True(quick.option2.isOn);
            Assert.NotNull(GameObject.Find("QuickSurvey/Thanks"));

            // An index with no matching option clears every toggle, hides activeWhenDone and
            // stores -1 without logging analytics.
            quick.OnToggle(7);
            Assert.False(quick.option1.isOn || quick.option2.isOn || quick.option3.isOn);
            Assert.False(quick.activeWhenDone.activeSelf);
            Assert.Equal(-1, PlayerPrefs.GetInt("survey1", 5));
            Assert.DoesNotContain(Logs, l => l.StartsWith("Analytics: quickSurvey"));

            // Clicking the third option stores index 2 and logs its label exactly once.
            Assert.True(Engine.Click("Option3"));
            Assert.Equal(new[] { false, false, true }, new[] { quick.option1.isOn, quick.option2.isOn, quick.option3.isOn });
            Assert.Equal(2, PlayerPrefs.GetInt("survey1", -1));
            Assert.Equal(new[] { "Analytics: quickSurvey surveyID=survey1, option=Not for me" }, Logs.Where(l => l.StartsWith("Analytics: quickSurvey")));
        }

        /// <summary>Serves the online settings XML on a free local port; a null XML answers 404.</summary>
        internal sealed class SettingsServer : IDisposable
        {
            readonly HttpListener listener = new HttpListener();
            public readonly List<string> Requests = new List<string>();
            public readonly string Url;
            public volatile string Xml;

            public SettingsServer()
            {
                // Binding port 0 lets the OS pick a free port. The probe is stopped before
                // HttpListener claims that port.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
                probe.Stop();
                listener.Prefixes.Add(Url);
                listener.Start();
                // Only one accept is pending at a time, and Answer re-arms it before handling the
                // current request.
                listener.BeginGetContext(Answer, null);
            }

            void Answer(IAsyncResult result)
            {
                HttpListenerContext context;
                // Once the listener is closed, EndGetContext throws, and returning here ends the
                // accept loop.
                try { context = listener.EndGetContext(result); listener.BeginGetContext(Answer, null); }
                catch (Exception) { return; }
                // Answer runs on thread-pool threads while the tests read Requests, hence the
                // lock.
                lock (Requests) Requests.Add(context.Request.RawUrl);
                // Xml is read once, so the null check and the body always use the same value even
                // if a test changes it in between.
                string xml = Xml;
                if (xml == null) context.Response.StatusCode = 404;
                else
                {
                    byte[] body = Encoding.UTF8.GetBytes(xml);
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                context.Response.Close();
            }

            public void Dispose() { listener.Close(); }
        }
    }
}
