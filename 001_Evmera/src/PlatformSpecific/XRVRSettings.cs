/*
 * Reports through UnityEngine.XR whether XR is enabled and the model name of the connected device.
 */
using UnityEngine.XR;

namespace Evmera.PlatformSpecific
{
    /// <summary>
    /// IVRSettings for Unity 2017.2 and later.
    /// </summary>
    internal sealed class XRVRSettings : IVRSettings
    {
        public bool IsEnabled()
        {
            return XRSettings.enabled;
        }

        public string GetModel()
        {
            return XRDevice.model;
        }
    }
}
