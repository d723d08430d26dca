/*
 * Shows a three-option question on toggles, restores the saved answer from PlayerPrefs under
 * surveyID, and saves each new answer. The UI toggles call OnToggle with 0, 1 or 2. ApplySelection
 * then normalises the index, syncs the toggles, shows activeWhenDone once there is an answer and
 * saves it. It sends an analytics event only for choices the user made.
 */
using UnityEngine;
using UnityEngine.UI;

using CoreX;


public class QuickSurvey : MonoBehaviour
{
	public string surveyID = "survey1";

	public string question;
	public string optionText1;
	public string optionText2;
	public string optionText3;

	public Text txtQuestion;
	public Toggle option1;
	public Toggle option2;
	public Toggle option3;

	public GameObject activeWhenDone;

	// Use this for initialization
	void Start ()
	{
		txtQuestion.text = question;
		option1.GetComponentInChildren<Text>().text = optionText1;
		option2.GetComponentInChildren<Text>().text = optionText2;
		option3.GetComponentInChildren<Text>().text = optionText3;

		// -1 means no answer yet; restoring does not send analytics, because track defaults to
		// false.
		int select = PlayerPrefs.GetInt(surveyID, -1);
		ApplySelection(select);
	}

	public void OnToggle(int option)
	{
		ApplySelection(option, true);
	}

	void ApplySelection(int select, bool track = false)
	{
		// Any value outside 0..2 becomes -1, which switches all toggles off and stores -1 under
		// the key.
		if (select < -1) select = -1;
		if (select > 2) select = -1;


		option1.isOn = (select == 0);
		option2.isOn = (select == 1);
		option3.isOn = (select == 2);

		if (activeWhenDone)
		{
			activeWhenDone.SetActive(select != -1);
		}

		PlayerPrefs.SetInt(surveyID, select);
		PlayerPrefs.Save();


		if (select != -1 && track == true)
		{
			CxApi.Analytics.TrackEvent("quickSurvey", new System.Collections.Generic.Dictionary<string, object>
                {
					{"surveyID", surveyID},
					{"option", GetSelectedOptionLabel(select)}
                }
			);
		}
	}


	/// <summary>
	/// Returns the matching option text for 0..2, and an empty string for any other value.
	/// </summary>
	string GetSelectedOptionLabel(int selected)
	{
		string opt = string.Empty;

		if (selected == 0) opt = optionText1;
		if (selected == 1) opt = optionText2;
		if (selected == 2) opt = optionText3;

		return opt;
	}
}
