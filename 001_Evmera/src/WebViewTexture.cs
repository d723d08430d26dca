/*
 * Base class for a web view rendered into a Texture2D, with a factory that picks the Android or
 * iOS subclass by runtime platform and returns EmptyWebViewTexture on every other platform.
 */
using UnityEngine;

namespace Evmera
{
    internal abstract class WebViewTexture
    {
        #region Properties

        protected string id { get; private set; }

        protected string gameObjectName { get; private set; }

        protected int width { get; private set; }

        protected int height { get; private set; }

        protected string eventId { get; private set; }

        /// <summary>
        /// Readable by anyone; only subclasses assign it.
        /// </summary>
        public Texture2D texture { get; protected set; }

        #endregion

        #region Constructor

        public WebViewTexture(string id, string gameObjectName, int width, int height)
        {
            this.id = id;
            this.gameObjectName = gameObjectName;
            this.width = width;
            this.height = height;
        }
        #endregion

        #region Interface

        /// <summary>
        /// Subclasses define how the view is updated, drawn into texture and released.
        /// </summary>
        public abstract void Update();
        public abstract void Render();
        public abstract void Destroy();
        /// <summary>
        /// The base only stores eventId, so an override that needs eventId has to call the base
        /// method.
        /// </summary>
        public virtual void LoadHTML(string data, string eventId)
        {
            this.eventId = eventId;
        }
        #endregion

        /// <summary>
        /// The id, object name and size are passed to the platform subclasses, but
        /// EmptyWebViewTexture is built with no arguments.
        /// </summary>
        public static WebViewTexture Create(string id, string gameObjectName, int width, int height)
        {
            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                    return new AndroidWebViewTexture(id, gameObjectName, width, height);
                case RuntimePlatform.IPhonePlayer:
                    return new IOSWebViewTexture(id, gameObjectName, width, height);
                default:
                    return new EmptyWebViewTexture();
            }
        }
    }
}
