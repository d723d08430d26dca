// The menu's extras (jobs 9, 18, 19): the corner banner, the update checker and its status, the
// survey button and the quick survey; the survey objects of fetch-content, which reads whether
// surveys were disabled; and the place of the survey plugin's own panel (stubs/Pollfish).
using LORDAVIO.Ads.Behaviours;
using LORDAVIO.AppUpdates.Behaviours;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Player
{
    /// <summary>
    /// Scenes.Extend binds these as Action&lt;Transform&gt;, so they must stay static and void and
    /// take one Transform.
    /// </summary>
    static class MenuExtras
    {
        [SceneExtension("fetch-content")]
        static void FetchContentSurveys(Transform canvas)
        {
            // The canvas argument is not used; both survey objects go to the scene root.
            Build.Add<SurveyListener>("SurveyListener");
            Build.Add<SurveyManager>("SurveyManager");
        }

        [SceneExtension("menu")]
        static void Menu(Transform canvas)
        {
            Build.Add<CornerAd>("CornerAd", canvas);

            // The checker gets three hidden status lines, each shown by its own event; the
            // update-available and update-required lines each get a Store button that opens the
            // store page.
            var checker = Build.Add<AppUpdateChecker>("AppUpdateChecker", canvas);
            Status(checker.OnUpToDate, canvas, "UpToDate", "Your app is up to date.");
            // Status returns the line's Transform, so the Store button becomes a child of its
            // status line and shows only with it.
            Build.Button("Store", Status(checker.OnUpdateAvailable, canvas, "UpdateAvailable", "A new version is available."), checker.OpenStorePage, "UPDATE");
            Build.Button("Store", Status(checker.OnUpdateRequired, canvas, "UpdateRequired", "An update is required."), checker.OpenStorePage, "UPDATE");

            Build.Add<SurveyManager>("SurveyManager");
            // The button is built with no action because its handler lives on a SurveyButton
            // component that has to be added first.
            Button survey = Build.Button("SurveyButton", canvas, null, "UNLOCK ALL RIDES: TAKE A SURVEY");
            Build.OnClick(survey, survey.gameObject.AddComponent<SurveyButton>().OnClickButton);
            // The plugin panel starts hidden; its finish and close buttons call the plugin stub's
            // host methods.
            var plugin = Build.Add<SurveyPanel>("SurveyPlugin");
            plugin.panel = Build.UI("Panel", plugin.transform, false);
            Build.Text("Title", plugin.panel.transform, "Survey (plugin panel)");
            Build.Button("SurveyComplete", plugin.panel.transform, Pollfish.HostCompleteSurvey, "FINISH SURVEY");
            Build.Button("SurveyClose", plugin.panel.transform, Pollfish.HostCloseSurvey, "CLOSE SURVEY");

            var quick = Build.UI("QuickSurvey", canvas).AddComponent<QuickSurvey>();
            quick.question = "How do you like the rides?";
            quick.optionText1 = "Love them";
            quick.optionText2 = "They are fine";
            quick.optionText3 = "Not for me";
            quick.txtQuestion = Build.Text("Question", quick.transform);
            // The options pass 0, 1 and 2, so clicking Option2 calls OnToggle(1).
            quick.option1 = Option("Option1", quick, 0);
            quick.option2 = Option("Option2", quick, 1);
            quick.option3 = Option("Option3", quick, 2);
            // The thanks line starts hidden.
            quick.activeWhenDone = Build.Text("Thanks", quick.transform, "Thank you for your answer!", false).gameObject;
        }

        /// <summary>A hidden status line the checker's event shows.</summary>
        static Transform Status(UnityEvent shown, Transform canvas, string name, string text)
        {
            // The line starts inactive, and the persistent listener calls SetActive(true) when the
            // event fires; nothing here hides it again.
            GameObject go = Build.Text(name, canvas, text, false).gameObject;
            UnityEventTools.AddBoolPersistentListener(shown, go.SetActive, true);
            return go.transform;
        }

        /// <summary>A toggle showing the choice; its button reports the click to the quick survey.</summary>
        static Toggle Option(string name, QuickSurvey quick, int option)
        {
            // Button and Toggle share one object; the button's click reports the option index, and
            // the toggle is returned for the survey's field.
            GameObject go = Build.UI(name, quick.transform);
            Build.Text("Label", go.transform);
            Build.OnClick(go.AddComponent<Button>(), quick.OnToggle, option);
            return go.AddComponent<Toggle>();
        }
    }
}
