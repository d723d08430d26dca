// Stand-in for ZenFulcrum Track's coaster physics: a cart whose Rigidbody is not frozen moves on to the
// next track piece every SecondsPerPiece (scaled time); on arriving, the piece's trigger colliders
// (and its children's) get OnTriggerEnter from the cart's collider.
using UnityEngine;
using UnityEngine.Hosting;

namespace ZenFulcrum.Track
{
    public class Track : MonoBehaviour
    {
        public Track NextTrack;
    }

    [RequireComponent(typeof(Rigidbody))]
    public class TrackCart : MonoBehaviour
    {
        /// <summary>Host setting: how long the cart takes over each piece.</summary>
        public static float SecondsPerPiece = 2f;

        static TrackCart() { Engine.Resetting += () => SecondsPerPiece = 2f; }

        public Track CurrentTrack { get; set; }

        float onPiece;

        void Update()
        {
            const RigidbodyConstraints frozen = RigidbodyConstraints.FreezePosition;
            if (CurrentTrack == null || CurrentTrack.NextTrack == null || (GetComponent<Rigidbody>().constraints & frozen) == frozen) return;
            onPiece += Time.deltaTime;
            if (onPiece < SecondsPerPiece) return;
            onPiece -= SecondsPerPiece;
            CurrentTrack = CurrentTrack.NextTrack;
            transform.position = CurrentTrack.transform.position;
            Collider own = GetComponentInChildren<Collider>();
            if (own == null) return;
            foreach (Collider c in CurrentTrack.GetComponentsInChildren<Collider>())
                if (c.isTrigger) c.NotifyTriggerEnter(own);
        }
    }
}
