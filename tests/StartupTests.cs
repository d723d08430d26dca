// Jobs 1-4: start-up, the main menu, the VR channel grid and the exit and update screens, through the
// Player's scenes as the app joins them.
using System;
using System.Linq;
using System.Reflection;
using CoreX;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

namespace Tests
{
    public class StartupTests : EngineTest
    {
        public StartupTests()
        {
            // The static expand state would otherwise carry over from a test that pressed
            // ExpandMore.
            typeof(MainMenuManager).GetField("expanded", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
        }

        static string[] MenuRows()
        {
            // Menu rows are the active children of the object named List, minus the expand button;
            // each row is named by its channel index.
            return Engine.LiveObjects().Where(g => g.activeInHierarchy && g.transform.parent != null && g.transform.parent.name == "List" && g.name != "ExpandMore")
                .Select(g => g.name).ToArray();
        }

        [Fact]
        public void StartUpReachesTheMenuListingTheUnlockedChannels()
        {
            StartApp();

            // Nine channels are loaded and, on a first run, five are unlocked.
            Assert.Equal(9, FetchContent.channels.Count);
            Assert.Equal(5, FetchContent.unlockedVideos);
            // Channel 2 is a ride scene, 3 an action that doesn't count, 7 and 8 are past the five unlocked.
            Assert.Equal(new[] { "0", "1", "3", "4", "5", "6" }, MenuRows());
            Assert.Equal("PLAY NOW", GameObject.Find("3/Action/Text").GetComponent<UnityEngine.UI.Text>().text);
            Assert.NotNull(GameObject.Find("0/Tile/@new@"));
            Assert.Null(GameObject.Find("0/Tile/@updated@"));
            Assert.NotNull(GameObject.Find("1/Tile/@updated@"));
            Assert.Equal("v2.4.0", GameObject.Find("Version").GetComponent<UnityEngine.UI.Text>().text);
            // Start-up also schedules a notification one day (86400 s) ahead.
            Assert.Contains("Notification 1 in 86400 s: NEW RIDE AVAILABLE - A new Rollercoaster Ride is available for you!", Logs);
        }

        [Fact]
        public void EveryRunOfFetchContentStartsTheChannelsAndUnlocksAfresh()
        {
            StartApp();
            // Running fetch-content again rebuilds the channel list and the unlocks instead of
            // adding to them.
            Engine.LoadFirstScene("fetch-content");
            RunUntilScene("menu");

            Assert.Equal(9, FetchContent.channels.Count);
            Assert.Equal(5, FetchContent.unlockedVideos);
        }

        [Fact]
        public void UnlocksGrowWithTheDaysSinceTheFirstRun()
        {
            // The tmday keys hold DateTime.ToBinary values: the day-1 and day-7 marks in the past
            // count as reached, the day-28 mark in the future does not, and together the two
            // reached marks raise the unlocks to nine.
            string past = DateTime.Now.AddDays(-1).ToBinary().ToString();
            PlayerPrefs.SetString("tmday1", past);
            PlayerPrefs.SetString("tmday7", past);
            PlayerPrefs.SetString("tmday28", DateTime.Now.AddDays(20).ToBinary().ToString());
            StartApp();
            Assert.Equal(9, FetchContent.unlockedVideos);
            Assert.Equal(new[] { "0", "1", "3", "4", "5", "6", "7", "8" }, MenuRows());
        }

        [Fact]
        public void MoreChannelsOffShowsOnlyBrandChannelsAndExpandRevealsTheRest()
        {
            // With morechannels off, only the brand channel 4 is listed and there is no expand
            // button.
            SetVariable("morechannels", "off");
            StartApp();
            Assert.Equal(new[] { "4" }, MenuRows());
            Assert.Null(GameObject.Find("ExpandMore"));

            SetVariable("morechannels", "expand");
            Engine.LoadFirstScene("menu");
            Engine.Step();
            Assert.Equal(new[] { "4" }, MenuRows());
            // In expand mode the ExpandMore button is the last child of List, after the rows
            // shown.
            Assert.Equal("ExpandMore", GameObject.Find("List").transform.GetChild(GameObject.Find("List").transform.childCount - 1).name);

            Assert.True(Engine.Click("ExpandMore"));
            // A short run lets the rows revealed by ExpandMore appear.
            Engine.Run(0.2f);
            Assert.Equal(new[] { "0", "1", "3", "4", "5", "6" }, MenuRows());
        }

        [Fact]
        public void RowsRouteByTheChannelIndexTheirNameCarries()
        {
            StartApp();

            Assert.True(Engine.Click("3"));
            Engine.Run(0.2f);
            // An action row opens its store page once and logs the click, without selecting a
            // channel.
            Assert.Equal("https://play.google.com/store/apps/details?id=com.example.vrracer", Engine.OpenedUrls.Single());
            Assert.Contains("Analytics: action-click slot=3, channel-name=VR Racer", Logs);

            Assert.True(Engine.Click("5"));
            Engine.Run(0.2f);
            Assert.Contains("Analytics: select-channel channel=5, channel-name=Space Walk, fromvr=false", Logs);
            // Selecting a channel leads toward the booth; either scene may be active by then.
            Assert.Contains(ActiveScene, new[] { "load-booth", "booth" });
        }

        [Fact]
        public void AnIconThatFailedToDownloadIsFetchedAgainWhenTheMenuOpensAgain()
        {
            using (var server = new MenuExtrasTests.SettingsServer())
            {
                StartApp();
                // The first icon request fails because the server has nothing valid to send yet.
                FetchContent.channels[0].icon = server.Url + "icon.gif";
                Engine.LoadFirstScene("menu");
                Engine.Run(1f);
                Sprite failed = UnityEngine.Object.FindObjectOfType<SpriteLoader>().GetComponent<UnityEngine.UI.Image>().sprite;

                // The second menu load must request the icon again, making two requests, and
                // replace the sprite left by the failure.
                server.Xml = "GIF89a\u0040\0\u0020\0" + new string(' ', 14);
                Engine.LoadFirstScene("menu");
                Engine.Run(1f);
                Assert.Equal(2, server.Requests.Count);
                Assert.NotSame(failed, UnityEngine.Object.FindObjectOfType<SpriteLoader>().GetComponent<UnityEngine.UI.Image>().sprite);
            }
        }

        [Fact]
        public void EscapeLeadsToTheExitMenuWhoseButtonsReturnOrQuit()
        {
            StartApp();
            Engine.PressKey(KeyCode.Escape);
            RunUntilScene("exit-menu", 1f);

            Assert.True(Engine.Click("Cancel"));
            RunUntilScene("menu", 1f);
            Engine.Step();
            Engine.PressKey(KeyCode.Escape);
            RunUntilScene("exit-menu", 1f);
            Engine.Step();

            Assert.True(Engine.Click("Exit"));
            // Exit asks the engine to quit and logs the choice.
            Assert.True(Engine.QuitRequested);
            Assert.Contains("Analytics: exit-menu-quit", Logs);
        }

        [Fact]
        public void InVRTheGridFillsBothRowsAndBackLeavesVRForTheMenu()
        {
            Engine.LoadFirstScene("fetch-content");
            // With VR on during fetch-content, start-up goes to the VR channel grid instead of the
            // menu.
            CxApi.VR.EnableVR(true);
            RunUntilScene("channels-vr");
            Engine.Step();

            string[] row1 = GameObject.Find("Row1").GetComponentsInChildren<UnityEngine.UI.Button>().Select(b => b.name).ToArray();
            string[] row2 = GameObject.Find("Row2").GetComponentsInChildren<UnityEngine.UI.Button>().Select(b => b.name).ToArray();
            // The grid includes channels 2, 7 and 8, which the menu leaves out, but not the action
            // channel 3.
            Assert.Equal(new[] { "0", "1", "2" }, row1);
            Assert.Equal(new[] { "4", "5", "6", "7", "8" }, row2);
            Assert.Equal("Ocean Dive", GameObject.Find("8/Title").GetComponent<UnityEngine.UI.Text>().text);

            Engine.PressKey(KeyCode.Escape);
            RunUntilScene("exit-vr", 1f);
            // Leaving goes through exit-vr, which turns VR off before the menu loads.
            Assert.True(Engine.RunUntil(() => !CxApi.VR.IsVREnabled(), 0.5f));
            RunUntilScene("menu", 3f);
        }

        [Fact]
        public void TheUpdateScreenShowsTheRequiredOrRecommendedPrompt()
        {
            Engine.LoadFirstScene("fetch-content");
            UpdateAppManager.OpenUpdateManager(true, "https://play.google.com/store/apps/details?id=com.example.vrcoaster");
            RunUntilScene("update-app", 1f);
            Engine.Step();
            // A required update hides the Recommended prompt, and Update opens the link passed in.
            Assert.Null(GameObject.Find("Recommended"));
            Assert.True(Engine.Click("Update"));
            Assert.Equal("https://play.google.com/store/apps/details?id=com.example.vrcoaster", Engine.OpenedUrls.Single());

            // A recommended update with an empty link hides the Required prompt instead, and Skip
            // returns to the menu.
            UpdateAppManager.OpenUpdateManager(false, "");
            Engine.Step();
            Engine.Step();
            Assert.Null(GameObject.Find("Required"));
            Assert.True(Engine.Click("Skip"));
            RunUntilScene("menu", 1f);
        }
    }
}
