/*
 * Keeps the chosen stream URL in a static field that MusicAudioManager reads.
 */
using UnityEngine;
using UnityEngine.UI;

public class MusicSelection : MonoBehaviour {

    public static string contentURL;

	public Button[] musicButtons;

    public void SelectStreamingURL(string url) {
		contentURL = url;
    }

    public void Start() {
		// Highlights the first button and clears the URL, so nothing plays until a URL is chosen;
		// musicButtons needs at least one entry.
		SelectButton(musicButtons[0]);
		contentURL = string.Empty;
    }

    public void SelectButton(Button selected) {
		foreach (var butt in musicButtons) {
			SelectButton(butt, butt == selected);
		}			
    }

    private void SelectButton(Button but, bool select) {
        // The first child acts as the selection highlight.
        but.transform.GetChild(0).gameObject.SetActive(select);
    }


}
