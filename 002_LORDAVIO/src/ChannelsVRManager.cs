/*
 * Fills a VR channel grid from FetchContent.channels, records the menu display and prepares ads.
 * Start walks the child slots of two row transforms in order, giving each the next channel. A
 * clicked slot's name carries the channel index back to ClickBooth, which opens either a booth or
 * the channel's scene. CubeExpand disables every button it finds, and CubeClose re-enables that
 * same set, so CubeClose relies on an earlier CubeExpand.
 */
using CoreX;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ChannelsVRManager : MonoBehaviour {

	public Transform rootList;
	public Transform rootList2;
	public UniversalVRViewer _vr;

	private Button[] _buttons;

	// Use this for initialization
	void Start(){

        // Preload menu ads
        AdLogic.PreloadMenu();

        CxApi.Analytics.TrackEvent("display-channels", new Dictionary<string, object>()
        {
            {"menu", "vr"},
            {"app-version", CxApi.Settings.GetAppVersion()}
        });

        _vr         = (UniversalVRViewer)GameObject.FindObjectOfType(typeof(UniversalVRViewer));

        // Adding channels
        List<ChannelInfo> channels  = FetchContent.channels;
        int count                   = channels.Count;
        // i counts channels used up and is shared by both rows, so row two continues where row one
        // stopped. Example: three channels with an action on the second, and four first-row slots,
        // give shown, hidden, shown, hidden.
        int i                       = 0;

        // 1st row
        for (int c = 0; c < rootList.childCount; c++){

			if (i < count) {
				if (string.IsNullOrEmpty (channels [i].action)) {
					AddChannelToUI (channels [i], rootList.GetChild (c).gameObject, i);
				} 
				else {
					// A channel with an action still uses up its slot, which is hidden rather than
					// given to the next channel.
					rootList.GetChild (c).gameObject.SetActive (false);
				}
				i++;
			} 
			else {
				rootList.GetChild (c).gameObject.SetActive (false);
			}
		}


		// 2nd row
		for (int c = 0; c < rootList2.childCount; c++){

			if (i < count) {
				if (string.IsNullOrEmpty (channels [i].action)) {
					AddChannelToUI (channels [i], rootList2.GetChild (c).gameObject, i);
				} 
				else {
					rootList2.GetChild (c).gameObject.SetActive (false);
				}
				i++;
			} 
			else {
				rootList2.GetChild (c).gameObject.SetActive (false);
			}
		}

        // Load ads
        CxApi.Ads.PrepareExperienceAd(PrepareExperienceAdMode.Normal);
        // Preload VR ad
        CxApi.Ads.PrepareExperienceAd(PrepareExperienceAdMode.VR);
    }

    // Set image from http or app
    private void SetSprite(Image img, string spriteName)
    {
        // Only an "http:" prefix is treated as remote; the URL is handed to a SpriteLoader
        // component added to the image's object.
        if (spriteName.StartsWith("http:"))
        {
            SpriteLoader s = img.gameObject.AddComponent<SpriteLoader>();
            s.spriteURL = spriteName;
        }
        else
        {
            var s1 = Resources.Load<Sprite>(string.Concat("channels/", spriteName));

            if(s1 == null)
            {
                s1 = Resources.Load<Sprite>(string.Concat("Style/", spriteName));
            }

            // If neither channels/ nor Style/ holds the sprite, the image keeps its current one.
            if (s1 != null)
            {
                img.sprite = s1;
            }
        }
    }

    private void AddChannelToUI(ChannelInfo chi, GameObject listItem, int channel){

		GameObject row          = listItem;

		// The object name holds the channel index that ClickBooth parses back.
		row.name                = string.Format("{0}", channel);
		var title               = row.GetComponentInChildren<Text>();
		title.text              = chi.title;
		var icon                = row.GetComponent<Image>();

        SetSprite(icon, chi.icon);
	}

	public void ClickBooth(GameObject go){

		int channel             = 0;
		// A name that fails to parse leaves channel at 0.
		int.TryParse(go.name, out channel);
		var title               = go.GetComponentInChildren<Text>();
		title.text              = "LOADING...";
		StartCoroutine (OpenBooth (channel));
	}

	IEnumerator OpenBooth(int channel){

		yield return new WaitForSeconds (0.1f);

		string scene            = FetchContent.channels [channel].scene;
		// An empty scene opens the channel as a booth; otherwise Ride3DManager.autoStartInVR is
		// set before the scene loads.
		if (string.IsNullOrEmpty (scene)) {
			BoothManager.OpenBooth (channel, true);
		} 
		else
        {
            Ride3DManager.autoStartInVR = true;
            Application.LoadLevel (scene);
		}
	}

	void Update(){

		// Check for gamepad Back key
		if (CxApi.Input.GetButtonDown ("Back")) {

			Application.LoadLevel ("exit-vr");
		}
    }

	public void CubeExpand(){
		// Turn off all buttons
		// Really hacky..
		_buttons = GameObject.FindObjectsOfType<Button> ();
		foreach (Button b in _buttons) {
			b.interactable = false;
		}
	}

	public void CubeClose(){

		StartCoroutine (_ButtonsInteractable (2.0f));
	}

	IEnumerator _ButtonsInteractable(float tm){

		// The wait is in real time, so Time.timeScale does not stretch it.
		yield return new WaitForSecondsRealtime (tm);

		foreach (Button b in _buttons) {
			b.interactable = true;
		}
	}
}
