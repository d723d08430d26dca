/*
 * Fetches an image on the owner's coroutine and decodes it into a Texture2D, calling onSuccess or,
 * once the retries run out, onError. The download stops with the coroutine, so neither callback
 * runs if the owner is disabled or destroyed first.
 */
using System;
using System.Collections;
using Evmera.Extensions;
using Evmera.PlatformSpecific;
using UnityEngine;
using UnityEngine.Networking;

namespace Evmera.Communication
{
    /// <summary>
    /// Downloads an image on the owner's coroutines, retrying after a failed attempt.
    /// </summary>
    internal static class TextureRequest
    {
        /// <summary>
        /// onError runs once, after the last of 1 + retries attempts has failed.
        /// </summary>
        public static void Get(string url, MonoBehaviour owner, Action<Texture2D> onSuccess, Action onError, int retries)
        {
            owner.StartCoroutine(Download(url, onSuccess, onError, retries));
        }

        private static IEnumerator Download(string url, Action<Texture2D> onSuccess, Action onError, int retries)
        {
            while (true)
            {
                // A fresh request each attempt, since a sent UnityWebRequest cannot be sent again.
                UnityWebRequest request = UnityWebRequest.Get(url);
                yield return PlatformBridge<IWebRequest>.Instance.Send(request);

                if (!request.IsError())
                {
                    Texture2D texture = new Texture2D(2, 2);
                    // LoadImage resizes the 2 by 2 texture to the image; bytes it cannot decode
                    // count as a failed attempt.
                    if (texture.LoadImage(request.downloadHandler.data))
                    {
                        onSuccess.Invoke(texture);
                        yield break;
                    }
                }
                // With retries 2, failures leave 1, then 0, and the third failure calls onError.
                if (retries-- <= 0)
                {
                    onError.Invoke();
                    yield break;
                }
                yield return new WaitForSeconds(Constants.CommunicationManager.REQUEST_RETRY_IN_SECONDS);
            }
        }
    }
}
