/*
 * Debug tab for the tutorial system. Awake copies all tutorial definitions from TutorialManager.
 * On enable and after each action, Populate shows the active tutorial ID and rebuilds a dropdown
 * in which each tutorial ID is coloured by its finished state using rich text. The selected
 * tutorial's ID, completion flag, conditions, skip conditions and actions are rendered as text,
 * with numeric parameters decoded to enum names or a translated room name. Buttons reset all
 * tutorials or the selected one, skip the active one, or force-complete the selected one by
 * running its non-waiting actions. The selected index is kept in KeyValueStorage.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MelriLor.Core;
using MelriLor.Localisation;
using MelriLor.Core.Storage;

public class DebugNufScreen : DebugMenuTab
{

    /// <summary>
    /// These strings go verbatim into a rich-text &lt;color='...'&gt; tag, so they must be colour
    /// names or hex codes that the tag accepts.
    /// </summary>
    [SerializeField]
    private string m_currentNUFFinishedColor;

    [SerializeField]
    private string m_currentNUFNotFinishedColor;

    [SerializeField]
    private Text m_currentNUFStep;

    [SerializeField]
    private Dropdown m_tutorialDropDown;
    [SerializeField]
    private Text m_idText;
    [SerializeField]
    private Text m_compeltedText;
    [SerializeField]
    private Text m_conditionsText;
    [SerializeField]
    private Text m_skipConditionsText;
    [SerializeField]
    private Text m_actionsText;

    private TutorialManager m_manager;
    private List<TutorialData> m_tutorialData;

    public override void Awake()
    {
        base.Awake();
        m_manager = ManagerCollection.Get<TutorialManager>();
        // This is a copy, so its order is fixed from Awake on; dropdown option i maps to
        // m_tutorialData[i].
        m_tutorialData = new List<TutorialData>(m_manager.TutorialData.AllTutorials);
    }

    void OnEnable()
    {
        Populate();
    }

    private void Populate()
    {
        var nufStep = m_manager.IsTutorialActive() ? m_manager.ActiveTutorialID : "No Tutorial Active";
        m_currentNUFStep.SetText(nufStep);
        
        var tutorialMenuOptions = new List<string>();
        for (int i = 0; i < m_tutorialData.Count; i++)
        {
            var current = m_tutorialData[i];
            bool done = m_manager.IsTutorialFinished(current.TutorialID);
            var colorString = done ? m_currentNUFFinishedColor : m_currentNUFNotFinishedColor;
            var name = current.TutorialID;
            var nameString = string.Format("<color='{0}'>{1}</color>", colorString, name);
            tutorialMenuOptions.Add(nameString);
        }
        // Options are rebuilt each time so that the colours follow the current finished state; the
        // dropdown's value is not reset by this.
        m_tutorialDropDown.options.Clear();
        m_tutorialDropDown.AddOptions(tutorialMenuOptions);

        // DropDownChanged ignores its argument and reads the dropdown's current value, so the
        // selection survives the rebuild.
        DropDownChanged(0);
    }

    public void DropDownChanged(int index)
    {
        var selectedTutorial = CurrentTutorial();
        bool done = m_manager.IsTutorialFinished(selectedTutorial.TutorialID);
        PopulateTutorial(selectedTutorial, done);
    }

    private TutorialData CurrentTutorial()
    {
        return m_tutorialData[m_tutorialDropDown.value];
    }

    private void PopulateTutorial(TutorialData data, bool completed)
    {
        m_idText.text = data.TutorialID;
        m_compeltedText.text = completed
            ? "<color='green'>YES</color>"
            : "<color='red'>NO</color>";
        m_skipConditionsText.text = GetConditionText(data.SkipConditions);
        m_conditionsText.text = GetConditionText(data.Conditions);
        m_actionsText.text = GetActionsText(data.Actions);
    }

    /// <summary>
    /// Each action with parameters adds "Type: X", a "Parameters:" line and one tab-indented line
    /// per parameter, and a blank line separates entries. An action with no parameters adds only
    /// the separating newline, not its Type line. For example, OpenPopup with "3" becomes "Type:
    /// OpenPopup\nParameters:\n\t" followed by the PopupType name for 3.
    /// </summary>
    private string GetActionsText(List<TutorialActionData> data)
    {
        var finalString = string.Empty;
        for (var iAction = 0; iAction < data.Count; iAction++)
        {
            var action = data[iAction];

            var name = string.Format("<color='grey'><b>Type:</b></color> {0}", action.ActionType);
            if (action.Parameters.Length > 0)
            {
                var parameters = "<color='grey'><b>Parameters:</b></color>";
                for (var iParameter = 0; iParameter < action.Parameters.Length; iParameter++)
                {
                    var parameter = string.Format("{0}", GetParameter(action.Parameters[iParameter], action, iParameter));
                    parameters += "\n\t" + parameter;
                }
                finalString += string.Format("{0}\n{1}\n", name, parameters);
            }
            if (iAction + 1 < data.Count)
            {
                finalString += "\n";
            }
        }
        return finalString;
    }

    /// <summary>
    /// Decodes a stored parameter by action type and position. int.Parse throws on non-numeric
    /// text, and a number with no matching enum member prints as the number itself.
    /// </summary>
    private string GetParameter(string p, TutorialActionData action, int index)
    {
        switch (action.ActionType)
        {
            case TutorialActionTypes.WaitForPopup:
            case TutorialActionTypes.WaitForPopupClosed:
            case TutorialActionTypes.OpenPopup:
            case TutorialActionTypes.ClosePopup:
                return ((PopupType) int.Parse(p)).ToString();
            case TutorialActionTypes.LockGameArea:
            case TutorialActionTypes.UnlockGameArea:
            case TutorialActionTypes.CTAGameArea:
                return ((GameAreas)(short)int.Parse(p)).ToString();
            case TutorialActionTypes.WaitForCondition:
                if (index == 0)
                {
                    return ((TutorialConditionTypes)int.Parse(p)).ToString();
                }
                break;
            case TutorialActionTypes.NavigateDungeonTo:
            {
                if (index == 0)
                {
                    return ((EnvironmentIndex) int.Parse(p)).ToString();
                }
                if (index == 1)
                {
                    // The second NavigateDungeonTo parameter is a room number, looked up with a
                    // fixed first argument of 0 and then translated.
                    return Singleton<Localisation>.Instance.Translate(LocalisationStrings.GetRoomName(0,int.Parse(p)));
                }
                break;
            }
            case TutorialActionTypes.FingerElement:
            {
                if (index == 0)
                    return ((FingerDirection) int.Parse(p)).ToString();
                break;
            }
        }
        // Any other type or position falls through to the raw string.
        return p;
    }

    /// <summary>
    /// For conditions, only CurrentPopup is decoded, and it is decoded at every position, not just
    /// the first.
    /// </summary>
    private string GetParameter(string p, TutorialConditionData action, int index)
    {
        var conditionType = action.ConditionType;
        switch (conditionType)
        {
            case TutorialConditionTypes.CurrentPopup:
                {
                    return ((PopupType)int.Parse( p )).ToString();
                }
        }
        return p;
    }

    /// <summary>
    /// Uses the same layout and separators as GetActionsText.
    /// </summary>
    private string GetConditionText(List<TutorialConditionData> data)
    {
        var finalString = string.Empty;
        for (var iAction = 0; iAction < data.Count; iAction++)
        {
            var action = data[iAction];

            var name = string.Format("<color='grey'><b>Type:</b></color> {0}", action.ConditionType);
            if (action.Parameters.Length > 0)
            {
                var parameters = "<color='grey'><b>Parameters:</b></color>";
                for (var iParameter = 0; iParameter < action.Parameters.Length; iParameter++)
                {
                    var parameter = string.Format("{0}", GetParameter(action.Parameters[iParameter], action, iParameter));
                    parameters += "\n\t" + parameter;
                }
                finalString += string.Format("{0}\n{1}\n", name, parameters);
            }
            if (iAction + 1 < data.Count)
            {
                finalString += "\n";
            }
        }
        return finalString;
    }

    /// <summary>
    /// No refresh follows here, so the labels keep the old state until Populate runs again.
    /// </summary>
    public void SkipButtonPressed()
    {
        m_manager.Skip();
    }

    public void ResetAll()
    {
        ManagerCollection.Get<TutorialManager>().DebugResetAll();
        Populate();
    }

    public void ResetCurrentNUF()
    {
        ManagerCollection.Get<TutorialManager>().DebugResetTutorial(CurrentTutorial().TutorialID);
        Populate();
    }

    public void SkipCurrentNUF()
    {
        var tutorialId = CurrentTutorial().TutorialID;
        var tutorialManager = ManagerCollection.Get<TutorialManager>();
        var currentTutorial = tutorialManager.DEBUGGetTutorial(tutorialId);

        // We want to skip all actions except any that refer to rigging a scene or waiting for player input
        string[] ignored = { "wait", "interaction", "darkenate", "finger", "PrestigeBackAction", "NUFPrestigePerform", "message", "NUFForceRaidTapToWin"};

        // Matching is a case-insensitive substring test on the action's class name, so any name
        // containing "Finger" matches "finger". Matching actions are left out; every other action
        // is performed and then tidied up in list order, and afterwards the tutorial is marked
        // completed and saved. If no tutorial is found for the ID, nothing happens, not even a
        // refresh.
        if (currentTutorial != null)
        {
            var actions = currentTutorial.DEBUG_Actions();
            for (int i = 0; i < actions.Count; ++i)
            {
                var action = actions[i];
                var typeName = action.GetType().Name;
                if(!ContainsIgnoreCase(typeName, ignored))
                {
                    action.Perform();
                    action.TidyUp();
                }
            }

            tutorialManager.MarkAndSaveCompleted(tutorialId);
            Populate();
        }
    }

    /// <summary>
    /// Uses the same wrap-around as the mission tab: with 4 options, decrementing from 0 gives 3,
    /// and zero options makes the modulo throw.
    /// </summary>
    public void IncreaseTutorialIndex(bool increment)
    {
        var index = m_tutorialDropDown.value;
        var count = m_tutorialDropDown.options.Count;
        if (increment)
        {
            m_tutorialDropDown.value = (index + 1 + count) % count;
        }
        else
        {
            m_tutorialDropDown.value = (index - 1 + count) % count;
        }

        Populate();
    }

    public override void SaveProfile()
    {
        KeyValueStorage.SetValue("DebugNUF.SelectedTutorial" , m_tutorialDropDown.value );
    }

    public override void LoadProfile()
    {
        // The default is 0, and a stored value must be an int for the cast to succeed.
        m_tutorialDropDown.value = (int)KeyValueStorage.GetValue("DebugNUF.SelectedTutorial",0);
    }


    /// <summary>
    /// Returns true on the first value found anywhere in the text under OrdinalIgnoreCase; an empty
    /// values array gives false.
    /// </summary>
    private static bool ContainsIgnoreCase(string text, string[] values)
    {
        for (int i = 0; i < values.Length; i++)
        {
            if (text.IndexOf( values[i], StringComparison.OrdinalIgnoreCase ) >= 0 )
            {
                return true;
            }
        }
        return false;
    }
}
