/*
 * Streams whichever URL MusicSelection last stored, using the uAudioStreamer on this same object,
 * and does nothing if that component is missing or no URL is set.
 */
using UnityEngine;
using uAudio;
using UnityEngine.UI;

public class MusicAudioManager : MonoBehaviour {

	// called from OnClick event
	public void StartSelected() {
		uAudioStreamer audioPlayer = GetComponent<uAudioStreamer>();
		if (audioPlayer != null &&
			!string.IsNullOrEmpty(MusicSelection.contentURL)) {
			audioPlayer.SetStreamURL(MusicSelection.contentURL);
			if (audioPlayer != null) {
				audioPlayer.Play();
			}
		}	
	}


}
