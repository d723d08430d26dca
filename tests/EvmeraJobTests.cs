// The SDK's jobs as a game joins them: ad units placed in a scene, the ad server stand-in behind.
using System.Linq;
using Evmera;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Hosting;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Loads scenes with ad units against the ad server and checks sign-in, heartbeats, ad
    /// requests, impressions, summaries and click reports.
    /// </summary>
    public class EvmeraJobTests : EvmeraTest
    {
        [Fact]
        public void SessionSignsInWithTheDeviceAndKeepsAliveOnTheServersSettings()
        {
            // With heartbeats every 2 s, the 7 s run is expected to send three of them, all
            // carrying the first token.
            Server.Settings["heartbeatDelay"] = 2.0;
            LoadScene(() => AddUnit("Unit", Ratio.Box, AdType.Image, new Vector3(0f, 0f, 3f)));
            Engine.Run(7f);

            Assert.Single(Server.Requests("api/signin"));
            JObject signIn = Bodies("api/signin")[0];
            Assert.Equal(Server.Key("release"), (string)signIn["clientKey"]);
            // The sign-in describes the device through SystemInfo.
            Assert.Equal(SystemInfo.deviceModel, (string)signIn["hardwareDescription"]["deviceModel"]);
            Assert.Equal(SystemInfo.operatingSystem, (string)signIn["hardwareDescription"]["os"]);
            Assert.True((bool)signIn["hardwareDescription"]["supportsComputeShaders"]);
            JObject[] heartbeats = Bodies("api/heartbeat");
            Assert.Equal(3, heartbeats.Length);
            Assert.All(heartbeats, h => Assert.Equal("token-1", (string)h["accessToken"]));
        }

        [Fact]
        public void UnitsGetTheirAdsInOneRequestAndShowThem()
        {
            Unit image = null, video = null;
            LoadScene(() =>
            {
                image = AddUnit("Image", Ratio.Box, AdType.Image, new Vector3(-1f, 0f, 4f));
                video = AddUnit("Video", Ratio.Landscape, AdType.Video, new Vector3(1f, 0f, 4f));
            });
            Assert.Null(Shown(image));
            RunUntil(() => Shown(image) != null && Shown(video) != null, 5f);

            JObject request = Bodies("api/getAd").Single();
            Assert.Equal("token-1", (string)request["accessToken"]);
            // One group per ratio and type: ratio 1 for the image and ratio 3 for the video, one
            // unit each.
            Assert.Equal(new[] { "1 Image 1", "3 Video 1" }, request["adUnits"].Select(g => g["ratioId"] + " " + g["type"] + " " + g["amount"]));
            Assert.Equal(new[] { "images/box-image.png", "images/landscape-video.png" }, Server.Requests().Where(r => r.Path.StartsWith("images/")).Select(r => r.Path).OrderBy(p => p));
            Assert.Equal(new[] { 300, 250 }, new[] { Shown(image).width, Shown(image).height });
            Assert.Equal(new[] { 640, 360 }, new[] { Shown(video).width, Shown(video).height });
            // Only the video unit shows its play button.
            Assert.False(image.transform.Find("PlayButton").gameObject.activeSelf);
            Assert.True(video.transform.Find("PlayButton").gameObject.activeSelf);
        }

        [Fact]
        public void AUnitInFullViewEarnsOneImpressionAndASummaryWhenItsSceneGoes()
        {
            Unit unit = null;
            LoadScene(() => unit = AddUnit("Unit", Ratio.Box, AdType.Image, new Vector3(0f, 0f, 2f)));
            RunUntil(() => Shown(unit) != null, 5f);
            // After 1 s of full view there is no impression yet; 5 more seconds bring exactly one.
            Engine.Run(1f);
            Assert.Empty(Impressions());
            Engine.Run(5f);

            string adId = ServedAds().Single();
            JObject impression = Impressions().Single();
            Assert.Equal(adId, (string)impression["adId"]);
            // By the ×10000 scale of fovCoverage, the unit at z 2 covers between 0.10 and 0.11 of
            // the view.
            Assert.InRange((long)impression["fovCoverage"], 1000, 1100);
            // The visibility check ran through the renderer stand-in and its buffers were taken off the check camera.
            Assert.True(Resources.Load<ComputeShader>("ComputeShaders/VisibilityCheckCS").dispatchCount > 0);
            // No command buffers are left on the check camera after the check has run.
            Assert.Equal(0, GameObject.Find("EvmeraCamera").GetComponent<Camera>().commandBufferCount);

            // The unit and the check camera go with their scene; the summary still goes out.
            SceneManager.LoadScene("evmera-empty");
            Engine.Run(0.5f);
            JToken summary = Bodies("api/postImpressionSummary").Single()["impressions"].Single();
            Assert.Equal(adId, (string)summary["adId"]);
            Assert.Equal(1, (int)summary["bounceBack"]);
            Assert.Equal(new[] { adId }, Bodies("api/destroyUntis").Single()["adIds"].Select(i => (string)i));
        }

        [Fact]
        public void ClicksAndWebViewEventsAreReported()
        {
            Unit image = null, video = null, application = null;
            LoadScene(() =>
            {
                image = AddUnit("Image", Ratio.Box, AdType.Image, new Vector3(-1.5f, 0f, 4f));
                video = AddUnit("Video", Ratio.Box, AdType.Video, new Vector3(0f, 0f, 4f));
                application = AddUnit("Application", Ratio.Box, AdType.Application, new Vector3(1.5f, 0f, 4f));
                foreach (Unit u in new[] { image, video, application })
                    UnityEventTools.AddPersistentListener(u.gameObject.AddComponent<Button>().onClick, u.OnClick);
            });
            RunUntil(() => Shown(application) != null && Shown(video) != null && Shown(image) != null, 5f);
            string[] ads = ServedAds();

            foreach (string name in new[] { "Image", "Video", "Application" }) Assert.True(Engine.Click(name));
            // Messages as the web view would send them: the video sends two and the application
            // sends two.
            video.gameObject.SendMessage("OnWebViewEvent", "soltetra://video-viewed");
            video.gameObject.SendMessage("OnWebViewEvent", "soltetra://close");
            application.gameObject.SendMessage("OnWebViewEvent", "soltetra://install");
            application.gameObject.SendMessage("OnWebViewEvent", "soltetra://close");
            Engine.Run(0.5f);

            // Each click adds a report with a click type and no button type. The web view events
            // add reports with click type 2: one for the video and two for the application.
            Assert.Equal(new[] { ads[0] + " 0 ", ads[1] + " 1 ", ads[1] + " 2 0", ads[2] + " 0 ", ads[2] + " 2 1", ads[2] + " 2 2" },
                Bodies("api/postImpression").Where(b => b["clickType"] != null).Select(b => b["adId"] + " " + b["clickType"] + " " + b["buttonType"]).OrderBy(s => s));
            Assert.Equal(ads[1], (string)Bodies("api/video-viewed").Single()["adId"]);
            // The video and application units opened pages built from the server URL, the ad id
            // and the access token.
            Assert.Equal(new[] { Server.Url + "/api/video/" + ads[1] + "/token-1", Server.Url + "/api/application/" + ads[2] + "/token-1" }, Engine.OpenedUrls);

            // A click far off the view direction, or on a unit that is not clickable, does not count.
            Camera.main.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
            Engine.Click("Image");
            Camera.main.transform.rotation = Quaternion.identity;
            // Making the video unit non-clickable should stop its click from counting.
            video.configuration.tagsIndexies[(int)Tag.UnitType] = (int)UnitType.NonClickable;
            Engine.Click("Video");
            Engine.Run(0.5f);
            // Still only the six click reports from before.
            Assert.Equal(6, Bodies("api/postImpression").Count(b => b["clickType"] != null));
        }
    }
}
