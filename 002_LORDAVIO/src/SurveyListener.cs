/*
 * Receives Pollfish survey callbacks on a persistent object and records the survey state in static
 * flags, which other code polls through the static getters. Awake registers this object's name as
 * the callback target and keeps the object across scene loads. OnEnable adds the event handlers
 * and OnDisable removes them. The flags track received, completed, closed-without-completing and
 * not-available events, and resetStatus clears all four between surveys.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

using CoreX;


public class SurveyListener : MonoBehaviour
{
	/// <summary>
	/// Static, so the state outlives scene changes and is shared by every instance.
	/// </summary>
	private static bool surveyOnDevice = false;
	private static bool surveyCompl = false;
	private static bool surveyUncompl = false;
	private static bool surveyNotAvail = false;



	// Use this for initialization
	void Awake()
	{
		// track events
		Pollfish.SetEventObjectPollfish(gameObject.name);

		// don't kill me!
		DontDestroyOnLoad(this);
	}

	public void OnEnable()
	{
		Pollfish.surveyCompletedEvent += surveyCompleted;
		Pollfish.surveyOpenedEvent += surveyOpened;
		Pollfish.surveyClosedEvent += surveyClosed;
		Pollfish.surveyReceivedEvent += surveyReceived;
		Pollfish.surveyNotAvailableEvent += surveyNotAvailable;
		Pollfish.userNotEligibleEvent += userNotEligible;
	}

	public void OnDisable()
	{
		Pollfish.surveyCompletedEvent -= surveyCompleted;
		Pollfish.surveyOpenedEvent -= surveyOpened;
		Pollfish.surveyClosedEvent -= surveyClosed;
		Pollfish.surveyReceivedEvent -= surveyReceived;
		Pollfish.surveyNotAvailableEvent -= surveyNotAvailable;
		Pollfish.userNotEligibleEvent -= userNotEligible;
	}

	/// <summary>
	/// The payload is split on commas; with fewer than two parts the event is ignored and no flag
	/// changes.
	/// </summary>
	public void surveyCompleted(string playfulSurveyAndSurveyPrice)
	{
		string[] result = playfulSurveyAndSurveyPrice.Split(',');

		if (result.Length >= 2)
		{
			Debug.Log("PollfishEventListener: Survey was completed - Playful Survey: " + result[0] + " with survey Price: " + result[1]);

			// A completion also marks that no survey is waiting on the device.
			surveyCompl = true;
			surveyOnDevice = false;
		}
	}

	public void surveyReceived(string playfulSurveyAndSurveyPrice)
	{
		string[] result = playfulSurveyAndSurveyPrice.Split(',');

		if (result.Length >= 2)
		{
			Debug.Log("PollfishEventListener: Survey was received - Playful Survey: " + result[0] + " with survey Price: " + result[1]);

			surveyOnDevice = true;
			surveyCompl = false;
		}
	}

	public void surveyOpened()
	{
		Debug.Log("PollfishEventListener: Survey was opened");
	}

	public void surveyClosed()
	{
		Debug.Log("PollfishEventListener: Survey was closed");

		// Closing counts as uncompleted only if no completion was recorded before it.
		if (isSurveyCompleted() == false)
		{
			surveyUncompl = true;
		}
	}

	public void surveyNotAvailable()
	{
		Debug.Log("PollfishEventListener: Survey not available");

		surveyOnDevice = false;
		surveyCompl = false;
		surveyUncompl = false;

		// Cleared only by resetStatus; while it is set, LoadSurvey skips initialisation.
		surveyNotAvail = true;
	}

	public void userNotEligible()
	{
		Debug.Log("PollfishEventListener: User not eligible");

		// Unlike surveyNotAvailable, this leaves surveyUncompl and surveyNotAvail unchanged.
		surveyOnDevice = false;
		surveyCompl = false;
	}


	public static bool isSurveyCompleted()
	{
		return surveyCompl;
	}

	public static bool isSurveyUncompleted()
	{
		return surveyUncompl;
	}


	public static bool isSurveyReceived()
	{
		return surveyOnDevice;
	}

	public static bool isSurveyNotAvailable()
	{
		return surveyNotAvail;
	}

	public static void resetStatus()
	{
		surveyOnDevice = false;
		surveyCompl = false;
		surveyUncompl = false;
		surveyNotAvail = false;
	}


}
