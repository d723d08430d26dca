/*
 * Sends requests with SendWebRequest, whose operation a coroutine can yield on, and treats network
 * failures and HTTP error codes alike as errors.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Evmera.PlatformSpecific
{
    /// <summary>
    /// IWebRequest for Unity 2017.2 and later.
    /// </summary>
    internal sealed class WebRequest : IWebRequest
    {
        public AsyncOperation Send(UnityWebRequest request)
        {
            return request.SendWebRequest();
        }

        public bool IsError(UnityWebRequest request)
        {
            return request.isNetworkError || request.isHttpError;
        }
    }
}
