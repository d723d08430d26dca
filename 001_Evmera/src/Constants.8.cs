/*
 * The URI scheme the web view watches for events, and the texture path template and close-button
 * name for the iOS web view.
 */
using UnityEngine;

namespace Evmera
{
    public static partial class Constants
    {
        public static class WebViewController
        {
            public const string WEB_VIEW_URI_EVENT_SCHEME = "soltetra://";
        }

		public static class iOSWebViewBehavior
		{
			public const string TEXTURES_FOLDER_PATH = "Textures/{0}";
			public const string CLOSE_BUTTON_NAME = "closeButton";
		}

	}

}
