// The video booth (job 5) through the Player's scenes: a channel's items in turn, looping, the view's
// start orientation, the seek and fade, the controls, retries, YouTube resolution, VR-ad items, Back.
using System.Collections.Generic;
using System.Linq;
using CoreX;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.Hosting;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using YoutubeLight;

namespace Tests
{
    /// <summary>
    /// Progress is read from the log rather than from booth state: each test counts lines holding
    /// "video-started", "video-completed", "video-skip" or "video loading error", so an extra start
    /// or a missed error shows up as a wrong count.
    /// </summary>
    public class BoothTests : EngineTest
    {
        /// <summary>
        /// The exact text the booth's message panel shows after a failed load; it is compared with
        /// Assert.Equal, so it must match the app's string character for character.
        /// </summary>
        const string Message = "Error loading video. Please make sure you have a Internet connection. VRThrills will retry in a moment.";

        /// <summary>
        /// Substring match over every log line since the test began, so a line counts once however
        /// many times the text appears in it.
        /// </summary>
        int Count(string text) { return Logs.Count(l => l.Contains(text)); }


        /// <summary>
        /// Found afresh on each read, so after the booth is reopened it refers to the player then
        /// in the scene; the looping test relies on this to check that the same instance is still
        /// playing.
        /// </summary>
        static MediaPlayer Player { get { return Object.FindObjectOfType<MediaPlayer>(); } }

        /// <summary>
        /// Playback position in milliseconds, as the player's control reports it; the seek and
        /// control tests compare it against steps of 6000.
        /// </summary>
        static float TimeMs { get { return Player.Control.GetCurrentTimeMs(); } }

        static BoothManager Booth { get { return Object.FindObjectOfType<BoothManager>(); } }

        /// <summary>
        /// The channel's orientation shows up as the y Euler angle, in degrees, of the viewer's
        /// parent: 90 for channel 0's first item, 45 after channel 6 is given orientation 45.
        /// </summary>
        static float Yaw { get { return Object.FindObjectOfType<UniversalVRViewer>().transform.parent.localEulerAngles.y; } }

        /// <summary>
        /// GameObject.Find returns only active objects, so this is true just while an object of
        /// that name is active in the hierarchy.
        /// </summary>
        static bool Active(string name) { return GameObject.Find(name) != null; }

        /// <summary>
        /// Tests change this first item's url, quality or startSeek before calling OpenBooth, so
        /// the booth plays the changed item.
        /// </summary>
        static ContentInfo Item(int channel) { return FetchContent.channels[channel].content[0]; }

        void ToMenu()
        {
            // Allows 30 game seconds to reach the menu instead of StartApp's default 20.
            StartApp(30f);
        }

        /// <summary>Runs until the given number of items have started playing.</summary>
        void UntilStarted(int started, float seconds = 15f)
        {
            // RunUntil stops on the first frame the count is reached; the Equal that follows then
            // fails if more items started than expected, for example two in the same frame.
            Assert.True(Engine.RunUntil(() => Count("video-started") >= started, seconds));
            Assert.Equal(started, Count("video-started"));
        }

        void UntilControls()
        {
            // The controls root becomes active only after the fade in; 6 game seconds covers the
            // roughly 2.1 s plain case and the roughly 4.6 s start-seek case.
            Assert.True(Engine.RunUntil(() => Booth.rootControls.activeSelf, 6f));
        }

        static void Click(string name)
        {
            Assert.True(Engine.Click(name));
            // One frame is run after the click so that its effects, such as the button's new text,
            // are visible to the next assert.
            Engine.Step();
        }

        static void Streams(string id, params VideoInfo[] streams)
        {
            // Replaces or adds the entry in the resolver's table; the table is reloaded from the
            // file when the engine resets in Dispose, so the entry lasts only for this test.
            RequestResolver.Videos[id] = streams.ToList();
        }

        static VideoInfo Mp4(int resolution, string url)
        {
            // FormatCode is left at 0, so only the 313 entry built by hand in the YouTube test
            // carries a format code.
            return new VideoInfo { VideoType = VideoType.Mp4, Resolution = resolution, DownloadUrl = url, Title = "Ride" };
        }

