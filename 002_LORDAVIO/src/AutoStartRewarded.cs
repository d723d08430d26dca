/*
 * Calls Enter on the sibling VideoCubeMode once, in the first Update, then clears the flag.
 */
using UnityEngine;

public class AutoStartRewarded : MonoBehaviour {

    bool mustStart = true;


    void Update() {
        if (mustStart) {
            GetComponent<VideoCubeMode>().Enter();
            mustStart = false;
        }
    }
}
