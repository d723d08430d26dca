using Evmera.PlatformSpecific;

namespace Evmera
{
    /// <summary>
    /// The VR device state, read through the platform's IVRSettings.
    /// </summary>
    internal static class VRSettings
    {
        public static bool enabled
        {
            get { return PlatformBridge<IVRSettings>.Instance.IsEnabled(); }
        }

        public static string model
        {
            get { return PlatformBridge<IVRSettings>.Instance.GetModel(); }
        }
    }
}