        [Fact]
        public void AChannelFromTheMenuPlaysItsItemsInTurnAndBackReturnsToTheMenu()
        {
            ToMenu();
            Click("List/0");

            UntilStarted(1);
            Assert.Equal("booth", ActiveScene);
            Assert.Contains("video=https://media.example.com/rides/coaster-loop-360.mp4", Logs.Last(l => l.Contains("video-started")));
            Assert.True(Active("Surround360"));
            // Channel 0's first item is a 360 video, so the view starts at the channel's 90
            // degrees.
            Assert.Equal(90f, Yaw, 1);

            // Each wait allows one video's length plus 15 s, so the first item can finish
            // ("video-completed") and the next one can start.
            UntilStarted(2, MediaPlayer.DurationSeconds + 15f);
            Assert.Equal(1, Count("video-completed"));
            Assert.Contains("video=https://www.youtube.com/watch?v=coasterYT360", Logs.Last(l => l.Contains("video-started")));
            // The second item is a YouTube link; the stream it plays comes from the table loaded
            // from YoutubeVideos.json.
            Assert.Equal("https://streams.example.com/coasterYT360/266-2160.mp4", YoutubeVideo.lastURL);

            Engine.PressKey(KeyCode.Escape);
            Engine.Run(0.5f);
            Assert.Equal("menu", ActiveScene);
        }

        [Fact]
        public void ItemsPlayInTurnWrapAroundAndOnly360VideoKeepsTheChannelsOrientation()
        {
            ToMenu();
            // The orientation is set after the menu has loaded and before the booth opens, so the
            // booth reads 45.
            FetchContent.channels[6].orientation = 45;
            BoothManager.OpenBooth(6);

            UntilStarted(1);
            Assert.Contains("video=https://media.example.com/music/night.mp4", Logs.Last(l => l.Contains("video-started")));
            Assert.True(Active("Plane360"));
            Assert.False(Active("Surround360"));
            // The first item is flat (Plane360), and it ignores the channel's 45 degrees.
            Assert.Equal(0f, Yaw, 1);

            UntilStarted(2, MediaPlayer.DurationSeconds + 15f);
            Assert.Contains("video=https://media.example.com/music/stage.mp4", Logs.Last(l => l.Contains("video-started")));
            Assert.True(Active("Surround360"));
            Assert.False(Active("Plane360"));
            Assert.Equal(45f, Yaw, 1);

            // The third start wraps round the two items: item 0, then item 1, then item 0 again.
            UntilStarted(3, MediaPlayer.DurationSeconds + 15f);
            Assert.Contains("video=https://media.example.com/music/night.mp4", Logs.Last(l => l.Contains("video-started")));
        }

        [Fact]
        public void ASingleItemChannelLoopsAndNextDoesNotLeaveIt()
        {
            ToMenu();
            BoothManager.OpenBooth(1);
            UntilStarted(1);
            MediaPlayer player = Player;

            // Runs through 2.5 lengths of the only item; it must loop in the same player without a
            // completion being logged and without a second start.
            Engine.Run(MediaPlayer.DurationSeconds * 2.5f);
            UntilControls();
            Click("Next");
            Engine.Run(5f);

            Assert.Equal(1, Count("video-skip"));
            Assert.Equal(0, Count("video-completed"));
            Assert.Equal(1, Count("video-started"));
            Assert.Same(player, Player);
            // After Next the position still lies within one video length, so Next only logs the
            // skip and playback stays in this item.
            Assert.InRange(TimeMs, 1f, MediaPlayer.DurationSeconds * 1000f);
        }

        [Fact]
        public void AStartSeekJumpsThereAndDelaysTheFadeThatReleasesTheControls()
        {
            ToMenu();
            BoothManager.OpenBooth(1);
            UntilStarted(1);
            float ready = Time.time;
            UntilControls();
            // Without a start seek the controls appear about 2 s after the start (1.9 to 2.3).
            Assert.InRange(Time.time - ready, 1.9f, 2.3f);

            // 5000 ms into the item; reopening the booth restarts the item at that point.
            Item(1).startSeek = 5000f;
            BoothManager.OpenBooth(1);
            UntilStarted(2);
            ready = Time.time;
            Assert.InRange(TimeMs, 5000f, 5100f);
            Engine.Run(2.3f);
            Assert.Equal(0f, Booth.imgFade.color.a);
            Assert.True(Active("Loading"));
            Assert.False(Booth.rootControls.activeSelf);
            UntilControls();
            // With the seek, the controls take about 4.6 s instead of about 2.1. The fade is
            // already clear at 2.3 s, but Loading stays up and the controls stay hidden until
            // then.
            Assert.InRange(Time.time - ready, 4.4f, 4.8f);
            Assert.False(Active("Loading"));
            Assert.Equal(0f, Booth.imgFade.color.a);
        }

