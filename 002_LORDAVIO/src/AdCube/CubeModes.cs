using System;
using UnityEngine;

public interface ICubeMode {
    bool IsActive();
    void Enter();
    void Exit();
}

public class CubeSettings : MonoBehaviour {
    public bool isReward;
}

public class AdViewDetection : MonoBehaviour {
}

public class VideoCubeMode : MonoBehaviour, ICubeMode {
    public bool IsActive() { throw new NotImplementedException(); }
    public void Enter() { throw new NotImplementedException(); }
    public void Exit() { throw new NotImplementedException(); }
}

public class NotificationCubeMode : MonoBehaviour, ICubeMode {
    public bool IsActive() { throw new NotImplementedException(); }
    public void Enter() { throw new NotImplementedException(); }
    public void Exit() { throw new NotImplementedException(); }
    public void Notify() { throw new NotImplementedException(); }
}

public class InterstitialConfig : MonoBehaviour {
    public void ExitInterstitial() { throw new NotImplementedException(); }
}

public class GazeButton : MonoBehaviour {
    public event Action OnGazeFinished;
}
