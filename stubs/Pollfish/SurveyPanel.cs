// Stand-in for the Pollfish survey plugin's panel over the app: shown while its survey is open. The host
// places it and puts the panel's buttons (finish, close) under it.
using UnityEngine;

public class SurveyPanel : MonoBehaviour
{
    public GameObject panel;

    void Update() { panel.SetActive(Pollfish.HostSurveyOpen); }
}
