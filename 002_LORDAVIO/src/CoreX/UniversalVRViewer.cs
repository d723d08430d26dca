using UnityEngine;

namespace CoreX
{
    /// <summary>
    /// The VR camera rig: sits on the camera, below the rig's root, and renders both eyes while VR
    /// mode is on.
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public class UniversalVRViewer : MonoBehaviour
    {
        public bool vrMode { get; private set; }

        public bool reticle { get; set; }

        public void SetVRMode(bool enable)
        {
            vrMode = enable;
            GetComponent<Camera>().stereoTargetEye = enable ? StereoTargetEyeMask.Both : StereoTargetEyeMask.None;
        }
    }

    /// <summary>
    /// Head tracking for devices without a gyroscope; the horizontal axis can be locked.
    /// </summary>
    public class NoGyroHeadTracking : MonoBehaviour
    {
        public bool lockHorizontalAxis = true;
    }
}
