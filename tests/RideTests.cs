// The coaster rides (jobs 6-8) through the Player's ride scenes: start, lever, end menu, continue and exit;
// the billboards' providers; the music ride's selection, stream and beats.
using System.Collections.Generic;
using System.Linq;
using Admix.AdmixCore;
using AudioVisualizer;
using CoreX;
using LORDAVIO.Ads.Behaviours;
using uAudio;
using UnityEngine;
using UnityEngine.Hosting;
using UnityEngine.SceneManagement;
using Xunit;
using ZenFulcrum.Track;

namespace Tests
{
    public class RideTests : EngineTest
    {
        public override void Dispose()
        {
            // The test that sets this static may fail before the load that clears it, and the
            // static outlives the test.
            Ride3DManager.autoStartInVR = false;
            base.Dispose();
        }

        /// <summary>
        /// These are looked up each time, because every scene load replaces the objects.
        /// </summary>
        static TrackCart Cart { get { return Object.FindObjectOfType<TrackCart>(); } }
        static GameObject Lever { get { return Object.FindObjectOfType<CartManager>().rootLeverUI; } }
        static GameObject EndMenu { get { return Object.FindObjectOfType<Ride3DManager>().rootCompleteMenu; } }
        /// <summary>
        /// GameObject.Find returns only active objects, so an inactive object reads as not shown.
        /// </summary>
        static bool Shown(string name) { return GameObject.Find(name) != null; }

        static BillboardAd Billboard(string name)
        {
            return Object.FindObjectsOfType<BillboardAd>().Single(b => b.name == name);
        }

        List<string> Impressions
        {
            get
            {
                const string prefix = "Analytics: ad-impression ";
                // A log line is the prefix, then the provider, then whatever follows a space.
                return Logs.Where(l => l.StartsWith(prefix)).Select(l => l.Substring(prefix.Length).Split(' ')[0]).ToList();
            }
        }

        static void Open(string scene)
        {
            Engine.LoadFirstScene(scene);
            Engine.Step();
            // Two frames let the new scene's objects start before the test clicks.
            Engine.Step();
        }

        static void FromMenu(string button, string scene)
        {
            StartApp(15f);
            Assert.True(Engine.Click(button));
            RunUntilScene(scene, 2);
            Engine.Step();
        }

        static void PullLever()
        {
            Assert.True(Engine.RunUntil(() => Lever.activeSelf, 10));
            Assert.True(Engine.Click("PullLever"));
            // The cart is released about a second after the pull, so 1.1 s passes the release.
            Engine.Run(1.1f);
        }

        [Fact]
        public void RideFromTheMenuRunsToTheEndMenuRidesAgainAndExits()
        {
            FromMenu("Fantasy1", "fantasy1");
            // Found while active, because GameObject.Find cannot find them once they are turned
            // off.
            GameObject jungle = GameObject.Find("Jungle"), sun = GameObject.Find("Sun");
            Assert.True(Engine.Click("NoVR"));
            Assert.False(Shown("@@select-mode@@"));
            Assert.Contains("Analytics: start-nonvr", Logs);
            Assert.DoesNotContain("Analytics: start-vr", Logs);

            PullLever();
            Assert.True(Engine.RunUntil(() => Cart.CurrentTrack.name == "Lift", 3));
            Assert.False(sun.activeSelf);
            Assert.True(Engine.RunUntil(() => EndMenu.activeSelf, 5));
            Assert.Equal("Complete", Cart.CurrentTrack.name);
            Assert.False(jungle.activeSelf);
            Assert.True(Shown("Cave"));
            Assert.True(sun.activeSelf);

            Assert.True(Engine.Click("Continue"));
            Assert.False(EndMenu.activeSelf);
            Assert.True(Engine.RunUntil(() => Cart.CurrentTrack.name == "Station", 3));
            Assert.True(jungle.activeSelf);
            Assert.True(Engine.RunUntil(() => EndMenu.activeSelf, 25));

            Assert.True(Engine.Click("Exit"));
            Engine.Step();
            Assert.Equal("menu", ActiveScene);
        }

