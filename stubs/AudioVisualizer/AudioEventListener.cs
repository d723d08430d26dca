// Stand-in for Audio Visualizer's beat detection: while a listener is enabled, beats arrive on a
// fixed tempo (host settings) through the static OnBeatRecognized event.
using UnityEngine;
using UnityEngine.Hosting;

namespace AudioVisualizer
{
    public class Beat
    {
        public float volume;
    }

    public class AudioEventListener : MonoBehaviour
    {
        public delegate void BeatEvent(Beat beat);

        public static event BeatEvent OnBeatRecognized;

        /// <summary>Host settings: the tempo and loudness of the beats.</summary>
        public static float BeatsPerMinute = 120f;
        public static float BeatVolume = 0.8f;

        static AudioEventListener()
        {
            Engine.Resetting += () => { OnBeatRecognized = null; BeatsPerMinute = 120f; BeatVolume = 0.8f; };
        }

        float sinceBeat;

        void Update()
        {
            sinceBeat += Time.unscaledDeltaTime;
            if (sinceBeat < 60f / BeatsPerMinute) return;
            sinceBeat -= 60f / BeatsPerMinute;
            if (OnBeatRecognized != null) OnBeatRecognized(new Beat { volume = BeatVolume });
        }
    }
}
