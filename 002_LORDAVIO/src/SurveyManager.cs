/*
 * Offers a Pollfish survey through an attached button and runs a callback when the survey is
 * completed. LoadSurvey initialises Pollfish only while surveys are enabled and none is pending or
 * marked unavailable. Update polls the SurveyListener flags, runs or drops the stored callback,
 * resets the flags and reloads. It also keeps the button visible only while a survey has been
 * received.
 */
using UnityEngine;


public class SurveyManager : MonoBehaviour
{
	private System.Action _onComplete;


	GameObject _button;

	AndroidJavaClass mPollfishAssistantClass;

	// Use this for initialization
	void Start ()
	{
		mPollfishAssistantClass = new AndroidJavaClass("com.pollfish_unity.main.PollfishPlugin");

		LoadSurvey();
	}

	public void AttachButton(GameObject go)
	{
		_button = go;
	}

	public void DetachButton(GameObject go)
	{
		_button = null;
	}

	void LoadSurvey()
	{
		// The key defaults to 1, so surveys stay enabled until DisableSurveys writes 0.
		if (PlayerPrefs.GetInt("survey_unlock", 1) == 1)
		{
			if (SurveyListener.isSurveyNotAvailable() == false)
			{
				if (SurveyListener.isSurveyReceived() == false)
				{
					Pollfish.PollfishInitFunction(0, 0, "YOUR_POLLFISH_API_KEY", false, true);
					Pollfish.HidePollfish();
				}
			}
		}
	}

	public bool NotifyBackEvent()
	{
		return mPollfishAssistantClass.CallStatic<bool>("shouldQuit");
	}

	public bool HasSurvey()
	{
		return SurveyListener.isSurveyReceived();
	}

	public void ShowSurvey(System.Action onComplete)
	{
		// If no survey has been received, nothing is shown and the callback is not stored.
		if (HasSurvey())
		{
			_onComplete = onComplete;
			// show
			Pollfish.ShowPollfish();
		}
	}


	public void DisableSurveys()
	{
		// store diabled
		PlayerPrefs.SetInt("survey_unlock", 0);
		PlayerPrefs.Save();

		SurveyListener.resetStatus();
	}

	public bool AreSurveysDisabled()
	{
		return PlayerPrefs.GetInt("survey_unlock", 1) == 0;
	}

	void Update()
	{
		if (_onComplete != null)
		{
			if (SurveyListener.isSurveyCompleted())
			{
				// The callback runs once and is then cleared; an uncompleted close clears it
				// without running it.
				_onComplete();
				_onComplete = null;

				// reset
				SurveyListener.resetStatus();

				LoadSurvey();
			}
			else if (SurveyListener.isSurveyUncompleted())
			{
				_onComplete = null;

				// reset
				SurveyListener.resetStatus();

				LoadSurvey();
			}
		}

		if (_button)
		{
			_button.SetActive(HasSurvey());
		}
	}
}
