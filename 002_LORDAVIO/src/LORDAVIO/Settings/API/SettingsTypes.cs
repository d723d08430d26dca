namespace LORDAVIO.Settings.API
{
    public enum TargetAppstore
    {
        GooglePlay
    }

    /// <summary>
    /// Mirrors the device types CxApi.Settings.GetDeviceType returns.
    /// </summary>
    public enum DeviceClass
    {
        Unknown,
        Handheld,
        Console,
        Desktop
    }
}
