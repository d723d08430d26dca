// Stand-in for uAudio's internet audio streamer: it plays nothing; it records (and logs) the stream URL
// and whether it was told to play.
using UnityEngine;

namespace uAudio
{
    public class uAudioStreamer : MonoBehaviour
    {
        public string StreamUrl { get; private set; }
        public bool IsPlaying { get; private set; }

        public void SetStreamURL(string url) { StreamUrl = url; }

        public void Play()
        {
            IsPlaying = !string.IsNullOrEmpty(StreamUrl);
            if (IsPlaying) Debug.Log("uAudio: streaming " + StreamUrl);
        }
    }
}
