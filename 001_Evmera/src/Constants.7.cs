/*
 * Messages logged when compute shaders, VR settings, the application key or the platform mode are
 * unusable or not set.
 */
using UnityEngine;

namespace Evmera
{
	public static partial class Constants
	{
		public static class Warnings
		{
			public const string COMPUTE_SHADERS_SUPPORT = "Your device does not support compute shaders";

			public const string VR_SETTINGS_ENABLED = "VR-settings is not enabled";

			/// <summary>
			/// Logged by GetUrlFromAppKey, with a trailing newline included in the text.
			/// </summary>
			public const string INCORRECT_APP_KEY = "Incorrect application key\n";

			public const string UNDEFINED_SDK_MODE = "Application platform is undefined, please set application platform under Evmera/Settings";
		}
	}
}
