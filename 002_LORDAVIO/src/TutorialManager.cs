/*
 * Drives a first-day tutorial from the park's live state instead of a stored step counter. Each
 * frame, once MyParkManager reports cloud data ready, OnCalcTutorialProgress derives the step from
 * ride and shop counts, build timers, popularity, open tabs and the day timer. Update then shows
 * only the highlight object and text for that step. Other objects join as highlights through the
 * static RegisterHighlight, and buttons ask CanPress whether they may act. Completion is stored in
 * PlayerPrefs under TutorialDone, and from day two onward the component turns itself off.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CoreX;

/// <summary>
/// Tutorial
/// </summary>
public class TutorialManager : MonoBehaviour
{
    public RectTransform rootTutorial;
    public Text txtTutorial;

    /// <summary>
    /// Indexed by step number; CanPressButton restricts buttons only for steps inside this array.
    /// </summary>
    public TutorialStepData[] stepData;

    /// <summary>
    /// Parallel arrays indexed by step, holding the highlight object name and the tutorial text for
    /// each step.
    /// </summary>
    public string[] objectNames;
    public string[] texts;

    private MyParkManager _pm;
    /// <summary>
    /// Current step, or -1 when finished; -1 also lifts every button restriction in CanPressButton.
    /// </summary>
    public int _step;

    /// <summary>
    /// Set in Awake; the static RegisterHighlight and CanPress go through it, so an instance has to
    /// be awake before they are called.
    /// </summary>
    private static TutorialManager _instance;

    private bool _markedAsComplete;

    /// <summary>
    /// Highlight objects keyed by GameObject name; registering another object with the same name
    /// replaces the earlier one.
    /// </summary>
    private Dictionary<string, GameObject> stepActivation = new Dictionary<string, GameObject>();

    void Awake()
    {
        _instance = this;
        CxApi.Analytics.TrackEvent("mp_openMyPark");

        // A finished tutorial hides the panel and disables the component, so Update never runs.
        _markedAsComplete = PlayerPrefs.GetInt("TutorialDone", 0) == 1;
        _pm = FindObjectOfType<MyParkManager>();
        if(_markedAsComplete)
        {
            _step = -1;
            rootTutorial.gameObject.SetActive(false);
            enabled = false;
        }
    }

    void Update()
    {
        // Nothing is computed until cloud data is ready, because the step depends on counts and
        // timers from that data.
        if(!_pm.IsCloudReadyReadyForUpdates())
        {
            return;
        }
        OnCalcTutorialProgress();

        int index = GetTutorialProgress();
        if(index >= 0 && index < objectNames.Length)
        {
            foreach(string key in stepActivation.Keys)
            {
                // Only the object whose name matches the current step is active; all others are
                // hidden.
                stepActivation[key].SetActive(key == objectNames[index]);
            }
            txtTutorial.text = texts[index];
        }
        // From day two the tutorial closes and is marked done if it is not already.
        if(GetDay() >= 2)
        {
            rootTutorial.gameObject.SetActive(false);
            if(_step != -1 || !_markedAsComplete)
            {
                MarkAsDone();
            }
            enabled = false;
        }
    }

    /// <summary>
    /// Removing first avoids the exception Dictionary.Add throws on a duplicate key.
    /// </summary>
    private void _RegisterHighlight(GameObject go)
    {
        if(stepActivation.ContainsKey(go.name))
        {
            stepActivation.Remove(go.name);
        }
        stepActivation.Add(go.name, go);
    }

    public static void RegisterHighlight(GameObject go)
    {
        _instance._RegisterHighlight(go);
    }
    
    private void MarkAsDone()
    {
        _step = -1;
        _markedAsComplete = true;
        PlayerPrefs.SetInt("TutorialDone", 1);
        PlayerPrefs.Save();
    }

    private void NotifyDone()
    {
        // With _step set to -1, Update no longer overwrites the final message set below.
        MarkAsDone();
        foreach(string key in stepActivation.Keys)
        {
            stepActivation[key].SetActive(false);
        }
        txtTutorial.text = "Good job! You are ready to run your park.";
        CxApi.Analytics.TrackEvent("mp_tutorComplete");
    }

    public int GetTutorialProgress()
    {
        return _step;
    }
    
    public bool CanPressButton(string buttonName, string id = null)
    {
        int index = GetTutorialProgress();
        if(index >= 0 && index < stepData.Length)
        {
            // A step allows only its own button name and, when the step has an id, only that id as
            // well; a step with buttonName "build" and id "airplane" accepts CanPress("build",
            // "airplane") but not CanPress("build").
            return buttonName == stepData[index].buttonName && (string.IsNullOrEmpty(stepData[index].id) || id == stepData[index].id);
        }
        return true;
    }

    public static bool CanPress(string buttonName, string id = null)
    {
        return _instance.CanPressButton(buttonName, id);
    }

    /// <summary>
    /// Day-one steps as assigned below: 0 no rides; 1 airplane building; 2 or 3 no shop with the
    /// shop tab closed or open; 4 lemonade shop building; 5 or 6 popularity at most 1 with the
    /// marketing tab closed or open; 7 supplies between half and full; 10 supplies under half; 8
    /// day timer running; 9 simulator active without a running day timer. Any other ride or shop
    /// count ends the tutorial, and on other days the step is left unchanged.
    /// </summary>
    protected void OnCalcTutorialProgress()
	{
        if(_markedAsComplete)
        {
            _step = -1;
        }
        else if(GetDay() == 1)
        {
            if (_pm.myRides.Count == 0)
            {
                _step = 0;                
            }
            else if (_pm.myRides.Count == 1)
            {
                if (IsBuilding("airplane"))
                {
                    _step = 1;
                }
                else if (_pm.myShops.Count == 0)
                {
                    if (_pm.IsShopTabActive())
                    {
                        _step = 3;
                    }
                    else
                    {
                        _step = 2;
                    }
                }
                else if (_pm.myShops.Count == 1)
                {
                    if (IsBuilding("lemonade_shop"))
                    {
                        _step = 4;
                    }
                    else if (_pm.GetPopularity() <= 1f)
                    {
                        if (!_pm.IsMarketingTabActive())
                        {
                            _step = 5;
                        }
                        else
                        {
                            _step = 6;
                        }
                    }
                    else if (!_pm.IsSimulatorActive())
                    {
                        UpgradeInfo upg = _pm.GetUpgradeById("lemonade_shop");
                        if(upg == null)
                        {
                            MarkAsDone();
                            return;
                        }
                        // Integer half: with maxSupply 25 the threshold is 12, so 11 supplies
                        // gives step 10, 12 gives step 7, and 25 finishes the tutorial.
                        if(upg.supplies < upg.maxSupply / 2)
                        {
                            _pm.ActivateShopsTab();
                            _pm.CloseMarketingSection();
                            _step = 10;
                        }
                        else if(upg.supplies >= upg.maxSupply)
                        {
                            NotifyDone();
                            return;
                        }
                        else
                        {
                            _step = 7;
                        }
                    }
                    else if (IsSimProcessing())
                    {
                        _step = 8;
                    }
                    else
                    {
                        _step = 9;
                    }
                }
                else
                {
                    MarkAsDone();
                }
            }
            else
            {
                MarkAsDone();
            }
        }
	}

    private bool IsBuilding(string _itemId)
    {
        UpgradeInfo upgradeInfo = null;
        // True only for a known item id whose build timer exists and is still running.
        if (!string.IsNullOrEmpty(_itemId) && _pm.allUpgrades.TryGetValue(_itemId, out upgradeInfo))
        {
            SecureTimer timer = _pm.GetBuildTimer(upgradeInfo.id);
            if (timer != null && timer.IsRunning())
            {
                return true;
            }
        }
        return false;
    }

    private long GetDay()
    {
        // The day timer's user value holds the day number; without that timer, day 1 is assumed.
        SecureTimer dayTimer = _pm.GetTimer("_dayTimer");
        if(dayTimer != null)
        {
            return dayTimer.GetUserVal();
        }
        return 1L;
    }
    
    private bool IsSimProcessing()
    {
        SecureTimer dayTimer = _pm.GetTimer("_dayTimer");
        return dayTimer != null && dayTimer.IsRunning();
    }
}

[System.Serializable]
public class TutorialStepData
{
    public string buttonName;
    public string id;
}
