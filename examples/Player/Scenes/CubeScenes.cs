// Scenes of the ad cube and the small behaviours (jobs 20-21): Sample_Scene (the menu's test scene:
// a rewarded video cube that starts by itself, CallbackTest logging its events), interstitial-360
// (a gaze button that notifies the cube and goes on to the menu), the menu's ad-cube button pair and
// the jungle ride's river.
using CoreX;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityStandardAssets.Water;

namespace Player
{
    /// <summary>
    /// The extensions here are bound by Scenes.Extend as Action&lt;Transform&gt;, so each must stay
    /// static and void and take exactly one Transform.
    /// </summary>
    static class CubeScenes
    {
        [Scene("Sample_Scene")]
        static void AdCube()
        {
            // The input component goes on the rig's parent, not on the viewer object itself.
            Build.VRRig().transform.parent.gameObject.AddComponent<ViewControllerInput>();
            Canvas hud = Build.Canvas("VRMenu");
            hud.renderMode = RenderMode.WorldSpace;
            hud.gameObject.AddComponent<AlignVRMenu>();
            Build.Text("Hint", hud.transform, "Look at the cube.");

            // The reward cube comes from Cube with isReward set; the video mode, auto start and
            // callback test are added to its inner Cube object or point at it.
            CubeManager cube = Cube("RewardCube", true);
            var video = cube.gameObject.AddComponent<VideoCubeMode>();
            video.videoPlayer = Build.Add<MediaPlayer>("VideoPlayer");
            video.videoURL = "https://example.com/ads/cube.mp4";
            cube.gameObject.AddComponent<AutoStartRewarded>();
            // CallbackTest gets the event component that Cube added to the same object as the
            // CubeManager.
            Build.Add<CallbackTest>("CallbackTest").myCube = cube.GetComponent<BellemexEventSystem>();
            // The spot marker seen while placing the cube in the editor.
            Build.Add<DisableOnStart>("PlacementGuide", cube.transform.parent).gameObject.AddComponent<MeshRenderer>();
        }

        [Scene("interstitial-360")]
        static void Interstitial360()
        {
            Build.VRRig().transform.parent.gameObject.AddComponent<ViewControllerInput>();
            var config = Build.Add<InterstitialConfig>("Interstitial");
            // Leaving the interstitial goes to the scene named "menu".
            config.nextScene = "menu";
            Build.Text("Prompt", Build.Canvas().transform, "Look at the 360 button to continue.");

            CubeManager cube = Cube("NotificationCube", false);
            // The cube's parent is the root from Cube, which starts at (0, 0, 3); moving the root
            // to (2, -1, 3) shifts the whole cube, panels included.
            cube.transform.parent.position = new Vector3(2f, -1f, 3f);
            var notification = cube.gameObject.AddComponent<NotificationCubeMode>();
            notification.frontTexture = Texture("notification-front", 512, 512);
            notification.sideTexture = Texture("notification-side", 512, 512);
            notification.topTexture = Texture("notification-top", 512, 512);

            // The gaze button is a textured panel under the config's object, 3 units ahead on z
            // and half as tall as it is wide.
            GameObject button = Panel("Button360", config.transform);
            button.transform.localPosition = new Vector3(0f, 0f, 3f);
            button.transform.localScale = new Vector3(1f, 0.5f, 1f);
            button.AddComponent<GazeButton>();
            var press = button.AddComponent<ButtonConfig360>();
            press.config = config;
            // The press handler links the config, the notification mode, a 200 by 100 triggered
            // texture and a LoadingBar child of the button.
            press.notificationManager = notification;
            press.buttonTriggeredTexture = Texture("button360-triggered", 200, 100);
            press.loadingBar = Build.Object("LoadingBar", button.transform);
        }

        /// <summary>The menu's expand and close buttons of the ad cube: one shows at a time.</summary>
        [SceneExtension("menu")]
        static void MenuCubeButtons(Transform canvas)
        {
            // The pair relies on direct children named "AdCubeClose" and "AdCube" already on the
            // menu canvas; if either is missing, Find returns null and .gameObject throws.
            var pair = Build.Object("AdCubeButtons", canvas).AddComponent<SelectVisibilityHandler>();
            pair.group = "adcube";
            pair.showWhenSelcted = canvas.Find("AdCubeClose").gameObject;
            pair.showWhenUnselected = canvas.Find("AdCube").gameObject;
            // Clicking the AdCube button calls Select(true), and clicking AdCubeClose calls
            // Select(false).
            UnityEventTools.AddBoolPersistentListener(pair.showWhenUnselected.GetComponent<Button>().onClick, pair.Select, true);
            UnityEventTools.AddBoolPersistentListener(pair.showWhenSelcted.GetComponent<Button>().onClick, pair.Select, false);
        }

        [SceneExtension("jungleride")]
        static void River(Transform root)
        {
            // The root argument is not used: a null parent puts the river at the scene root.
            GameObject river = Panel("River", null);
            // Panel gives every panel its own new material, so these wave settings change only the
            // river's material.
            river.GetComponent<Renderer>().sharedMaterial.SetVector("WaveSpeed", new Vector4(9f, 4.5f, -8f, -3.5f));
            river.GetComponent<Renderer>().sharedMaterial.SetFloat("_WaveScale", 0.07f);
            river.AddComponent<GerstnerDisplace>();
            river.AddComponent<WaterBasic>();
        }

        /// <summary>A cube under a CubeSettings root, straight ahead of the rig: six textured panels, its events and gaze detection.</summary>
        static CubeManager Cube(string name, bool isReward)
        {
            // The CubeSettings root sits at (0, 0, 3); the inner Cube object holds the manager,
            // the event component and the gaze detection.
            GameObject root = Build.Object(name);
            root.transform.position = new Vector3(0f, 0f, 3f);
            root.AddComponent<CubeSettings>().isReward = isReward;
            GameObject go = Build.Object("Cube", root.transform);
            var cube = go.AddComponent<CubeManager>();
            go.AddComponent<BellemexEventSystem>();
            go.AddComponent<AdViewDetection>();
            // The default textures are blank 512 by 512 textures, told apart only by their names.
            cube.defaultFrontTexture = Texture("cube-front", 512, 512);
            cube.defaultSideTexture = Texture("cube-side", 512, 512);
            cube.defaultTopTexture = Texture("cube-top", 512, 512);
            // The six panels are children of the inner Cube object; each has its own unlit
            // material.
            cube.frontPanel = Panel("Front", go.transform);
            cube.backPanel = Panel("Back", go.transform);
            cube.leftPanel = Panel("Left", go.transform);
            cube.rightPanel = Panel("Right", go.transform);
            cube.topPanel = Panel("Top", go.transform);
            cube.bottomPanel = Panel("Bottom", go.transform);
            return cube;
        }

        static GameObject Panel(string name, Transform parent)
        {
            GameObject panel = Build.Object(name, parent);
            // Each call builds a new material from the "Unlit/Texture" shader, so no two panels
            // share one.
            panel.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/Texture"));
            return panel;
        }

        static Texture2D Texture(string name, int width, int height)
        {
            // Makes a blank texture of the given size whose name is the only thing that tells it
            // apart.
            return new Texture2D(width, height) { name = name };
        }
    }
}
