using UnityEngine;

namespace Evmera
{
	public static partial class Constants
	{
		public static class Settings
		{
			public const string GET_SETTINGS_DATA_PATH = "Data/Settings";

			// used for temporary saving and editing fields from Editor. 
			public const string CREATE_SETTINGS_DATA_PATH = "Assets/evmera/Resources/Data/Settings.asset";
		}
	}
}
