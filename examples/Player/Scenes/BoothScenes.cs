// Scenes of the video booth (job 5): load-booth, which loads the booth from the build, and booth.
using LORDAVIO.AssetBundles.Behaviours;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    /// <summary>
    /// Scenes.RegisterAll finds these builders by their Scene attributes and binds each one as an
    /// Action, so they must stay static, void and parameterless.
    /// </summary>
    static class BoothScenes
    {
        [Scene("load-booth")]
        static void LoadBooth()
        {
            Build.Camera();
            Transform canvas = Build.Canvas().transform;
            Build.Text("Loading", canvas, "LOADING...");
            // The loader is aimed at the scene named "booth", which Booth below builds;
            // firstTryLocalScene is switched on.
            var loader = Build.Add<BundleSceneLoader>("BoothLoader");
            loader.sceneName = "booth";
            loader.firstTryLocalScene = true;
            // The progress image is a direct child of the canvas, next to the loading text.
            loader.bindImageProgress = Build.Image("Progress", canvas);
        }

        [Scene("booth")]
        static void Booth()
        {
            // The stand-in device has no head movement: the viewer looks down at the control panel,
            // where the manager shows it (a pitch of 45 to 90 degrees).
            Build.VRRig().transform.localEulerAngles = new Vector3(60f, 0f, 0f);
            // Media player, video source and both players are objects at the scene root.
            Build.Add<MediaPlayer>("MediaPlayer");
            Build.Add<YoutubeVideo>("YoutubeVideo");
            // Two BoothPlayer objects: Surround360 is marked as the default, while Plane360 keeps
            // the default flag unset but has its player type changed to Plane360.
            Build.Add<BoothPlayer>("Surround360").isDefault = true;
            Build.Add<BoothPlayer>("Plane360").playerType = ContentInfo.PlayerType.Plane360;

            Transform canvas = Build.Canvas().transform;
            var booth = Build.Add<BoothManager>("Booth");
            // The manager's root fields take GameObjects, so each Text is turned into its object.
            booth.rootLoading = Build.Text("Loading", canvas, "LOADING...").gameObject;
            booth.rootMessage = Build.UI("Message", canvas);
            // The message's text is a child of Message and is not stored in any manager field.
            Build.Text("Text", booth.rootMessage.transform);
            booth.rootControlsTips = Build.Text("Tips", canvas, "LOOK DOWN FOR THE CONTROLS").gameObject;
            booth.rootBackButton = Build.UI("BackButton", canvas);

            Transform controls = Build.UI("Controls", canvas).transform;
            booth.rootControls = controls.gameObject;
            // The pause/play button holds its label, which starts as "PAUSE", and both the pause
            // and play images as children.
            Button pausePlay = Build.Button("PausePlay", controls, booth.ClickPausePlay);
            booth.txtPausePlay = Build.Text("Text", pausePlay.transform, "PAUSE");
            booth.imgPause = Build.Image("Pause", pausePlay.transform);
            booth.imgPlay = Build.Image("Play", pausePlay.transform);
            Build.Button("Rewind", controls, booth.ClickRewind, "REWIND");
            Build.Button("Forward", controls, booth.ClickForward, "FORWARD");
            Build.Button("Next", controls, booth.ClickNext, "NEXT");
            Build.Button("Channels", controls, booth.ClickChannels, "CHANNELS");
            booth.addFavButton = Build.Button("AddFav", controls, booth.ClickAddFav, "ADD FAVORITE").gameObject;
            // The seek bar image sits inside the controls group, while the fade image below sits
            // directly on the canvas.
            booth.imgSeedBar = Build.Image("SeekBar", controls);
            booth.imgFade = Build.Image("Fade", canvas);
        }
    }
}
