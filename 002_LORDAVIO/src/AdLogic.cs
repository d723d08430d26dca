/*
 * Static helpers that cache and show ads through CxApi.Ads around scene changes. PreloadStartup
 * warms a regular ad plus normal and VR experience ads. TryShowAdBeforeRide either passes the next
 * scene to an experience ad in VR, or shows an ad for 3D rides and loads the scene itself.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using CoreX;
using GoogleMobileAds.Api;

public class AdLogic
{
    private static BannerView bannerView;

    public static float WAIT_RIDE_PRELOAD = 2.5f;

    public static float PreloadStartup()
    {
        CxApi.Ads.CacheAd();

        CxApi.Ads.PrepareExperienceAd(PrepareExperienceAdMode.Normal);
        CxApi.Ads.PrepareExperienceAd(PrepareExperienceAdMode.VR);

        // A fixed 7.5 is returned whatever the three preload calls did.
        return 7.5f;
    }

    public static void PreloadMenu()
    {
    }

    public static void PreloadDuringRide(bool is3d)
    {
        if (CxApi.VR.IsVREnabled()) {
            CxApi.Ads.PrepareExperienceAd(PrepareExperienceAdMode.Current);
        }
        CxApi.Ads.PrepareExperienceAd(PrepareExperienceAdMode.Normal);
    }

    public static void TryShowAdModeSelection()
    {
        if (CxApi.Ads.CanShowAd()) {
            CxApi.Ads.ShowAd(true);
        }
    }

    public static void TryShowBottomBanner()
    {
    }

    public static void HideBottomBanner()
    {
    }

    public static void TryShowAdBeforeRide(bool is3d, string nextScene)
    {
        if (CxApi.VR.IsVREnabled())
        {
            // In VR this method loads no scene itself; only the scene name goes to the experience
            // ad.
            CxApi.Ads.LoadExperienceAd(nextScene, true);
        }
        else
        {
            if (is3d) {
                CxApi.Ads.ShowAd(true);
            }
            SceneManager.LoadScene(nextScene);
        }
    }

}
