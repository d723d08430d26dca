using Evmera.PlatformSpecific;
using UnityEngine.Networking;
using Evmera.Communication.Models;

namespace Evmera.Extensions
{
    /// <summary>
    ///     Class contains methods extensions of framework classes
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        ///     Method checks for errors when sending HTTP requests
        /// </summary>
        /// <returns>True if erros occured False otherwise</returns>
        public static bool IsError(this UnityWebRequest request)
        {
            // The error check is delegated to the platform bridge, so the rule for what counts as
            // an error lives in the IWebRequest implementation.
            return PlatformBridge<IWebRequest>.Instance.IsError(request);
        }
    }
}
