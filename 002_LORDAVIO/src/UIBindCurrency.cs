/*
 * Shows the formatted balance of one currency code from CloudManager in the attached Text each
 * frame, or a dash before initialization or when no code is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIBindCurrency : MonoBehaviour
{

    public string currencyCode;

    CloudManager _cm;
    Text _txt;

    // Use this for initialization
    void Start()
    {
        _cm = FindObjectOfType<CloudManager>();
        _txt = GetComponent<Text>();
    }

    // Update is called once per frame
    void Update()
    {
        if (!string.IsNullOrEmpty(currencyCode) && _cm.isInitialized) {
            _txt.text = ParkUtil.FormatNumber(_cm.currencies[currencyCode]);
        } else {
            _txt.text = "-";
        }
    }
}
