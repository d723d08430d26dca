// Stand-in for the Pollfish survey plugin: after init a survey arrives on a later frame (or none, if the
// host says so); ShowPollfish opens it; the host completes or closes it. Events go through the static
// events only (no messages to the named object, which would deliver them twice).
using System;
using UnityEngine.Hosting;

public static class Pollfish
{
    // The stand-in's survey: "playful survey,survey price" as the plugin reports it.
    const string Survey = "false,100";

    static bool held, open;

    /// <summary>Host control: while false, init reports that no survey is available.</summary>
    public static bool HostSurveyAvailable = true;

    /// <summary>Host control: whether the survey is open (its panel over the app).</summary>
    public static bool HostSurveyOpen { get { return open; } }

    public static event Action<string> surveyCompletedEvent;
    public static event Action<string> surveyReceivedEvent;
    public static event Action surveyOpenedEvent;
    public static event Action surveyClosedEvent;
    public static event Action surveyNotAvailableEvent;
    public static event Action userNotEligibleEvent;

    static Pollfish()
    {
        Engine.Resetting += () =>
        {
            held = open = false;
            HostSurveyAvailable = true;
            surveyCompletedEvent = surveyReceivedEvent = null;
            surveyOpenedEvent = surveyClosedEvent = surveyNotAvailableEvent = userNotEligibleEvent = null;
        };
    }

    public static void SetEventObjectPollfish(string gameObjectName) { }

    public static void PollfishInitFunction(int position, int padding, string apiKey, bool debugMode, bool customMode)
    {
        bool available = HostSurveyAvailable;
        Later.Call(() =>
        {
            held = available;
            if (available) { if (surveyReceivedEvent != null) surveyReceivedEvent(Survey); }
            else if (surveyNotAvailableEvent != null) surveyNotAvailableEvent();
        });
    }

    public static void HidePollfish() { }

    public static void ShowPollfish()
    {
        if (!held || open) return;
        open = true;
        Later.Call(() => { if (surveyOpenedEvent != null) surveyOpenedEvent(); });
    }

    /// <summary>Host control: the user finishes the open survey (completed, then closed).</summary>
    public static void HostCompleteSurvey()
    {
        if (!open) return;
        open = held = false;
        if (surveyCompletedEvent != null) surveyCompletedEvent(Survey);
        if (surveyClosedEvent != null) surveyClosedEvent();
    }

    /// <summary>Host control: the user closes the open survey without finishing it.</summary>
    public static void HostCloseSurvey()
    {
        if (!open) return;
        open = false;
        if (surveyClosedEvent != null) surveyClosedEvent();
    }
}