        [Fact]
        public void TheControlsPauseAndStepTheTimeWithinTheVideo()
        {
            ToMenu();
            BoothManager.OpenBooth(1);
            UntilStarted(1);
            UntilControls();

            Click("PausePlay");
            Assert.Equal("PLAY", Booth.txtPausePlay.text);
            Assert.True(Active("Play"));
            Assert.False(Active("Pause"));
            float paused = TimeMs;
            Engine.Run(3f);
            // While paused the position does not move over 3 game seconds.
            Assert.Equal(paused, TimeMs);

            Click("Rewind");
            // Paused only a few seconds in, a 6000 ms rewind stops at 0.
            Assert.Equal(0f, TimeMs);
            for (int i = 0; i < 9; i++) Click("Forward");
            Assert.Equal(54000f, TimeMs, 1);
            Click("Forward");
            // Each Forward adds 6000 ms until near the end, where the step shrinks: 54000 to 57000
            // (3000), then to 58500 (1500). Rewind still takes back a full 6000 (58500 to 52500).
            Assert.Equal(57000f, TimeMs, 1);
            Click("Forward");
            Assert.Equal(58500f, TimeMs, 1);
            Click("Rewind");
            Assert.Equal(52500f, TimeMs, 1);

            Click("PausePlay");
            Assert.Equal("PAUSE", Booth.txtPausePlay.text);
            Engine.Run(2f);
            // Resumed at 52500, 2 s of play gives about 54500.
            Assert.InRange(TimeMs, 54400f, 54600f);
        }

        [Fact]
        public void AnItemThatFailsIsRetriedFiveTimesThenTheMenuOpens()
        {
            ToMenu();
            // A path that cannot load, so every attempt logs "video loading error".
            Item(1).url = "/missing/sky-drop.mp4";
            BoothManager.OpenBooth(1);

            Assert.True(Engine.RunUntil(() => Count("video loading error") == 1, 5f));
            Engine.Step();
            Assert.Equal(Message, GameObject.Find("Message/Text").GetComponent<Text>().text);
            Assert.False(Active("Surround360"));

            // One failed load plus five retries gives six errors, and then the app goes back to
            // the menu with nothing started.
            RunUntilScene("menu", 120f);
            Assert.Equal(6, Count("video loading error"));
            Assert.Equal(0, Count("video-started"));
        }

        [Fact]
        public void YouTubeItemsPlayTheirQualityElseFormat313For2160Else1080DecryptedIfNeeded()
        {
            // Named for its role: a 360p entry that the 720, 1080 and 2160 requests pass over.
            VideoInfo audio = Mp4(360, "https://cdn.example.com/a-360.mp4");
            VideoInfo v720 = Mp4(720, "https://cdn.example.com/a-720.mp4");
            VideoInfo v1080 = Mp4(1080, "https://cdn.example.com/a-1080.mp4");
            var v313 = new VideoInfo { FormatCode = 313, DownloadUrl = "https://cdn.example.com/a-313.webm" };
            VideoInfo ciphered = Mp4(720, "https://cdn.example.com/c-720.mp4");
            ciphered.RequiresDecryption = true;
            Streams("with313", audio, v720, v1080, v313);
            Streams("without2160", audio, v720, v1080);
            Streams("ciphered", audio, ciphered);
            ToMenu();
            // Each case asks for a quality: an exact match plays that stream (1080, 720); 2160
            // plays the FormatCode 313 stream when there is one, else the 1080 stream; a stream
            // that needs decryption plays its own URL, since the resolver hands the URL back
            // unchanged.
            var cases = new[] {
                new { id = "coasterYT360", quality = 1080, played = "https://streams.example.com/coasterYT360/137-1080.mp4" },
                new { id = "with313", quality = 2160, played = v313.DownloadUrl },
                new { id = "without2160", quality = 2160, played = v1080.DownloadUrl },
                new { id = "ciphered", quality = 720, played = ciphered.DownloadUrl },
            };
            // Every case reopens the booth and adds one start, so the expected count goes up by
            // one per case.
            int started = 0;
            foreach (var c in cases)
            {
                Item(1).url = "https://www.youtube.com/watch?v=" + c.id;
                Item(1).quality = c.quality;
                BoothManager.OpenBooth(1);
                UntilStarted(++started);
                Assert.Equal(c.played, YoutubeVideo.lastURL);
            }
        }

