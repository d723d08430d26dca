// The ad cube and the small scene behaviours (jobs 20-21): the rewarded cube in Sample_Scene, the 360
// interstitial, the cube's panel and mode rules, gaze and view control, the menu's ad-cube buttons and
// selection groups, the water.
using System.Collections.Generic;
using Player;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.Hosting;
using UnityEngine.SceneManagement;
using UnityStandardAssets.Water;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Most tests load a scene directly with LoadFirstScene; only the ones about the menu go
    /// through StartApp.
    /// </summary>
    public class CubeTests : EngineTest
    {
        static T Find<T>() where T : Object { return Object.FindObjectOfType<T>(); }

        [Fact]
        public void TheMenusTestButtonOpensTheRewardedCubeWhichStartsByItselfAndCallbackTestLogsVideoStartAndReward()
        {
            // A 5 s video, so the reward callback comes only after the video has run to its end:
            // it is absent at about 1 s and present by about 6 s.
            MediaPlayer.DurationSeconds = 5f;
            StartApp();
            Assert.True(Engine.Click("Test"));
            RunUntilScene("Sample_Scene", 1f);
            Engine.Run(1f);
            Assert.Contains("Callback: Video started", Logs);
            Assert.DoesNotContain("Callback: Reward user", Logs);
            Engine.Run(5f);
            Assert.Contains("Callback: Reward user", Logs);
        }

        [Fact]
        public void RewardCubeHidesItsFrontUntilStartedAndStartingAnActiveModeDoesNothing()
        {
            Engine.LoadFirstScene("Sample_Scene");
            // The automatic start is turned off, so the cube stays idle until the test enters the
            // mode itself.
            Find<AutoStartRewarded>().enabled = false;
            var cube = Find<CubeManager>();
            var video = Find<VideoCubeMode>();
            int started = 0;
            cube.GetComponent<BellemexEventSystem>().OnVideoStart += () => started++;
            Engine.Step();
            // The front panel's renderer stays hidden until a mode is entered.
            Assert.False(cube.frontPanel.GetComponent<MeshRenderer>().enabled);

            video.Enter();
            Assert.Same(video, cube.cubeMode);
            Assert.True(video.IsActive());
            Assert.True(cube.frontPanel.GetComponent<MeshRenderer>().enabled);
            // The one start counted comes from Enter; StartCubeMode on the already active mode
            // adds no second start.
            cube.StartCubeMode();
            Engine.Run(1f);
            Assert.Equal(1, started);
        }

        [Fact]
        public void VideoModeExitsToTheDefaultTexturesWhichChangeOnlyWhenAllSixPanelsExist()
        {
            MediaPlayer.DurationSeconds = 1f;
            Engine.LoadFirstScene("Sample_Scene");
            var cube = Find<CubeManager>();
            long watched = -1;
            cube.GetComponent<BellemexEventSystem>().OnVideoEnded += ms => watched = ms;
            Engine.Run(3f);
            // With a 1 s video, OnVideoEnded reports 1000 ms watched.
            Assert.Equal(1000, watched);
            Assert.False(Find<VideoCubeMode>().IsActive());
            Texture Tex(GameObject panel) => panel.GetComponent<Renderer>().material.mainTexture;
            Assert.Same(cube.defaultFrontTexture, Tex(cube.frontPanel));
            Assert.Same(cube.defaultFrontTexture, Tex(cube.backPanel));
            Assert.Same(cube.defaultSideTexture, Tex(cube.leftPanel));
            Assert.Same(cube.defaultSideTexture, Tex(cube.rightPanel));
            Assert.Same(cube.defaultTopTexture, Tex(cube.topPanel));
            Assert.Same(cube.defaultTopTexture, Tex(cube.bottomPanel));

            var other = new Texture2D(4, 4);
            GameObject bottom = cube.bottomPanel;
            // With one panel missing, ChangeAllTextures changes nothing, not even the panels that
            // exist; the detached bottom panel keeps its default texture too.
            cube.bottomPanel = null;
            cube.ChangeAllTextures(other, other, other);
            Assert.Same(cube.defaultFrontTexture, Tex(cube.frontPanel));
            Assert.Same(cube.defaultTopTexture, Tex(bottom));
        }

        [Fact]
        public void VideoThatFailsToLoadReportsItAndLeavesTheMode()
        {
            Engine.LoadFirstScene("Sample_Scene");
            // An empty URL makes the load fail: OnAdFailed fires once, no start is logged, and the
            // mode is left.
            Find<VideoCubeMode>().videoURL = "";
            int failed = 0;
            Find<BellemexEventSystem>().OnAdFailed += () => failed++;
            Engine.Run(1f);
            Assert.Equal(1, failed);
            Assert.DoesNotContain("Callback: Video started", Logs);
            Assert.False(Find<VideoCubeMode>().IsActive());
        }

        [Fact]
        public void TurningTheViewWithTheStickEndsTheGazeKeepsTheHorizonLevelAndTheMenuFollows()
        {
            Engine.LoadFirstScene("Sample_Scene");
            Engine.Run(0.5f);
            Assert.Contains("Callback: Gaze started", Logs);
            // Gaze starts by itself within 0.5 s, and no active PlacementGuide exists.
            Assert.Null(GameObject.Find("PlacementGuide"));

            Engine.SetAxis("Horizontal", 1f);
            Engine.SetAxis("Vertical", 1f);
            Engine.Run(3f);
            Assert.Contains("Callback: Gaze ended", Logs);
            Vector3 euler = Find<ViewControllerInput>().transform.localEulerAngles;
            // Full stick on both axes for 3 s turns the view about 30 degrees in yaw and pitch;
            // pitch reads about 330 because Euler angles wrap into 0 to 360. Roll stays at 0.
            Assert.InRange(euler.y, 25f, 35f);
            Assert.InRange(euler.x, 325f, 335f);
            Assert.Equal(0f, euler.z, 3);

            Transform cam = Camera.main.transform;
            Transform menu = Find<AlignVRMenu>().transform;
            Assert.True(Quaternion.Angle(cam.rotation, menu.rotation) < 0.01f);
            // The menu copies the camera's rotation and sits 0.4 units along the camera's up
            // vector from the world origin.
            Assert.True((menu.position - cam.up * 0.4f).magnitude < 0.001f);
        }

        [Fact]
        public void Looking360ButtonSwapsItsTextureKeepsItsHeightNotifiesAndExitsAfterFourSeconds()
        {
            var loaded = new List<string>();
            // Records every scene loaded, so the exit to the menu is seen even if another scene is
            // active when the test checks.
            SceneManager.sceneLoaded += (s, m) => loaded.Add(s.name);
            Engine.LoadFirstScene("interstitial-360");
            var button = Find<ButtonConfig360>();
            var notification = Find<NotificationCubeMode>();
            CubeManager cube = notification.GetComponent<CubeManager>();
            int clicks = 0;
            cube.GetComponent<BellemexEventSystem>().OnGazeClick += () => clicks++;
            Engine.Run(1.9f);
            Assert.True(button.loadingBar.activeSelf);
            // The gaze loading bar is still up at 1.9 s and gone by 2.1 s, so the click comes from
            // about 2 s of gaze.
            Assert.True(Engine.RunUntil(() => !button.loadingBar.activeSelf, 0.2f));
            Assert.Equal(1, clicks);
            Assert.True(notification.IsActive());
            Assert.Same(notification.frontTexture, cube.frontPanel.GetComponent<Renderer>().material.mainTexture);
            Assert.Same(button.buttonTriggeredTexture, button.GetComponent<Renderer>().material.mainTexture);
            // The triggered button keeps its 0.5 height scale.
            Assert.Equal(new Vector3(1f, 0.5f, 1f), button.transform.localScale);

            Engine.Run(3.9f);
            // 3.9 s after the click the scene has not changed; 0.2 s more loads the menu, with no
            // second click counted.
            Assert.Equal("interstitial-360", SceneManager.GetActiveScene().name);
            Engine.Run(0.2f);
            Assert.Equal(1, clicks);
            Assert.Contains("menu", loaded);
        }

        [Fact]
        public void MenuShowsOneAdCubeButtonAtATimeAndSelectGroupSwitchesOnlyItsGroup()
        {
            StartApp();
            var pair = Find<SelectVisibilityHandler>();
            // The field names stand as the component declares them; the close button must be the
            // one called AdCube Close.
            GameObject expand = pair.showWhenUnselected, close = pair.showWhenSelcted;
            Assert.Equal("AdCubeClose", close.name);
            Assert.True(expand.activeSelf && !close.activeSelf);

            Assert.True(Engine.Click("AdCube"));
            Assert.True(!expand.activeSelf && close.activeSelf);
            // A group that does not match leaves this pair's selection alone.
            SelectVisibilityHandler.SelectGroup("other", false);
            Assert.True(close.activeSelf);
            SelectVisibilityHandler.SelectGroup("adcube", false);
            Assert.True(expand.activeSelf && !close.activeSelf);
            // A null group with true selects this pair again.
            SelectVisibilityHandler.SelectGroup(null, true);
            Assert.True(close.activeSelf);
        }

        [Fact]
        public void WaterOffsetsWrapIntoZeroToOneAndDisplaceSwitchesTheGlobalKeywords()
        {
            // The scene extends jungleride and adds a StillWater object whose GerstnerDisplace
            // starts disabled, so loading the scene sets the OFF keyword.
            Engine.RegisterScene("water", () =>
            {
                Scenes.Extend("jungleride", null);
                GameObject still = Build.Object("StillWater");
                still.AddComponent<GerstnerDisplace>().enabled = false;
            });
            Engine.LoadFirstScene("water");
            Assert.True(Shader.IsKeywordEnabled("WATER_VERTEX_DISPLACEMENT_OFF"));
            Material mat = GameObject.Find("River").GetComponent<Renderer>().sharedMaterial;
            mat.SetVector("WaveSpeed", new Vector4(1f, 2f, -1f, 3f));
            mat.SetFloat("_WaveScale", 0.5f);
            // Runs to 30 s of game time; each offset is checked to two decimals, and z, driven by
            // a negative speed, still falls within 0 to 1.
            Engine.Run(30f - Time.time);
            Vector4 offset = mat.GetVector("_WaveOffset");
            Assert.Equal(0.75f, offset.x, 2);
            Assert.Equal(0.5f, offset.y, 2);
            Assert.Equal(0.25f, offset.z, 2);
            Assert.Equal(0.25f, offset.w, 2);

            GameObject.Find("StillWater").GetComponent<GerstnerDisplace>().enabled = true;
            Assert.True(Shader.IsKeywordEnabled("WATER_VERTEX_DISPLACEMENT_ON"));
            Assert.False(Shader.IsKeywordEnabled("WATER_VERTEX_DISPLACEMENT_OFF"));
            // The keywords are global: disabling River's GerstnerDisplace brings back OFF even
            // though StillWater's is enabled, so the last component switched decides.
            GameObject.Find("River").GetComponent<GerstnerDisplace>().enabled = false;
            Assert.True(Shader.IsKeywordEnabled("WATER_VERTEX_DISPLACEMENT_OFF"));
            Assert.False(Shader.IsKeywordEnabled("WATER_VERTEX_DISPLACEMENT_ON"));
        }
    }
}
