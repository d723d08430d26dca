namespace LORDAVIO.Ads.API
{
    public enum AdState
    {
        NoAd,
        Loading,
        AdReady,
        Unavailable
    }

    public enum LayoutAdType
    {
        CornerAd
    }

    /// <summary>
    /// Cast to CoreX.PrepareExperienceAdMode, so the members match it in order.
    /// </summary>
    public enum AdDisplayMode
    {
        Normal,
        VR,
        Current
    }
}
