/*
 * Writes a debug log line for six BellemexEventSystem events, skip, reward, gaze enter, gaze exit,
 * video start and ad loaded, by attaching handlers in Start. The numeric arguments the handlers
 * receive are ignored, and the other events have no handler here.
 */
using UnityEngine;

public class CallbackTest : MonoBehaviour {
    /// <summary>
    /// Must be assigned before Start runs, since Start subscribes to it directly; the handlers are
    /// never detached.
    /// </summary>
    public BellemexEventSystem myCube;

	// Use this for initialization
	void Start () {
        myCube.OnSkipClicked += SkipCallback;
        myCube.OnRewardFinished += RewardCallback;
        myCube.OnCubeGazeEnter += GazeEnterCallback;
        myCube.OnCubeGazeExit += GazeExitCallback;
        myCube.OnVideoStart += VideoStartCallback;
        myCube.OnAdLoaded += AdLoadedCallback;
    }
	
	// Update is called once per frame
	void Update () {
		
	}

    void AdLoadedCallback() {
        Debug.Log("Callback: Ad loaded");
    }

    /// <summary>
    /// Receives the value passed to NotifySkipClicked, whatever its parameter name says.
    /// </summary>
    void SkipCallback(long firstInstallTime) {
        Debug.Log("Callback: Skip clicked");
    }

    void RewardCallback() {
        Debug.Log("Callback: Reward user");
    }

    void GazeEnterCallback(long firstGazeTime) {
        Debug.Log("Callback: Gaze started");
    }

    void GazeExitCallback(long gazeTime) {
        Debug.Log("Callback: Gaze ended");
    }
    
    void VideoStartCallback() {
        Debug.Log("Callback: Video started");
    }
}
