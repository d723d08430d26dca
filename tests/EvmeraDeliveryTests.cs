// Rules of the SDK's session and ad delivery (issue 10).
using System.Linq;
using Evmera;
using EvmeraServer;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Loads scenes with ad units and runs engine time against the ad server. The tests check the
    /// requests sent, retries, timeouts and the textures units show.
    /// </summary>
    public class EvmeraDeliveryTests : EvmeraTest
    {
        [Fact]
        public void AFailedHeartbeatSignsInAgain()
        {
            // The next four heartbeat requests fail.
            Server.Fail("api/heartbeat", 4);
            LoadScene(() => AddUnit("Unit", Ratio.Box, AdType.Image, new Vector3(0f, 0f, 3f)));
            // After 94 s there is still only the first sign-in; the next 2 s bring the fourth
            // failure and the second sign-in.
            Engine.Run(94f);
            Assert.Single(Server.Requests("api/signin"));
            Engine.Run(2f);

            Assert.Equal(new[] { "token-1", "token-1", "token-1", "token-1" }, Bodies("api/heartbeat").Select(b => (string)b["accessToken"]));
            Assert.Equal(2, Server.Requests("api/signin").Length);
            Engine.Run(6f);
            Assert.Equal("token-2", (string)Bodies("api/heartbeat").Last()["accessToken"]);
        }

        /// <summary>
        /// Neither key is accepted, so the log gets "Incorrect application key" and not a single
        /// request reaches the server.
        /// </summary>
        [Theory]
        [InlineData("bm8gc2VwYXJhdG9y")]
        [InlineData("not base64!")]
        public void ABadApplicationKeyIsReportedAndNothingIsSent(string key)
        {
            WriteSettings(SDKMode.AR, Evmera.Environment.RELEASE, key, Server.Key("sandbox"));
            LoadScene(() => AddUnit("Unit", Ratio.Box, AdType.Image, new Vector3(0f, 0f, 3f)));
            Engine.Run(2f);

            Assert.Contains("Incorrect application key\n", Logs);
            Assert.Empty(Server.Requests());
        }

        [Fact]
        public void TheEnvironmentPicksTheHostAndTheKeySent()
        {
            // A second server on a free port. Only its key is given for the sandbox, so only it
            // should be contacted.
            using (var sandbox = new AdServer(0))
            {
                sandbox.Start();
                WriteSettings(SDKMode.AR, Evmera.Environment.SANDBOX, Server.Key("release"), sandbox.Key("sandbox"));
                LoadScene(() => AddUnit("Unit", Ratio.Box, AdType.Image, new Vector3(0f, 0f, 3f)));
                Engine.Run(1f);

                // The release server sees nothing: the sandbox environment takes its host and its
                // key from the sandbox settings.
                Assert.Empty(Server.Requests());
                Assert.Equal(sandbox.Key("sandbox"), (string)sandbox.Requests("api/signin").Single().Body["clientKey"]);
                Assert.Single(sandbox.Requests("api/getAd"));
            }
        }

        [Fact]
        public void AFailedSignInIsTriedFourTimesThenReportedAndUnitsShowTheirPlaceholder()
        {
            Server.Fail("api/signin", 4);
            Unit unit = null;
            LoadScene(() => unit = AddUnit("Unit", Ratio.Box, AdType.Image, new Vector3(0f, 0f, 3f)));
            // By 85 s, three sign-ins have failed and the unit is still hidden.
            Engine.Run(85f);
            Assert.Equal(3, Server.Requests("api/signin").Length);
            Assert.Null(Shown(unit));

            Engine.Run(10f);
            Assert.Equal(4, Server.Requests("api/signin").Length);
            Assert.Contains("Sign-in to the ad server failed", Logs);
            // After the fourth failure, the unit shows its placeholder texture and no ad is
            // requested.
            Assert.Equal("evmeraBox", Shown(unit).name);
            Assert.Empty(Server.Requests("api/getAd"));
        }

        [Fact]
        public void EqualConfigurationsFormOneGroupWithTheirTagsAndLocations()
        {
            Unit portrait = null;
            LoadScene(() =>
            {
                foreach (float x in new[] { -1f, 1f })
                {
                    Unit box = AddUnit("Box", Ratio.Box, AdType.Image, new Vector3(x, 0f, 4f));
                    // Both boxes get identical tags, so they share one group in the request.
                    box.configuration.tagsIndexies = new[] { 0, 0, (int)Size.S, (int)TimePeriod.Future, (int)AdSetting.Indoor, (int)SceneLighting.Dark, (int)SceneTime.Night };
                    // A bitmask with one bit per location; here Forest and City, sent as
                    // "Forest,City".
                    box.configuration.location = (1 << (int)Location.Forest) | (1 << (int)Location.City);
                }
                portrait = AddUnit("Portrait", Ratio.Portrait, AdType.Image, new Vector3(0f, 2f, 4f));
                portrait.configuration.location = 1 << (int)Location.Other;
            });
            RunUntil(() => Shown(portrait) != null, 5f);

            JObject request = Bodies("api/getAd").Single();
            Assert.Equal("AR", (string)request["applicationType"]);
            // One group per distinct configuration. The two boxes form one group with amount 2,
            // and the portrait forms another with amount 1.
            Assert.Equal(new[] { "1 1 Image Future Indoor Dark Night Forest,City 2", "2 2 Image Present Outdoor Light Day Other 1" },
                request["adUnits"].Select(g => string.Join(" ", g["ratioId"], g["adUnitSizeId"], g["type"], g["timePeriod"], g["setting"], g["lighting"], g["time"], string.Join(",", g["locations"]), g["amount"])));
            // The inventory has no portrait ad: the unit the answer leaves out shows its placeholder.
            Assert.Equal("evmeraPortrait", Shown(portrait).name);
        }

        [Fact]
        public void AnImageThatFailsReleasesItsUnitsAndTheOthersShowTheirs()
        {
            // The box ad's image URL now points to a file the server does not have.
            Server.Inventory.Single(a => a.name == "box-image").url = Server.Url + "/images/missing.png";
            Unit image = null, video = null;
            LoadScene(() =>
            {
                image = AddUnit("Image", Ratio.Box, AdType.Image, new Vector3(0f, 0f, 2f));
                video = AddUnit("Video", Ratio.Landscape, AdType.Video, new Vector3(0f, 3f, 6f));
            });
            Engine.Run(95f);

            // The download is tried four times. Then the image unit shows its placeholder, the
            // video unit still shows its 640-wide ad, and the failed ad earns no impression.
            Assert.Equal(4, Server.Requests("images/missing.png").Length);
            Assert.Equal("evmeraBox", Shown(image).name);
            Assert.Equal(640, Shown(video).width);
            Assert.Empty(Impressions(ServedAds()[0]));
        }

        [Fact]
        public void AResourceOfAnotherContentTypeReleasesItsUnitsAndTheAdsAreNotAskedForAgain()
        {
            // The landscape ad's content type is set to "Video".
            Server.Inventory.Single(a => a.name == "landscape-video").contentType = "Video";
            Unit image = null, video = null;
            LoadScene(() =>
            {
                image = AddUnit("Image", Ratio.Box, AdType.Image, new Vector3(0f, 0f, 2f));
                video = AddUnit("Video", Ratio.Landscape, AdType.Video, new Vector3(0f, 3f, 6f));
            });
            Engine.Run(2f);
            // Only the video unit falls back to its placeholder; the image unit shows its 300-wide
            // ad.
            Assert.Equal("evmeraLandscape", Shown(video).name);
            Assert.Equal(300, Shown(image).width);

            Engine.Run(95f);
            // After 95 more seconds there is still a single ad request, so released units are not
            // asked for again.
            Assert.Single(Server.Requests("api/getAd"));
        }

        [Fact]
        public void AnImageIsDownloadedOnceForUnitsThatComeLater()
        {
            Unit first = null, second = null;
            LoadScene(() =>
            {
                first = AddUnit("First", Ratio.Box, AdType.Image, new Vector3(-1f, 0f, 4f));
                second = AddUnit("Second", Ratio.Box, AdType.Image, new Vector3(1f, 0f, 4f));
                // The second unit starts inactive, so it is not in the first ad request.
                second.gameObject.SetActive(false);
            });
            RunUntil(() => Shown(first) != null, 5f);
            second.gameObject.SetActive(true);
            RunUntil(() => Shown(second) != null, 5f);

            // Activating the second unit makes a second ad request, yet the image is downloaded
            // once and the same texture object is shown on both units.
            Assert.Equal(2, Server.Requests("api/getAd").Length);
            Assert.Single(Server.Requests("images/box-image.png"));
            Assert.Same(Shown(first), Shown(second));
        }

        [Fact]
        public void AReenabledUnitGetsANewAdAndFailedDeactivationsGoWithTheNext()
        {
            // The next four requests to the server's destroyUntis path fail.
            Server.Fail("api/destroyUntis", 4);
            Unit unit = null;
            LoadScene(() => unit = AddUnit("Unit", Ratio.Box, AdType.Image, new Vector3(0f, 0f, 2f)));
            RunUntil(() => Shown(unit) != null, 5f);
            string first = ServedAds(0).Single();

            unit.gameObject.SetActive(false);
            Engine.Run(95f);
            // Deactivating the unit sends its deactivation, which fails four times.
            Assert.Equal(4, Server.Requests("api/destroyUntis").Length);
            unit.gameObject.SetActive(true);
            // Re-enabled, the unit gets a different ad from the second request and earns one
            // impression for it.
            Engine.Run(3f);
            string second = ServedAds(1).Single();
            Assert.NotEqual(first, second);
            Assert.Single(Impressions(second));

            Object.Destroy(unit.gameObject);
            Engine.Run(0.5f);
            // Destroying the unit sends its current ad id together with the earlier one whose
            // deactivation failed.
            Assert.Equal(new[] { first, second }, Bodies("api/destroyUntis").Last()["adIds"].Select(i => (string)i));
        }

        [Fact]
        public void AUnitWaitsForItsAdOnlyUntilTheTimeOutButStillTakesItLater()
        {
            // The server's settings give a 3 s wait, and the first ad request fails.
            Server.Settings["timeoutDuration"] = 3.0;
            Server.Fail("api/getAd", 1);
            Unit unit = null;
            LoadScene(() => unit = AddUnit("Unit", Ratio.Box, AdType.Image, new Vector3(0f, 0f, 3f)));
            Engine.Run(2f);
            // At 2 s the unit is still hidden; by 4 s, past the 3 s wait, it shows its
            // placeholder.
            Assert.Null(Shown(unit));
            Engine.Run(2f);
            Assert.Equal("evmeraBox", Shown(unit).name);

            Engine.Run(30f);
            // A second request follows within 30 s, and its 300-wide ad replaces the placeholder.
            Assert.Equal(2, Server.Requests("api/getAd").Length);
            Assert.Equal(300, Shown(unit).width);
        }
    }
}
