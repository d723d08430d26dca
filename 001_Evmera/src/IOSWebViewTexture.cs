/*
 * Drives a native web view through the iOS plugin bridge by an opaque handle. The constructor
 * creates the view and wraps its texture pointer in an external BGRA32 Texture2D; LoadHTML and
 * Update pass the handle on, Render re-reads the pointer each frame, and Destroy frees the view.
 */
using System;
using Evmera.PlatformSpecific;
using UnityEngine;

namespace Evmera
{
    /// <summary>
    /// Renders HTML through the iOS plugin's native web view texture.
    /// </summary>
    internal sealed class IOSWebViewTexture : WebViewTexture
    {
        /// <summary>
        /// Handle returned by the bridge's Create; every bridge call takes it, and Destroy sets it
        /// to IntPtr.Zero.
        /// </summary>
        private IntPtr instance;

        public IOSWebViewTexture(string id, string gameObjectName, int width, int height)
            : base(id, gameObjectName, width, height)
        {
            instance = PlatformBridge<IIOSWebViewTexture>.Instance.Create(width, height, gameObjectName);
            texture = Texture2D.CreateExternalTexture(width, height, TextureFormat.BGRA32, false, false,
                PlatformBridge<IIOSWebViewTexture>.Instance.GetTexturePointer(instance));
        }

        public override void LoadHTML(string data, string eventId)
        {
            base.LoadHTML(data, eventId);
            PlatformBridge<IIOSWebViewTexture>.Instance.LoadHTML(instance, data);
        }

        public override void Update()
        {
            PlatformBridge<IIOSWebViewTexture>.Instance.UpdateTexture(instance, eventId);
        }

        public override void Render()
        {
            // The pointer is fetched again each frame rather than kept from the constructor.
            texture.UpdateExternalTexture(PlatformBridge<IIOSWebViewTexture>.Instance.GetTexturePointer(instance));
        }

        public override void Destroy()
        {
            PlatformBridge<IIOSWebViewTexture>.Instance.Destroy(instance);
            instance = IntPtr.Zero;
        }
    }
}
