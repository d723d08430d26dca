/*
 * Sends one JSON POST as a coroutine on owner. The model is serialized with LitJson and passed
 * through the platform IWebRequest implementation found by PlatformBridge. A transport error, a
 * body whose errors member is non-null, or an exception thrown before the callback each lead to
 * Retry. Retry waits delayBetweenRetries and resends from the same object with one fewer retry
 * left; with none left it calls errorCallback. On success the body is parsed into W and handed to
 * responseCallback.
 */
using System;
using System.Collections;
using System.Text;
using Evmera.PlatformSpecific;
using Evmera.Extensions;
using Evmera.Communication.Models;
using UnityEngine;
using UnityEngine.Networking;
using LitJson;

namespace Evmera.Communication
{
    /// <summary>
    ///     Class implenets sending requests to Evmera backend
    /// </summary>
    public class Request<T, W>
    {
        public enum RequestType
        {
            POST,
            GET
        }

        public string url { get; private set; }
        public T requestJsonModel { get; private set; }
        public Action<W> responseCallback { get; private set; }
        public Action errorCallback { get; private set; }

        private int retriesCount;
        private float delayBetweenRetries;
        private MonoBehaviour owner;

        /// <summary>
        /// owner must be non-null before SendAsync, because coroutines are started on it.
        /// retriesCount counts resends after the first attempt.
        /// </summary>
        public Request(string url, T requestJsonModel, Action<W> responseCallback, Action errorCallback, MonoBehaviour owner = null, int retriesCount = 0, float delayBetweenRetries = 0.0f)
        {
            this.url = url;
            this.requestJsonModel = requestJsonModel;
            this.responseCallback = responseCallback;
            this.errorCallback = errorCallback;

            this.retriesCount = retriesCount;
            this.delayBetweenRetries = delayBetweenRetries;
            this.owner = owner;
        }

        private UnityWebRequest Get(string url)
        {
            return UnityWebRequest.Get(url);
        }

        /// <summary>
        /// The download handler is needed because the response text is read after sending.
        /// </summary>
        private UnityWebRequest Post(string url, T requestJsonModel)
        {
            string jsonModel = JsonMapper.ToJson(requestJsonModel);
            var request = new UnityWebRequest(url, "POST");

            byte[] jsonAsBytes = Encoding.UTF8.GetBytes(jsonModel);

            request.uploadHandler = new UploadHandlerRaw(jsonAsBytes);
            request.downloadHandler = new DownloadHandlerBuffer();

            request.SetRequestHeader("Content-Type", "application/json");
            request.SetRequestHeader("SDK-version", "v0.3.0b1");
            request.SetRequestHeader("API-version", "0.3");
            return request;
        }        

        /// <summary>
        /// Every call starts a separate coroutine, and Retry reuses this call to resend.
        /// </summary>
        public void SendAsync()
        {
            owner.StartCoroutine(AsyncSending());
        }

        private IEnumerator AsyncSending()
        {
            // A new UnityWebRequest is built on each attempt, because the previous one is disposed
            // in the finally block.
            var request = Post(url, requestJsonModel);

            yield return PlatformBridge<IWebRequest>.Instance.Send(request);            

            bool answered = false;
            try
            {
                if (!request.IsError())
                {
                    // The body is first read as ResponseError, so a successful HTTP call that
                    // carries errors still counts as failed and is retried.
                    ResponseError error = JsonMapper.ToObject<ResponseError>(request.downloadHandler.text);

                    if (error.errors != null)
                    {
                        owner.StartCoroutine(Retry());
                        yield break;
                    }

                    // With no response callback the body is never parsed into W, and success
                    // passes silently.
                    if (responseCallback != null)
                    {
                        W response = JsonMapper.ToObject<W>(request.downloadHandler.text);
                        answered = true;
                        responseCallback.Invoke(response);
                    }
                }
                else
                {
                    owner.StartCoroutine(Retry());
                }
            }
            catch (Exception e)
            {
                Debug.Log("Exception: " + e);

                // An answered request is not sent again when its callback throws.
                if (!answered)
                    owner.StartCoroutine(Retry());
            }
            finally
            {
                // Also runs when yield break leaves the try block after starting a retry.
                request.Dispose();
            }
        }

        /// <summary>
        /// For example, with 3 retries and 30 seconds: failures at attempts 1 to 3 each wait 30
        /// seconds and resend, and a fourth failure finds the count at 0 and calls errorCallback.
        /// </summary>
        public IEnumerator Retry()
        {
            if (retriesCount > 0)
            {
                yield return new WaitForSeconds(delayBetweenRetries);

                retriesCount--;
                SendAsync();
            }
            else if (errorCallback != null)
            {
                errorCallback.Invoke();
            }
        }
    }
}
