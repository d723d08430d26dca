// Stand-in for Unity's XR device settings (UnityEngine.XR). Plain: no headset is attached; the VR
// state and the device model are settable by the host and cleared on engine reset.
namespace UnityEngine.XR
{
    public static class XRSettings
    {
        static XRSettings() { Hosting.Engine.Resetting += () => { enabled = false; XRDevice.model = ""; }; }

        public static bool enabled { get; set; }
    }

    public static class XRDevice
    {
        public static string model { get; set; } = "";
    }
}