        [Fact]
        public void VRStartTracksVRFreesHeadTrackingAndWaitsForTheSwitch()
        {
            Open("fantasy1");
            Assert.True(Engine.Click("VR"));
            float start = Time.time;
            Engine.Run(1f);
            Assert.True(CxApi.VR.IsVREnabled());
            Assert.False(Object.FindObjectOfType<NoGyroHeadTracking>().lockHorizontalAxis);
            Assert.Contains("Analytics: start-vr", Logs);
            Assert.DoesNotContain("Analytics: start-nonvr", Logs);
            Assert.True(Engine.RunUntil(() => Lever.activeSelf, 10));
            // In VR the lever takes about 9 s, against about 5 s after NoVR.
            Assert.InRange(Time.time - start, 9f, 9.6f);

            // From the VR grid: the ride starts by itself, once, without the switch's wait.
            Ride3DManager.autoStartInVR = true;
            Open("jungleride");
            start = Time.time;
            // Loading the scene consumes the flag, so the auto start happens only once.
            Assert.False(Ride3DManager.autoStartInVR);
            Assert.False(Shown("@@select-mode@@"));
            Assert.True(Engine.RunUntil(() => Lever.activeSelf, 10));
            Assert.InRange(Time.time - start, 5f, 5.6f);
        }

        [Fact]
        public void LeverShowsAfterFiveSecondsAndReleasesTheCartASecondAfterThePull()
        {
            Open("fantasy1");
            Rigidbody body = Cart.GetComponent<Rigidbody>();
            Assert.True(Engine.Click("NoVR"));
            Engine.Run(5f);
            Assert.False(Lever.activeSelf);
            // The lever shows between 5 and 5.4 s after NoVR, with the cart frozen meanwhile.
            Engine.Run(0.4f);
            Assert.True(Lever.activeSelf);
            Assert.Equal(RigidbodyConstraints.FreezeAll, body.constraints);

            Assert.True(Engine.Click("PullLever"));
            Assert.False(Lever.activeSelf);
            Assert.True(Object.FindObjectOfType<CartManager>().leverAnimation.enabled);
            Engine.Run(0.9f);
            Assert.Equal(RigidbodyConstraints.FreezeAll, body.constraints);
            // The cart is released between 0.9 and 1.1 s after the pull.
            Engine.Run(0.2f);
            Assert.Equal(RigidbodyConstraints.None, body.constraints);
            Assert.True(Object.FindObjectOfType<CartManager>().rideHasStarted);
            Engine.Run(2f);
            Assert.Equal("Lift", Cart.CurrentTrack.name);
        }

        [Fact]
        public void EndMenuSkipsTheFirstArrivalsAndOpensAgainOnlyTwentySecondsAfterTheRideGoesOn()
        {
            Open("jungleride");
            Assert.Equal(1, Object.FindObjectOfType<Ride3DManager>().skipComplete);
            Assert.True(Engine.Click("NoVR"));
            PullLever();
            float released = Time.time;
            // A lap takes 8 s: arrivals at 6 s (skipped) and 14 s (not armed again yet) pass.
            Assert.True(Engine.RunUntil(() => EndMenu.activeSelf, 30));
            Assert.InRange(Time.time - released, 21f, 23f);
            // While the end menu shows, the cart's position is held.
            Assert.Equal(RigidbodyConstraints.FreezePosition, Cart.GetComponent<Rigidbody>().constraints);
            Engine.Run(3f);
            Assert.Equal("Complete", Cart.CurrentTrack.name);

            Assert.True(Engine.Click("Continue"));
            float continued = Time.time;
            Assert.True(Engine.RunUntil(() => EndMenu.activeSelf, 30));
            Assert.InRange(Time.time - continued, 23f, 25f);

            // Two to skip: the second skipped arrival (22 s) arms it again 20 s on, for the arrival at 46 s.
            Open("jungleride");
            // Set after the load and before NoVR, so it counts for this ride.
            Object.FindObjectOfType<Ride3DManager>().skipComplete = 2;
            Assert.True(Engine.Click("NoVR"));
            PullLever();
            released = Time.time;
            Assert.True(Engine.RunUntil(() => EndMenu.activeSelf, 60));
            Assert.InRange(Time.time - released, 45f, 47f);
        }

        [Fact]
        public void BackLeavesForTheMenuOrInVRForTheExitScene()
        {
            Open("fantasy1");
            Engine.PressKey(KeyCode.Escape);
            Engine.Step();
            // Two frames let the scene change finish.
            Engine.Step();
            Assert.Equal("menu", ActiveScene);

            Open("fantasy1");
            Assert.True(Engine.Click("VR"));
            Engine.Run(1f);
            // Back while in VR goes to the exit scene instead of the menu.
            Engine.PressKey(KeyCode.Escape);
            Engine.Step();
            Engine.Step();
            Assert.Equal("exit-vr", ActiveScene);
        }

