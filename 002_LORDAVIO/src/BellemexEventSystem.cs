/*
 * Relays ad and cube interaction events from whichever component calls a Notify method to every
 * handler attached to the matching public event. Each Notify method raises exactly one event and
 * passes its arguments through unchanged, so the meaning and units of the long values are set by
 * the caller. Listeners such as CallbackTest subscribe in their own Start, so an event raised
 * before a listener subscribes is not delivered to it. When no handler is attached, a Notify call
 * does nothing.
 */
using UnityEngine;

public class BellemexEventSystem : MonoBehaviour {

    // Declaration of Delegate to encapsulate methods.
    public delegate void RewardAction();
    /// <summary>
    /// The time value reaches handlers exactly as given to NotifySkipClicked; this class never
    /// computes or checks it.
    /// </summary>
    public delegate void SkipAction(long firstSkipTime);
    public delegate void GazeEnterAction(long firstGazeTime);
    public delegate void GazeExitAction(long gazeTime);
    public delegate void VideoAction();
    /// <summary>
    /// Argument order is position first, then first install time, matching NotifyInstallClick.
    /// </summary>
    public delegate void InstallAction(long currentPosition, long firstInstallTime);
    public delegate void VideoEndedAction(long watchTime);
    public delegate void AdLoadedAction();
    public delegate void AdLoadFailedAction();
    public delegate void GazeClickAction();
    public delegate void PanoAdLoadedAction(string URL);
    public delegate void VideoAutoCloseAction();

    // Declare the delegate instance to associate the delegate with a specific method of the derived class
    public event RewardAction OnRewardFinished;
    public event AdLoadedAction OnAdLoaded;
    public event PanoAdLoadedAction OnPanoAdLoaded;
    public event AdLoadFailedAction OnAdFailed;
    public event SkipAction OnSkipClicked;
    public event GazeEnterAction OnCubeGazeEnter;
    public event GazeExitAction OnCubeGazeExit;
    public event VideoAction OnVideoStart;
    public event GazeClickAction OnGazeClick;
    public event VideoAutoCloseAction OnVideoAutoClose;
    public event InstallAction OnInstall;
    public event VideoEndedAction OnVideoEnded;

    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
    }

    /// <summary>
    /// The null check is needed because raising an event with no subscribers would throw a
    /// NullReferenceException; every Notify method below repeats this guard.
    /// </summary>
    public void NotifyAdLoaded() {
        if (OnAdLoaded != null)
            OnAdLoaded();
    }

    /// <summary>
    /// The URL is forwarded as given, with no checks, so a null or empty string reaches handlers
    /// unchanged.
    /// </summary>
    public void NotifyPanoAdLoaded(string URL) {
        if (OnPanoAdLoaded != null)
            OnPanoAdLoaded(URL);
    }

    public void NotifyVideoAutoClose() {
        if (OnVideoAutoClose != null)
            OnVideoAutoClose(); 
    }

    public void NotifyGazeClick() {
        if (OnGazeClick != null)
            OnGazeClick();
    }

    public void NotifyRewardCompleted() {
        if (OnRewardFinished != null)
            OnRewardFinished();
    }

    public void NotifyGazeStarted(long firstGazeTime) {
        if (OnCubeGazeEnter != null)
            OnCubeGazeEnter(firstGazeTime);
    }

    public void NotifyVideoStarted() {
        if (OnVideoStart != null)
            OnVideoStart();
    }

    public void NotifyGazeExit(long gazeTime) {
        if (OnCubeGazeExit != null)
            OnCubeGazeExit(gazeTime);
    }

    public void NotifySkipClicked(long firstSkipTime) {
        if (OnSkipClicked != null)
            OnSkipClicked(firstSkipTime);
    }

    /// <summary>
    /// Both values are forwarded in the same order they arrive, so callers must pass position
    /// before first install time.
    /// </summary>
    public void NotifyInstallClick(long currentPosition, long firstInstallTime) {
        if (OnInstall != null)
            OnInstall(currentPosition, firstInstallTime);
    }

    public void NotifyVideoEnded(long watchTime) {
        if (OnVideoEnded != null)
            OnVideoEnded(watchTime);
    }
    
    /// <summary>
    /// Raises OnAdFailed with no arguments, so handlers get no detail about why the load failed.
    /// </summary>
    public void NotifyAdLoadFailed() {
        if (OnAdFailed != null)
            OnAdFailed();
    }
}
