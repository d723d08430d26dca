using RenderHeads.Media.AVProVideo;
using UnityEngine;

/// <summary>
/// A behaviour of the ad cube; CubeManager enters it when started and exits it on ExitCubeMode.
/// </summary>
public interface ICubeMode {
    bool IsActive();
    void Enter();
    void Exit();
}

/// <summary>
/// Sits on a parent of the cube; a reward cube hides its front until a mode starts.
/// </summary>
public class CubeSettings : MonoBehaviour {
    public bool isReward;
}

/// <summary>
/// What the cube's modes share: they live on the cube beside its CubeManager and
/// BellemexEventSystem, and know whether they are entered.
/// </summary>
public abstract class CubeModeBase : MonoBehaviour {

    protected CubeManager cube;
    protected BellemexEventSystem events;
    protected bool active;

    void Awake() {
        cube = GetComponent<CubeManager>();
        events = GetComponent<BellemexEventSystem>();
    }

    public bool IsActive() {
        return active;
    }
}

/// <summary>
/// Plays the ad video on the cube and reports load, start, end and, on a reward cube, the reward.
/// Lives on the cube beside its CubeManager and BellemexEventSystem.
/// </summary>
public class VideoCubeMode : CubeModeBase, ICubeMode {

    public MediaPlayer videoPlayer;
    public string videoURL;

    public void Enter() {
        // Entered from outside (AutoStartRewarded): become the cube's mode and start through the
        // cube, which enters again and shows the front panel.
        if (cube.cubeMode != (ICubeMode)this) {
            cube.ExitCubeMode();
            cube.setCubeMode(this);
            cube.StartCubeMode();
            return;
        }
        active = true;
        videoPlayer.Events.AddListener(OnVideoEvent);
        videoPlayer.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL, videoURL);
    }

    public void Exit() {
        active = false;
        videoPlayer.Events.RemoveListener(OnVideoEvent);
        videoPlayer.Control.Pause();
        cube.LoadDefaultCube();
    }

    void OnVideoEvent(MediaPlayer player, MediaPlayerEvent.EventType type, ErrorCode error) {
        switch (type) {
            case MediaPlayerEvent.EventType.ReadyToPlay:
                events.NotifyAdLoaded();
                player.Control.Play();
                events.NotifyVideoStarted();
                break;
            case MediaPlayerEvent.EventType.FinishedPlaying:
                events.NotifyVideoEnded((long)player.Control.GetCurrentTimeMs());
                if (GetComponentInParent<CubeSettings>().isReward)
                    events.NotifyRewardCompleted();
                cube.ExitCubeMode();
                break;
            case MediaPlayerEvent.EventType.Error:
                events.NotifyAdLoadFailed();
                cube.ExitCubeMode();
                break;
        }
    }
}

/// <summary>
/// Shows a notification on the cube: its textures while entered, the defaults again on exit.
/// Notify reports the gaze click and enters this mode on the cube.
/// </summary>
public class NotificationCubeMode : CubeModeBase, ICubeMode {

    public Texture frontTexture;
    public Texture sideTexture;
    public Texture topTexture;

    public void Enter() {
        active = true;
        cube.ChangeAllTextures(frontTexture, sideTexture, topTexture);
    }

    public void Exit() {
        active = false;
        cube.LoadDefaultCube();
    }

    public void Notify() {
        events.NotifyGazeClick();
        if (cube.cubeMode != (ICubeMode)this) {
            cube.ExitCubeMode();
            cube.setCubeMode(this);
        }
        cube.StartCubeMode();
    }
}