        [Fact]
        public void AdCubeHoldsTheCartUntilItIsDoneThenTheRideGoesOn()
        {
            // The variable is set before the load so the scene reads it.
            SetVariable("3dadcube_mode", "on");
            Open("fantasy1");
            InSceneAdCube cube = Object.FindObjectOfType<Ride3DManager>().adCube;
            Rigidbody body = Cart.GetComponent<Rigidbody>();
            Assert.True(Engine.Click("NoVR"));
            Engine.Run(7.8f);
            Assert.True(cube.gameObject.activeSelf);
            // Well past the lever's usual time, the cube still holds the cart frozen.
            Assert.Equal(RigidbodyConstraints.FreezeAll, body.constraints);

            Assert.True(Engine.RunUntil(() => !cube.gameObject.activeSelf, 1f));
            // The cart is released a frame after the cube hides.
            Engine.Step();
            Assert.Equal(RigidbodyConstraints.None, body.constraints);
            Engine.Run(2.1f);
            Assert.Equal("Lift", Cart.CurrentTrack.name);
        }

        [Fact]
        public void BillboardsReportTheProviderThatFilledThem()
        {
            Open("fantasy1");
            BillboardAd station = Billboard("BillboardStation"), lift = Billboard("BillboardLift");
            // Outside VR the Admix providers request nothing; Anzu fills.
            Assert.True(Engine.RunUntil(() => station.adLabelOverlay.gameObject.activeSelf, 2));
            // Only the station billboard is filled outside VR; the lift stays empty.
            Assert.Equal(new[] { "anzu" }, Impressions);
            Assert.False(lift.adLabelOverlay.gameObject.activeSelf);

            // Starting in VR loads the manual billboards; the Admix video placement pays most.
            Assert.True(Engine.Click("VR"));
            Assert.True(Engine.RunUntil(() => lift.adLabelOverlay.gameObject.activeSelf, 2));
            Assert.Equal("admixvid", Impressions.Last());
        }

        [Fact]
        public void ProvidersAreTriedInCpmOrderFallingBackOnNoFill()
        {
            Open("fantasy1");
            // VR stays on across the loads in FirstImpression; the Admix providers request only in
            // VR.
            CxApi.VR.EnableVR(true);
            Engine.Step();
            Engine.Step();

            Assert.Equal("admixvid", FirstImpression());

            SetVariable("cx_anzu_cpmlow", "9");
            SetVariable("cx_anzu_cpmhigh", "12");
            Assert.Equal("anzu", FirstImpression());

            // With cpmhigh at -1, Anzu's cpm of 6 ranks it below the video placement.
            SetVariable("cx_anzu_cpmhigh", "-1");
            SetVariable("cx_anzu_cpm", "6");
            Assert.Equal("admixvid", FirstImpression());

            // Unfilled, the video placement gives up after about 3 s; Anzu (6) comes next.
            advirRequest.HostNoFill = true;
            float start = Time.time;
            Assert.Equal("anzu", FirstImpression());
            Assert.InRange(Time.time - start, 3f, 3.5f);
            // A provider that did not fill leaves its views hidden.
            Assert.False(Billboard("BillboardStation").adMixImage.gameObject.activeSelf);
            Assert.False(Billboard("BillboardStation").adMixVideo.gameObject.activeSelf);
        }

        string FirstImpression()
        {
            // Cleared so Impressions holds only this load's entries.
            Logs.Clear();
            Open("fantasy1");
            Assert.True(Engine.RunUntil(() => Impressions.Count > 0, 10));
            return Impressions[0];
        }

        [Fact]
        public void EmptyPlacementTagFailsBeforeAnyProvider()
        {
            Open("fantasy1");
            BillboardAd lift = Billboard("BillboardLift");
            lift.placementTag = "";
            int failed = 0;
            lift.OnAdFailed.AddListener(() => failed++);
            Assert.True(Engine.Click("NoVR"));
            Engine.Run(1f);
            // The empty tag fails once, before any provider is shown.
            Assert.Equal(1, failed);
            Assert.Contains("Billboard Placement not set", Logs);
            Assert.False(lift.loadingOverlay.gameObject.activeSelf);
            Assert.False(lift.adLabelOverlay.gameObject.activeSelf);
            Assert.False(lift.transform.Find("Providers/Anzu").gameObject.activeSelf);
            // Only the station's impression is logged; the lift never reached a provider.
            Assert.Equal(new[] { "anzu" }, Impressions);
        }

