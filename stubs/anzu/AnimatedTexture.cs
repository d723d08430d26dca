// Stand-in for the Anzu SDK's ad texture: enabling it starts a placement, which begins playback on a
// later frame (OnPlaybackInitiated) unless the host has made the network fail (OnPlacementEmptyEvent).
using System.Collections;
using UnityEngine;
using UnityEngine.Hosting;

namespace anzu
{
    public class AnimatedTexture : MonoBehaviour
    {
        public string channelName;
        public string channelTags;
        public bool allowsVideos;
        public bool allowsInteractive;
        bool playing;

        /// <summary>Host control: while true, placements stay empty.</summary>
        public static bool HostNoFill;

        /// <summary>Host setting: the page a click on a playing interactive ad opens.</summary>
        public static string HostClickUrl = "https://example.com/";

        static AnimatedTexture() { Engine.Resetting += () => HostNoFill = false; }

        void OnEnable() { StartCoroutine(Place()); }

        IEnumerator Place()
        {
            playing = false;
            yield return null;
            if (HostNoFill)
            {
                OnPlacementEmptyEvent(0);
                yield break;
            }
            playing = true;
            OnPlaybackInitiated();
        }

        public virtual void OnPlacementEmptyEvent(int index) { }

        public virtual void OnFallbackTimeoutEvent() { }

        public virtual void OnPlaybackInitiated() { }

        public bool IsClickable() { return playing && allowsInteractive; }

        public bool Interact(int index)
        {
            if (!IsClickable()) return false;
            Application.OpenURL(HostClickUrl);
            return true;
        }
    }
}
