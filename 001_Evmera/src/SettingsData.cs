using UnityEngine;

namespace Evmera
{
    /// <summary>
    /// The SDK's settings asset, loaded from Resources "Data/Settings".
    /// </summary>
    internal sealed class SettingsData : ScriptableObject
    {
        public SDKMode mode;

        public Environment environment;

        public string releaseApplicationKey;

        public string sandboxApplicationKey;

        public static SettingsData Instance
        {
            get { return Resources.Load<SettingsData>(Constants.Settings.GET_SETTINGS_DATA_PATH); }
        }

        /// <summary>
        /// The key of the environment whose host HOST_ADDRESS_TEMPLATE picks: sandbox in the Editor
        /// and for any environment but RELEASE.
        /// </summary>
        public string applicationKey
        {
            get
            {
                if (!Application.isEditor && environment == Environment.RELEASE)
                {
                    return releaseApplicationKey;
                }
                return sandboxApplicationKey;
            }
        }
    }
}