        [Fact]
        public void DelayAndDistanceBillboardsWaitForTheirTimeAndForTheCart()
        {
            Open("fantasy1");
            GameObject tunnel = Billboard("BillboardTunnel").adLabelOverlay.gameObject;
            GameObject drop = Billboard("BillboardDrop").adLabelOverlay.gameObject;
            // The tunnel billboard loads between 2.8 and 3.2 s after the scene.
            Engine.Run(2.8f);
            Assert.False(tunnel.activeSelf);
            Engine.Run(0.4f);
            Assert.True(tunnel.activeSelf);

            // The drop billboard loads within 15 units of the camera riding in the cart.
            Assert.True(Engine.Click("NoVR"));
            PullLever();
            Assert.True(Engine.RunUntil(() => Cart.CurrentTrack.name == "Lift", 3));
            Engine.Run(0.5f);
            Assert.False(drop.activeSelf);
            Assert.True(Engine.RunUntil(() => Cart.CurrentTrack.name == "Drop", 3));
            Engine.Run(0.2f);
            Assert.True(drop.activeSelf);
        }

        [Fact]
        public void WaitingForBillboardsEndsAtItsTimeOut()
        {
            Open("fantasy1");
            GameObject loading = GameObject.Find("LoadingAds");
            Engine.Run(7.6f);
            Assert.True(loading.activeSelf);
            Engine.Run(0.5f);
            // The loading view hides between 7.6 and 8.1 s, whether or not the billboards filled.
            Assert.False(loading.activeSelf);
            Assert.False(Billboard("BillboardLift").adLabelOverlay.gameObject.activeSelf);
        }

        [Fact]
        public void MusicRideStreamsThePickedStationAndItsObjectsMoveWithTheBeats()
        {
            FromMenu("MusicRide", "alienmusic");
            Assert.True(Engine.Click("Station1"));
            Assert.True(Shown("Station1/Selected"));
            Assert.False(Shown("Station0/Selected"));
            Assert.True(Engine.Click("NoVR"));
            var streamer = Object.FindObjectOfType<uAudioStreamer>();
            Assert.Equal("https://radio.example.com/alien-synth.mp3", streamer.StreamUrl);
            Assert.True(streamer.IsPlaying);

            Transform speaker = GameObject.Find("Speaker1").transform;
            Engine.Run(2f);
            Assert.True(speaker.localScale.y > 1.3f);
            Assert.True(speaker.position.y > 0.1f);
        }

        [Fact]
        public void MusicSelectionStartsOnTheSilentFirstStation()
        {
            MusicSelection.contentURL = "https://radio.example.com/earlier.mp3";
            Open("alienmusic");
            // Loading the scene resets the static URL to the first station's, empty, so no stream
            // plays.
            Assert.Equal("", MusicSelection.contentURL);
            Assert.True(Shown("Station0/Selected"));
            Assert.False(Shown("Station1/Selected"));

            Assert.True(Engine.Click("NoVR"));
            var streamer = Object.FindObjectOfType<uAudioStreamer>();
            Assert.Null(streamer.StreamUrl);
            Assert.False(streamer.IsPlaying);
        }

        [Fact]
        public void BeatsStretchTheObjectsUpFromTheirBaseAndFadeOut()
        {
            Open("alienmusic");
            var beats = Object.FindObjectOfType<AudioEventListener>();
            Transform speaker = GameObject.Find("Speaker0").transform;
            AudioEventListener.BeatVolume = 0.5f;
            beats.enabled = true;
            Engine.Run(3f);
            float gain = speaker.localScale.y - 1f;
            // With BeatVolume at 0.5, the stretch stays between 0.2 and 0.5 × 1.2.
            Assert.InRange(gain, 0.2f, 0.5f * 1.2f);
            Assert.Equal(1f, speaker.localScale.x);
            // The object rises by half its added height, so its base stays in place: a gain of 0.4
            // lifts it 0.2.
            Assert.Equal(gain * 0.5f, speaker.position.y, 3);

            beats.enabled = false;
            Engine.Run(4f);
            // Four seconds without beats bring the scale and height back to the rest values.
            Assert.Equal(1f, speaker.localScale.y, 2);
            Assert.Equal(0f, speaker.position.y, 2);
        }
    }
}
