using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace CoreX
{
    /// <summary>
    /// A 3D ad cube placed in a scene: activating its object shows it; after showSeconds (real
    /// time) it is done, hides itself and raises onClosed, which a ride wires to
    /// Ride3DManager.StartRidingCart so the ride goes on.
    /// </summary>
    public class InSceneAdCube : MonoBehaviour
    {
        public float showSeconds = 8f;
        public UnityEvent onClosed;

        void OnEnable()
        {
            StartCoroutine(CloseWhenDone());
        }

        IEnumerator CloseWhenDone()
        {
            yield return new WaitForSecondsRealtime(showSeconds);
            gameObject.SetActive(false);
            onClosed.Invoke();
        }
    }

    /// <summary>
    /// A promotion tile on a ride's UI; rides hide it on devices that cannot run VR.
    /// </summary>
    public class UITileAd : MonoBehaviour
    {
    }
}