        [Fact]
        public void AnUnresolvedYouTubeItemTimesOutAndRetriesFallingBackTo720AfterAPlayerError()
        {
            ToMenu();
            Item(1).url = "https://www.youtube.com/watch?v=late";
            Item(1).quality = 1080;
            // "late" is not in the table yet, so the resolver never calls back and the booth has
            // to time out by itself.
            BoothManager.OpenBooth(1);
            float opened = Time.time;

            Assert.True(Engine.RunUntil(() => Count("video loading error") == 1, 10f));
            // The timeout falls between 4.5 and 6 game seconds after opening.
            Assert.InRange(Time.time - opened, 4.5f, 6f);
            Engine.Step();
            Assert.Equal(Message, GameObject.Find("Message/Text").GetComponent<Text>().text);

            // Now resolvable, but the 1080 stream fails in the player: the next try takes 720.
            Streams("late", Mp4(360, "https://cdn.example.com/late-360.mp4"), Mp4(720, "https://cdn.example.com/late-720.mp4"), Mp4(1080, "missing-1080.mp4"));
            // The retry now resolves to the 1080 stream, which fails in the player and logs the
            // second error; the try after that takes 720 and starts.
            Assert.True(Engine.RunUntil(() => Count("video loading error") == 2, 20f));
            Assert.Equal("missing-1080.mp4", YoutubeVideo.lastURL);
            UntilStarted(1, 20f);
            Assert.Equal("https://cdn.example.com/late-720.mp4", YoutubeVideo.lastURL);
        }

        [Fact]
        public void AChannelPastTheListPlaysTheTestVideoWithWorkingControls()
        {
            Streams("NdZ02-Qenso", Mp4(720, "https://cdn.example.com/test-720.mp4"));
            ToMenu();
            // A channel index equal to the count, one past the last channel, plays the test video,
            // which is resolved through the table entry set above.
            BoothManager.OpenBooth(FetchContent.channels.Count);
            UntilStarted(1);
            Assert.Equal("https://cdn.example.com/test-720.mp4", YoutubeVideo.lastURL);

            UntilControls();
            Click("PausePlay");
            Assert.Equal("PLAY", Booth.txtPausePlay.text);
            float paused = TimeMs;
            Click("Forward");
            // Paused, Forward and Rewind move exactly 6000 ms each way from the paused position.
            Assert.Equal(paused + 6000f, TimeMs, 1);
            Click("Rewind");
            Assert.Equal(paused, TimeMs, 1);
            Click("PausePlay");
            Assert.Equal("PAUSE", Booth.txtPausePlay.text);
            Click("Next");
            Assert.Equal(1, Count("video-skip"));
        }

        [Fact]
        public void AVRAdItemLoadsTheExperienceAdThenTheMenu()
        {
            ToMenu();
            BoothManager.OpenBooth(7);

            // Channel 7's item is a VR ad: the booth loads, then the menu follows within 3 s, with
            // one experience-ad log and no video start or error.
            RunUntilScene("booth", 5f);
            RunUntilScene("menu", 3f);
            Assert.Equal(1, Count("Ads: experience ad (Normal) shown before menu"));
            Assert.Equal(0, Count("video-started") + Count("video loading error"));
        }

        [Fact]
        public void InVRTheBoothFreesTheHorizontalAxisAndBackLeadsToExitVR()
        {
            ToMenu();
            // The second argument opens the booth in VR; VR must be on and the head tracking must
            // no longer lock the horizontal axis.
            BoothManager.OpenBooth(1, true);
            UntilStarted(1);
            Assert.True(CxApi.VR.IsVREnabled());
            Assert.False(Object.FindObjectOfType<NoGyroHeadTracking>().lockHorizontalAxis);

            Engine.PressKey(KeyCode.Escape);
            Engine.Run(0.5f);
            // In VR, Back goes through exit-vr, which turns VR off before the menu.
            Assert.Equal("exit-vr", ActiveScene);
            RunUntilScene("menu", 5f);
            Assert.False(CxApi.VR.IsVREnabled());
        }
    }
}
