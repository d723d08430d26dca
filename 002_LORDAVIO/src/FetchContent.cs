/*
 * Startup loader. It waits for the startup-ad preload time, logs the session and reads the channel
 * list from an XML text resource into the static channels list. It then computes unlockedVideos
 * from deadlines kept in PlayerPrefs and checks for an app update before moving on to the update
 * screen, "channels-vr" or "menu". An exception anywhere in that synchronous chain sets errorCode
 * "-10" and loads "fetch-failed".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;
using CoreX;
using LORDAVIO.AppUpdates.API;

public class FetchContent : MonoBehaviour {

	public static Dictionary<string, string> settings       = new Dictionary<string, string>();
	/// <summary>
	/// Filled in file order by DownloadCinemaData; ChannelsVRManager indexes it by slot position.
	/// </summary>
	public static List<ChannelInfo> channels                = new List<ChannelInfo>();

    public static int unlockedVideos = 5;

    private static float lastUpdate;
    private static float updateAt;
    /// <summary>
    /// 86400 seconds: the first notification delay, the tmday1 offset and the update interval.
    /// </summary>
    private const float TIME1 = 1f * 60f * 60f * 24f;    // 1 day

    public static string errorCode;

	// Use this for initialization
	IEnumerator Start () {
		Screen.orientation              = ScreenOrientation.LandscapeLeft;

        // Preload startup ad
        float waitCache = AdLogic.PreloadStartup();
        yield return new WaitForSecondsRealtime(waitCache);

        // The try also covers onComplete and the update check called from DownloadCinemaData, so a
        // missing resource or malformed XML ends in onError.
        try {
            // Analytics for all sessions
            LogSession();

			// Cinema 360 data - not via cms
			DownloadCinemaData();

        } catch {
			errorCode = "-10";
            onError();
        }
    
		yield return new WaitForEndOfFrame ();

	}

    void LogSession(){

        CxApi.Analytics.TrackEvent("app.session");

        string casinoVariation  = CxApi.Settings.GetVariable("analytics.session");
        if (!string.IsNullOrEmpty(casinoVariation)){

            CxApi.Analytics.TrackEvent("app.session." + casinoVariation);
		}
	}

    private void onError(){
    
        CxApi.Analytics.TrackEvent("fetch-content-failed");
        Application.LoadLevel ("fetch-failed");
	}


    private DateTime ReadTimestamp(string key, DateTime defaultValue)
    {
        // A missing key reads as "0" and gives defaultValue; a stored value that is not a number
        // makes Convert.ToInt64 throw.
        long time = Convert.ToInt64(PlayerPrefs.GetString(key, "0"));

        if (time == 0)
        {
            return defaultValue;
        }

        return DateTime.FromBinary(time);
    }

    private void WriteTimestamp(string key, DateTime time)
    {
        PlayerPrefs.SetString(key, time.ToBinary().ToString());
        PlayerPrefs.Save();
    }


    void onComplete(){

        unlockedVideos = 5;
        CxApi.Analytics.TrackEvent("fetch-content-complete");
        lastUpdate              = Time.unscaledTime;
		updateAt                = lastUpdate + TIME1;

        // Add notifications
        if (PlayerPrefs.GetString("tmday1", "0") == "0")
        {
            // This runs only while tmday1 has never been written, because the write comes later in
            // this method; the delays are 1, 7 (604800 s) and 28 (2419200 s) days.
            CxApi.Notifications.ScheduleNotification(TIME1, "NEW RIDE AVAILABLE", "A new Rollercoaster Ride is available for you!", 1);
            CxApi.Notifications.ScheduleNotification(604800f, "3 NEW ROLLERCOASTER", "3 new rides to enjoy :)", 2);
            CxApi.Notifications.ScheduleNotification(2419200f, "NEW RIDES AVAILABLE", "All rides are unlocked!", 3);
        }

        string key1             = "tmday1";
        // Each deadline is read back if stored, otherwise set to now plus its offset and written
        // below, so the first completed run fixes all three.
        DateTime tmday1         = ReadTimestamp(key1, DateTime.Now.AddSeconds(TIME1));

        string key2             = "tmday7";
        DateTime tmday7         = ReadTimestamp(key2, DateTime.Now.AddSeconds(7f * 24f * 60f * 60f));

        string key3             = "tmday28";
        DateTime tmday28        = ReadTimestamp(key3, DateTime.Now.AddSeconds(28f * 24f * 60f * 60f));

        // Write down timestamps
        WriteTimestamp(key1, tmday1);
        WriteTimestamp(key2, tmday7);
        WriteTimestamp(key3, tmday28);

        // Example: eight days after the first run, day1 and day7 have passed, giving 5 + 1 + 3 =
        // 9; after 28 days the count is int.MaxValue.
        if (DateTime.Now >= tmday1)
            unlockedVideos++;

        if (DateTime.Now >= tmday7)
            unlockedVideos = unlockedVideos + 3;

        if (DateTime.Now >= tmday28)
            unlockedVideos = int.MaxValue;

        SurveyManager surveyManager         = (SurveyManager)FindObjectOfType(typeof(SurveyManager));
        // Disabled surveys or offline ownership of "thrills_unlock_all" overrides the time-based
        // count.
        if (surveyManager && surveyManager.AreSurveysDisabled())
        {
            unlockedVideos                  = int.MaxValue;
        }
        else if(MyParkManager.CheckRideOwnershipOffline("thrills_unlock_all"))
        {
            unlockedVideos                  = int.MaxValue;
        }

        CheckForAppUpdateOrContinueToMenu();
	}

	void CheckForAppUpdateOrContinueToMenu(){

		// Either update status opens the update screen, with the flag saying whether it is
		// required; any other status, or the error callback, continues to the menu.
		cxAppUpdates.CheckForUpdates ((UpdateStatus status) => {
			if (status == UpdateStatus.UpdateRequired || status == UpdateStatus.UpdateAvailable) {
				UpdateAppManager.OpenUpdateManager (status == UpdateStatus.UpdateRequired, cxAppUpdates.storeURL);
			} else {
				ContinueToMenu ();
			}
		}, (string error) => ContinueToMenu ());
	}

	void ContinueToMenu(){

		if (CxApi.VR.IsVREnabled ()) {
			Application.LoadLevel ("channels-vr");
		} else {
			Application.LoadLevel ("menu");
		}
	}

	public static bool IsUpdateRequired(){

		// This is true once a day of unscaled time has passed since onComplete. Before onComplete
		// runs, updateAt is 0, so it is true as soon as unscaled time is positive.
		return Time.unscaledTime > updateAt;
	}

    // Read from inner resource file
    private void DownloadCinemaData()
    {
        // Get data from the rides resource
        FetchContent.channels.Clear();
        // The resource name comes from setting "file_rides" and defaults to "cinema"; the XML
        // needs a channels element under the root that holds channel elements.
        TextAsset asset                        = (TextAsset)Resources.Load(CxApi.Settings.GetVariable("file_rides", "cinema"));
        XDocument xdoc                          = XDocument.Parse(asset.text);
        XElement channelsElement                = xdoc.Root.Element("channels");
        IEnumerable<XElement> allChannels       = channelsElement.Elements("channel");  
        foreach (XElement xel in allChannels)
        {
            ChannelInfo ci                      = ChannelInfo.Parse(xel.ToString(), false, false);

            if (ci != null)
            {
                // Entries for which Parse returns null are skipped.
                FetchContent.channels.Add(ci);
            }
        }

        PlayerPrefs.SetInt("app.channelhistory", 1);
        PlayerPrefs.Save();

        onComplete();
    }
 
}
