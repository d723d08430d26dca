/*
 * Builds the main menu's channel list when the scene starts and routes tile clicks to rides,
 * booths, external links or ads. Start clones a template tile for each channel that has no scene,
 * names each clone after its index in FetchContent.channels, then destroys the template. The click
 * handlers parse that name back into the index. The static expanded flag survives the scene reload
 * that ClickExpandMore triggers, so the reloaded menu lists every channel. Update handles the back
 * key and leaves for the fetch-content scene whenever FetchContent reports that an update is
 * required.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CoreX;
using System;
using LORDAVIO.Ads.API;
using UnityEngine.SceneManagement;
using Newtonsoft.Json.Linq;

public class MainMenuManager : MonoBehaviour {

	public GameObject firstListItem;
	public GameObject expandListItem;
	public Text txtVersion;
    public Text txtFavs;

	public Image imgBackground;

    public GameObject rootLoading;

	private int channelsDisplayed = 0;

	/// <summary>
	/// Static so its value outlives the reload in ClickExpandMore; no shown code sets it back to
	/// false.
	/// </summary>
	private static bool expanded = false;

	private void Start() {
		Screen.orientation = ScreenOrientation.LandscapeLeft;
		Time.timeScale = 1f;

		AdLogic.PreloadMenu();
        cxAds.PreloadLayoutAd(LayoutAdType.CornerAd);

		Sprite spriteBackground = Resources.Load<Sprite>("Style/background-style");
		if (spriteBackground != null) {
			imgBackground.sprite = spriteBackground;
			imgBackground.gameObject.SetActive(true);
		} else {
			imgBackground.gameObject.SetActive(false);
		}

		if (CxApi.Settings.HasBuildFlag("nolocal")) {
			txtFavs.text = "My Favorites";
		}

		bool doDisplayReachingGetter = true;
		bool expandMoreList = false;
		// With "morechannels" at its default "on", or after an expand, every channel is eligible.
		// With "expand", only brand channels show, followed by the expand tile. With any other
		// value, only brand channels show and the expand tile is destroyed.
		if (expanded == false && CxApi.Settings.GetVariable("morechannels", "on") != "on") {
			doDisplayReachingGetter = false;
			expandMoreList = CxApi.Settings.GetVariable("morechannels", "on") == "expand";
		}

		var channels = FetchContent.channels;
		int channel = 0;
		foreach(var chi in channels) {
			if (chi.isBrandChannel || doDisplayReachingGetter) {
				if (string.IsNullOrEmpty(chi.scene)) {
					AddChannelToUI(chi, channel);
				}
			}
            // Incremented for every entry, skipped ones included, so the number given to
            // AddChannelToUI stays equal to the entry's index in FetchContent.channels.
            channel++;
		}
		// The template is removed only after all clones have been made from it.
		Destroy(firstListItem); // remove template object
		if (expandMoreList) {
			// Moves the expand tile after all the generated tiles.
			expandListItem.transform.SetAsLastSibling();
		} else {
			Destroy(expandListItem); // "expand" is not desired
		}

		txtVersion.text += CxApi.Settings.GetAppVersion();

		CxApi.Analytics.TrackEvent("display-channels", new Dictionary<string, object> {
			{ "menu", "main" },
			{ "app-version", CxApi.Settings.GetAppVersion() }
		});
	}

	private void SetFreshState(Transform button, ChannelInfo chi) {			
		button.Find("@new@").gameObject.SetActive(chi.isNew);
		button.Find("@updated@").gameObject.SetActive(chi.isUpdated);
		button.Find("@type@").gameObject.SetActive(!string.IsNullOrEmpty(chi.scene));
	}

	public void ClickMyParkRide(GameObject tile) {
		StartCoroutine(_OpenMyParkRide(tile.name));
	}

    public void ClickFantasy1() {
        StartCoroutine(_OpenRide("fantasy1"));
    }

	public void ClickMusicRide() {
		StartCoroutine(_OpenRide("alienmusic"));
	}

	public void ClickTycoonMode() {
		StartCoroutine(_OpenTycoonMode());
	}

    public void ClickVRRacer() {
        Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.vrracer&referrer=utm_source%3Drollercoaster%26utm_medium%3Dtile%26utm_term%3Dtitle%26utm_content%3Dtile%26utm_campaign%3Dridetile");
    }

    public void ClickGalaxy360() {
        Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.spacevr&referrer=utm_source%3Drollercoaster%26utm_medium%3Dtile%26utm_term%3Dtitle%26utm_content%3Dtile%26utm_campaign%3Dridetile");
    }

	private IEnumerator _OpenTycoonMode() {
		rootLoading.SetActive(true);
		// Waiting until the end of the frame lets the loading overlay draw before the load call
		// runs.
		yield return new WaitForEndOfFrame(); 
		CxApi.Ads.LoadExperienceAd("mythemepark", true);
	}

    private IEnumerator _OpenRide (string sceneName) {
        rootLoading.SetActive(true);
		yield return new WaitForSeconds(0.1f);
		AdLogic.TryShowAdBeforeRide(true, sceneName);
    }

	private IEnumerator _OpenMyParkRide(string sceneName) {
        rootLoading.SetActive(true);
		yield return new WaitForSeconds(0.05f);
		MyParkRideManager.OpenRide(sceneName);
	}

	private void AddChannelToUI(ChannelInfo chi, int channel) {
        // Entries without an action count against FetchContent.unlockedVideos; entries with an
        // action always show and are not counted. With unlockedVideos = 3, the first three plain
        // channels appear, and from the fourth on each is skipped and its "app.chi." key is set to
        // empty.
        if (channelsDisplayed >= FetchContent.unlockedVideos && string.IsNullOrEmpty(chi.action)) {
            PlayerPrefs.SetString("app.chi." + chi.title, string.Empty);
            PlayerPrefs.Save();
			return;
		}

		GameObject li = Instantiate(firstListItem);
        // The index is stored as the object name; ClickAction and ClickBooth parse it back.
        li.name = string.Empty + channel;
		RectTransform rect = li.GetComponent<RectTransform>();
		rect.parent = firstListItem.transform.parent;
		rect.localScale = firstListItem.transform.localScale;

		var textFields = rect.transform.GetChild(0).GetComponentInChildren<Text>();
		textFields.text = chi.title;

		Image img = li.transform.GetChild(0).GetComponent<Image>();
		SetSprite(img, chi.icon);
		SetFreshState(li.transform.GetChild(0), chi);

		if (string.IsNullOrEmpty(chi.action)) {
			channelsDisplayed++;
			// The second child is the action button, hidden for plain channels.
			li.transform.GetChild(1).gameObject.SetActive(false);
		} else {
			CxApi.Analytics.TrackEvent("action-impression", new Dictionary<string, object> {
				{ "slot", channel },
				{ "channel-name", chi.title},
			});
			var second = li.transform.GetChild(1);
			var text = second.GetComponentInChildren<Text>();
			text.text = chi.actionLabel;
		}

	}

	private void SetSprite(Image img, string spriteName) {
		// Only an "http:" prefix triggers remote loading; other names are looked up under
		// "channels/", then "Style/". If neither holds the sprite, the image keeps its current
		// one.
		if (spriteName.StartsWith("http:")) {
			var loader = img.gameObject.AddComponent<SpriteLoader>();
			loader.spriteURL = spriteName;
		} else {
			Sprite sprite = Resources.Load<Sprite>("channels/" + spriteName);
			if (sprite == null) {
				sprite = Resources.Load<Sprite>("Style/" + spriteName);
			}
			if (sprite != null) {
				img.sprite = sprite;
			}
		}
	}

	public void OpenTip(int tipNR) {
		string webpageURL = CxApi.Settings.GetVariable("tipurl" + tipNR);
		if (!string.IsNullOrEmpty(webpageURL)) {
			Application.OpenURL(webpageURL);
		}
	}

    public void ClickAction(GameObject go) {
        int channel = 0;
        // If the name does not parse, TryParse leaves the value at 0, so the first channel is
        // used.
        int.TryParse(go.name, out channel);
		_ClickAction(channel);
    }

	private void _ClickAction(int channel) {
        CxApi.Analytics.TrackEvent("action-click", new Dictionary<string, object> {
			{ "slot", channel },
            { "channel-name", FetchContent.channels[channel].title},

        }); 
		Application.OpenURL(FetchContent.channels[channel].action);
	}

	public void ClickExpandMore() {
		expanded = true;
		// Reloads the current scene; Start then sees expanded set to true.
		Application.LoadLevel(Application.loadedLevelName);
	}

    public void ClickBooth(GameObject go) {
        int channel = 0;
        int.TryParse(go.name, out channel);
		StartCoroutine(OpenBooth(channel));
    }

    private IEnumerator OpenBooth(int channel) {
        yield return new WaitForEndOfFrame();

        string scene = FetchContent.channels[channel].scene;
        // An action wins over a scene. With neither, the booth opens; with only a scene, the ride
        // opens.
        if (!string.IsNullOrEmpty(FetchContent.channels[channel].action)) {
            _ClickAction(channel);
        } else if (string.IsNullOrEmpty(scene)) {
            AdLogic.TryShowAdModeSelection();
            BoothManager.OpenBooth(channel, false);
        } else {
            StartCoroutine(_OpenRide (scene));
        }
    }

    #region ui_admix_cube
    public void OnExpandAdCube() {
        var anim = Camera.main.GetComponent<Animation>();
        var clip = anim.GetClip("cubeexpand");
        anim["cubeexpand"].speed = 1f;
        anim.Play(clip.name);
    }

    public void OnCloseAdCube() {
        var anim = Camera.main.GetComponent<Animation>();
        var clip = anim.GetClip("cubeexpand");
        // A negative speed plays the same clip backwards to collapse the cube.
        anim["cubeexpand"].speed = -1f;
        anim.Play(clip.name);
    }
    #endregion

    private void Update() {
		if (Input.GetKeyDown(KeyCode.Escape)) {
            var unlockAllUI = FindObjectOfType<UIUnlockAll>();
            // Back first closes an open unlock-all panel. Otherwise a present SurveyManager
            // decides: the menu exits only when NotifyBackEvent returns true. With no
            // SurveyManager, the menu exits directly.
            if (unlockAllUI != null && unlockAllUI.gameObject.activeSelf) {
                unlockAllUI.ClickClose();                
			} else {
                var surveyManager = FindObjectOfType<SurveyManager>();
                if (surveyManager) {
                    if (surveyManager.NotifyBackEvent()) {
                        ExitMenu();
                    }
                } else {
                    ExitMenu();
                }
            }
        }

        // Checked on every frame, not only at start.
        if (FetchContent.IsUpdateRequired()) {
            Application.LoadLevel("fetch-content");
        }
    }

    public void ClickTest() {
        Application.LoadLevel ("Sample_Scene");
    }

    private void ExitMenu() {
        Application.LoadLevel("exit-menu");
    }
}
