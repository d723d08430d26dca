// Stand-in for AVPro Video's MediaPlayer (RenderHeads.Media.AVProVideo). It decodes nothing: an
// http(s) URL or an existing file becomes ready on a later frame, anything else raises Error; playing
// advances with the engine's clock and finishes at DurationSeconds unless looping.
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Hosting;

namespace RenderHeads.Media.AVProVideo
{
    public enum ErrorCode { None = 0, LoadFailed = 100 }

    public class MediaPlayerEvent : UnityEvent<MediaPlayer, MediaPlayerEvent.EventType, ErrorCode>
    {
        public enum EventType { ReadyToPlay, FinishedPlaying, Error }
    }

    public interface IMediaInfo
    {
        float GetDurationMs();
    }

    public interface IMediaControl
    {
        float GetCurrentTimeMs();
        void Seek(float timeMs);
        void Play();
        void Pause();
    }

    public class MediaPlayer : MonoBehaviour, IMediaInfo, IMediaControl
    {
        public enum FileLocation { AbsolutePathOrURL }

        /// <summary>Host setting: the length of every opened video.</summary>
        public static float DurationSeconds = 60f;

        static MediaPlayer() { Engine.Resetting += () => DurationSeconds = 60f; }

        public bool m_Loop;
        MediaPlayerEvent events;
        int openedFrame = -1;
        bool found, loaded, playing;
        float durationMs, timeMs;

        public MediaPlayerEvent Events { get { return events ?? (events = new MediaPlayerEvent()); } }

        public IMediaInfo Info { get { return this; } }

        public IMediaControl Control { get { return this; } }

        /// <summary>
        /// The location argument is ignored, and FileLocation has only AbsolutePathOrURL in this
        /// stub; in AVPro Video, FileLocation can also make the path relative to folders such as
        /// StreamingAssets.
        /// </summary>
        public bool OpenVideoFromFile(FileLocation location, string path)
        {
            found = !string.IsNullOrEmpty(path) && (path.StartsWith("http://") || path.StartsWith("https://") || File.Exists(path));
            openedFrame = Time.frameCount;
            loaded = playing = false;
            durationMs = timeMs = 0f;
            return true;
        }

        void Update()
        {
            if (openedFrame >= 0 && openedFrame < Time.frameCount)
            {
                openedFrame = -1;
                if (!found) { Events.Invoke(this, MediaPlayerEvent.EventType.Error, ErrorCode.LoadFailed); return; }
                loaded = true;
                durationMs = DurationSeconds * 1000f;
                Events.Invoke(this, MediaPlayerEvent.EventType.ReadyToPlay, ErrorCode.None);
                return;
            }
            if (!playing) return;
            timeMs += Time.unscaledDeltaTime * 1000f;
            if (timeMs < durationMs) return;
            if (m_Loop) { timeMs %= durationMs; return; }
            timeMs = durationMs;
            playing = false;
            Events.Invoke(this, MediaPlayerEvent.EventType.FinishedPlaying, ErrorCode.None);
        }

        float IMediaInfo.GetDurationMs() { return durationMs; }

        float IMediaControl.GetCurrentTimeMs() { return timeMs; }

        void IMediaControl.Seek(float timeMs) { this.timeMs = Mathf.Clamp(timeMs, 0f, durationMs); }

        void IMediaControl.Play() { playing = loaded; }

        void IMediaControl.Pause() { playing = false; }
    }
}
