namespace Evmera
{
    /// <summary>
    /// The application platform chosen in the settings data.
    /// </summary>
    internal static class Mode
    {
        public static SDKMode mode
        {
            get { return SettingsData.Instance.mode; }
        }
    }
}
