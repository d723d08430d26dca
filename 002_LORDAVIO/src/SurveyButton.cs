using UnityEngine;

using CoreX;


public class SurveyButton : MonoBehaviour
{
	SurveyManager _sm;

	// Use this for initialization
	void Start ()
	{
		// find and attach button
		_sm = GameObject.FindObjectOfType<SurveyManager>();
		// Without a SurveyManager in the scene the button is hidden for good.
		if (_sm)
		{
			_sm.AttachButton(gameObject);
		}
		else
		{
			gameObject.SetActive(false);
		}
	}

	void OnDestroy()
	{
		if (_sm)
		{
			_sm.DetachButton(gameObject);
		}
	}

	public void OnClickButton()
	{
		if (_sm)
		{
			// The callback runs only after a survey is completed. It records the unlock and
			// reloads content.
			_sm.ShowSurvey(() =>
			{
				Debug.Log("UnlockRides");
				// unlock all rides
				UnlockRides();

				Application.LoadLevel("fetch-content");
			});
		}
	}

	/// <summary>
	/// The unlock is stored only as survey_unlock = 0, which also stops further surveys from
	/// loading.
	/// </summary>
	void UnlockRides()
	{
		// set unlock all rides
		_sm.DisableSurveys();
	}
}
