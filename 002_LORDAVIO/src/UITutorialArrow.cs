/*
 * On Start, optionally registers this object as a tutorial highlight, then optionally hides it,
 * with registering always done before hiding.
 */
using UnityEngine;

public class UITutorialArrow : MonoBehaviour
{
    public bool autoDisable;
    public bool autoRegisterHighlight;

    // Use this for initialization
    void Start ()
    {
		if(autoRegisterHighlight)
        {
            TutorialManager.RegisterHighlight(gameObject);
        }

        if(autoDisable)
        {
            gameObject.SetActive(false);
        }
    }
}
