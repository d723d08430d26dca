using System;
using UnityEngine;

/// <summary>
/// Reports when the main camera starts and stops looking at the cube: the first gaze's time and
/// each gaze's length, in milliseconds.
/// </summary>
public class AdViewDetection : MonoBehaviour {

    private BellemexEventSystem events;
    private bool gazing;
    private float gazeStart;
    private long firstGazeTime = -1;

    void Awake() {
        events = GetComponent<BellemexEventSystem>();
    }

    void Update() {
        if (IsLookedAt(transform) == gazing)
            return;
        gazing = !gazing;
        if (gazing) {
            gazeStart = Time.time;
            if (firstGazeTime < 0)
                firstGazeTime = (long)(gazeStart * 1000f);
            events.NotifyGazeStarted(firstGazeTime);
        } else {
            events.NotifyGazeExit((long)((Time.time - gazeStart) * 1000f));
        }
    }

    /// <summary>
    /// True when the main camera's view axis passes in front of it within half its larger width
    /// or height of its centre.
    /// </summary>
    public static bool IsLookedAt(Transform target) {
        Camera cam = Camera.main;
        if (cam == null)
            return false;
        Vector3 forward = cam.transform.forward;
        Vector3 toTarget = target.position - cam.transform.position;
        float along = Vector3.Dot(toTarget, forward);
        Vector3 scale = target.lossyScale;
        return along > 0f && (toTarget - forward * along).magnitude <= 0.5f * Mathf.Max(scale.x, scale.y);
    }
}

/// <summary>
/// Raises OnGazeFinished once the main camera has rested on it for gazeTime seconds; looking away
/// starts the count again.
/// </summary>
public class GazeButton : MonoBehaviour {

    public float gazeTime = 2f;
    public event Action OnGazeFinished;

    private float gazed;

    void Update() {
        if (!AdViewDetection.IsLookedAt(transform)) {
            gazed = 0f;
            return;
        }
        if (gazed >= gazeTime)
            return;
        gazed += Time.deltaTime;
        if (gazed >= gazeTime && OnGazeFinished != null)
            OnGazeFinished();
    }
}
