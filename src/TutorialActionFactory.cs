/*
 * Converts one TutorialActionData row into a concrete TutorialAction. It switches on ActionType
 * and reads the string Parameters array by position: integers through int.Parse, enum values by
 * casting those integers, flags through bool.Parse and decimals with the invariant culture.
 * DataTutorial calls it once for each action in its list. Unmapped types log an error and return
 * null, while a short array or text that cannot be parsed throws out of the method without being
 * caught.
 */
using System;
using System.Globalization;

using UnityEngine;

public static class TutorialActionFactory
{
    /// <summary>
    /// Each action type fixes its own parameter count and order, and nothing checks them first: a
    /// missing entry raises IndexOutOfRangeException and a malformed number raises FormatException.
    /// </summary>
    public static TutorialAction CreateCondition(TutorialActionData data)
    {
        // Only this local may be swapped for a padded copy below; data.Parameters itself is never
        // reassigned or written.
        string[] values = data.Parameters;
        // Stays null only when the default case runs, so a null result marks an unmapped
        // ActionType.
        TutorialAction newCondition = null;

        switch (data.ActionType)
        {
            // Passes the first parameter through as a string; further entries are ignored, as in
            // each single-string case here.
            case TutorialActionTypes.DebugLog:
            {

                newCondition = new DebugLogAction(values[0]);
                break;
            }

            case TutorialActionTypes.TutorialMessage:
            {
                // A row with three parameters gets Faction.Null.ToString() appended as its fourth,
                // and the first three are kept; with fewer than three, reading values[2] still
                // throws.
                if(values.Length < 4)
                {
                    values = new string[] { values[0], values[1], values[2], Faction.Null.ToString() };
                }

                // The four positions map in order to ID, Character, Face and Faction, all kept as
                // strings.
                TutorialSpeechData speechData = new TutorialSpeechData()
                {
                    ID = values[0],
                    Character = values[1],
                    Face = values[2],
                    Faction = values[3]
                };

                newCondition = new TutorialMessageAction(speechData);
                break;
            }

            // Parameterless actions like this one never read Parameters, so extra entries in the
            // data have no effect.
            case TutorialActionTypes.RequestPushIOS:
            {
                newCondition = new TutorialPushPermissionAction();
                break;
            }

            // The first parameter is parsed as int, narrowed to short, then cast to GameAreas; in
            // an unchecked context narrowing keeps the low 16 bits, so "5" and "65541" both give
            // 5.
            case TutorialActionTypes.UnlockGameArea:
            {
                newCondition = new UnlockGameAreaAction((GameAreas)(short)int.Parse(values[0]));
                break;
            }

            // Same int-to-short-to-GameAreas conversion as UnlockGameArea.
            case TutorialActionTypes.LockGameArea:
            {
                newCondition = new LockGameAreaAction((GameAreas)(short)int.Parse(values[0]));
                break;
            }

            // Same GameAreas conversion; the four game-area cases differ only in the action class
            // they build.
            case TutorialActionTypes.CTAGameArea:
            {
                newCondition = new CTAGameAreaAction((GameAreas)(short)int.Parse(values[0]));
                break;
            }

            case TutorialActionTypes.ClearCTAGameArea:
            {
                newCondition = new ClearCTAGameAreaAction((GameAreas)(short)int.Parse(values[0]));
                break;
            }

            // Needs two string parameters, passed through in order without parsing.
            case TutorialActionTypes.Darkenate:
            {
                newCondition = new TutorialDarkenateAction(values[0], values[1]);
                break;
            }

            case TutorialActionTypes.HideDarkenator:
            {
                newCondition = new TutorialHideDarkenatorAction();
                break;
            }

            // The integer is cast to PopupType with no range check, so a number matching no
            // declared member still yields a PopupType value instead of an error.
            case TutorialActionTypes.WaitForPopup:
            {
                newCondition = new WaitForPopupAction((PopupType)int.Parse(values[0]));
                break;
            }

            // Same PopupType parsing as WaitForPopup.
            case TutorialActionTypes.WaitForPopupClosed:
            {
                newCondition = new WaitForPopupCloseAction((PopupType)int.Parse(values[0]));
                break;
            }

            // Same PopupType parsing as WaitForPopup; ClosePopup below reads its parameter the
            // same way.
            case TutorialActionTypes.OpenPopup:
            {
                newCondition = new OpenPopupAction((PopupType)int.Parse(values[0]));
                break;
            }

            case TutorialActionTypes.AwardFreeSpin:
            {
                newCondition = new AwardFreeIVISpinAction();
                break;
            }

            case TutorialActionTypes.WaitForSuperchargerSpin:
            {
                newCondition = new WaitForSuperchargerSpinAction();
                break;
            }

            case TutorialActionTypes.WaitForSuperchargerRolled:
            {
                newCondition = new WaitForSuperchargerRolled();
                break;
            }

            // Reads int, int and bool in that order; bool.Parse accepts "true" or "False" in any
            // letter case but throws on "1" or "yes".
            case TutorialActionTypes.ForceNextRaid:
            {
                newCondition = new ForceNextRaidAction(int.Parse(values[0]), int.Parse(values[1]), bool.Parse(values[2]));
                break;
            }

            // Takes one string parameter, passed through unparsed.
            case TutorialActionTypes.MarkAndSaveTutorial:
            {
                newCondition = new ManualSaveAction(values[0]);
                break;
            }

            // Two integers, read from positions 0 and 1 in that order.
            case TutorialActionTypes.NavigateDungeonTo:
            {
                newCondition = new NavigateDungeonToAction(int.Parse(values[0]), int.Parse(values[1]));
                break;
            }

            // One string parameter, handed to the action as it is.
            case TutorialActionTypes.ForceNextFreeChest:
            {
                newCondition = new ForceNextFreeChestAction(values[0]);
                break;
            }

            // One integer parameter; int.Parse uses the current culture, which reads plain digits
            // such as "2" the same everywhere.
            case TutorialActionTypes.ForceNextIVISpinMultiplier:
            {
                newCondition = new ForceNextIVISpinMultiplier(int.Parse(values[0]));
                break;
            }

            case TutorialActionTypes.NUFPrestigeStart:
            {
                newCondition = new NUFPrestigeStart();
                break;
            }

            case TutorialActionTypes.NUFPrestigePerform:
            {
                newCondition = new NUFPrestigePerform();
                break;
            }

            case TutorialActionTypes.StartFirstTimeOffer:
            {
                newCondition = new StartFirstTimeOfferAction();
                break;
            }

            case TutorialActionTypes.ResetUpgradeCounter:
            {
                newCondition = new ResetUpgradeCounterAction();
                break;
            }

            // One decimal parameter; text such as "abc" throws FormatException, as in the integer
            // cases.
            case TutorialActionTypes.WaitForSeconds:
            {
                // float.Parse uses the invariant culture, so "1.5" reads the same on a device
                // whose decimal separator is a comma.
                newCondition = new WaitForSecondsAction(float.Parse(values[0], CultureInfo.InvariantCulture));
                break;
            }

            case TutorialActionTypes.ClosePopup:
            {
                newCondition = new ClosePopupAction((PopupType)int.Parse(values[0]));
                break;
            }

            case TutorialActionTypes.ScrollMonsterCollection:
            {
                newCondition = new ScrollMonsterCollectionAction(values[0]);
                break;
            }

            // One bool parameter parsed with bool.Parse.
            case TutorialActionTypes.WaitForMonsterSelectionAnimation:
            {
                newCondition = new WaitForMonsterSelectionAnimationAction(bool.Parse(values[0]));
                break;
            }

            case TutorialActionTypes.WaitForMonsterLevelUp:
            {
                newCondition = new WaitForMonsterLevelUpAction();
                break;
            }

            // Two parameters, an integer cast to PrestigeMenuScreen.State and then a bool, the
            // same pair of types PrestigeStateCondition takes.
            case TutorialActionTypes.WaitForPrestigeState:
            {
                newCondition = new WaitForPrestigeStateAction((PrestigeMenuScreen.State)int.Parse(values[0]), bool.Parse(values[1]));
                break;
            }

            // One string parameter passed to the action unchanged.
            case TutorialActionTypes.LimitInteraction:
            {
                newCondition = new TutorialOverrideInteractionAction(values[0]);
                break;
            }

            case TutorialActionTypes.RestoreInteraction:
            {
                newCondition = new TutorialRestoreInteractionAction();
                break;
            }

            // Integer cast to DefenderSelection.DefenderState with no range check.
            case TutorialActionTypes.WaitForDefenderPicker:
            {
                newCondition = new WaitForDefenderPickerAction((DefenderSelection.DefenderState)int.Parse(values[0]));
                break;
            }

            // First an integer cast to FingerDirection, then a string, in that order.
            case TutorialActionTypes.FingerElement:
            {
                newCondition = new FingerElementAction((FingerDirection)int.Parse(values[0]), values[1]);
                break;
            }

            case TutorialActionTypes.HideFinger:
            {
                newCondition = new HideFingerAction();
                break;
            }

            // First an integer cast to TutorialConditionTypes, then a second string handed over as
            // it is.
            case TutorialActionTypes.WaitForCondition:
            {
                newCondition = new WaitForConditionAction((TutorialConditionTypes)int.Parse(values[0]), values[1]);
                break;
            }

            // Three parameters: two integers, then a float parsed with the invariant culture as in
            // WaitForSeconds.
            case TutorialActionTypes.NUFForceRaidTapToWin:
            {
                newCondition = new NUFForceRaidTapToWin(int.Parse(values[0]), int.Parse(values[1]), float.Parse(values[2], CultureInfo.InvariantCulture));
                break;
            }

            // One integer parameter.
            case TutorialActionTypes.WaitForEnvironment:
            {
                newCondition = new WaitForEnvironmentAction(int.Parse(values[0]));
                break;
            }

            // Comment rows still yield a non-null action, so they never reach the default branch
            // or its error log.
            case TutorialActionTypes.Comment:
            {
                newCondition = new StubTutorialAction();
                break;
            }

            case TutorialActionTypes.HidePrestigeBack:
            {
                newCondition = new HidePrestigeBackAction();
                break;
            }

            case TutorialActionTypes.WaitForRelics:
            {
                newCondition = new WaitForRelicsAction(int.Parse(values[0]));
                break;
            }

            // Integer cast to PVPHubPopupNew.PageType, the same enum WaitForPVPHubPageCondition
            // compares against.
            case TutorialActionTypes.WaitForPVPHubPage:
            {
                newCondition = new WaitForPVPHubPageAction((PVPHubPopupNew.PageType)int.Parse(values[0]));
                break;
            }

            case TutorialActionTypes.ReviveAllCharacters:
            {
                newCondition = new ReviveAllCharactersAction();
                break;
            }

            case TutorialActionTypes.WaitForAssignedAttackers:
            {
                newCondition = new WaitForAssignedAttackersAction();
                break;
            }

            // Integer cast to CoroutineAction's nested CoroutineTypes enum.
            case TutorialActionTypes.Coroutine:
            {
                newCondition = new CoroutineAction((CoroutineAction.CoroutineTypes)int.Parse(values[0]));
                break;
            }

            // One string parameter passed through unparsed.
            case TutorialActionTypes.GiveChestReward:
            {
                newCondition = new GiveChestRewardAction(values[0]);
                break;
            }

            case TutorialActionTypes.GiveMinimumCurrencyForNextRelic:
            {
                newCondition = new GiveMinimumCurrencyForNextRelic();
                break;
            }

            // First an integer cast to Currency, then the amount as a double.
            case TutorialActionTypes.SetMinimumCurrency:
            {
                // double.Parse uses the invariant culture in the same way as the float parameters.
                newCondition = new SetMinimumCurrencyAction((Currency)int.Parse(values[0]), double.Parse(values[1], CultureInfo.InvariantCulture));
                break;
            }

            case TutorialActionTypes.TrackProgress:
            {
                newCondition = new TrackProgressAction();
                break;
            }

            case TutorialActionTypes.ForceRefreshCanvases:
            {
                newCondition = new ForceRefreshCanvasesAction();
                break;
            }

            case TutorialActionTypes.WaitForPrestige:
            {
                newCondition = new WaitForPrestigeAction();
                break;
            }

            case TutorialActionTypes.WaitForNUFPrestigeFinish:
            {
                newCondition = new WaitForNUFPrestigeFinish();
                break;
            }

            case TutorialActionTypes.ForceCloudSave:
            {
                newCondition = new ManualCloudSaveAction();
                break;
            }

            case TutorialActionTypes.WaitForPVPDefenseOpen:
            {
                newCondition = new WaitForPVPDefenseOpenAction();
                break;
            }

            case TutorialActionTypes.WaitForPVPDefenseSetup:
            {
                newCondition = new WaitForDefenseSetupAction();
                break;
            }

            case TutorialActionTypes.ShowLimitedTimeOfferPopup:
            {
                newCondition = new ShowLimitedTimeOfferPopupAction();
                break;
            }

            case TutorialActionTypes.CancelPrestige:
            {
                newCondition = new CancelPrestigeAction();
                break;
            }

            case TutorialActionTypes.PostponeAudits:
            {
                newCondition = new PostponeAuditsAction();
                break;
            }

            // One bool parameter; bool.Parse rejects any text other than true or false.
            case TutorialActionTypes.EnableBackButtonOverride:
            {
                newCondition = new TutorialAllowBackButtonOverride(bool.Parse(values[0]));
                break;
            }

            case TutorialActionTypes.WaitForSchoolRankOpen:
            {
                newCondition = new WaitForSchoolRankOpenAction();
                break;
            }

            // Each of the two trigger cases forwards its single string parameter unchanged.
            case TutorialActionTypes.TriggerCodeFromTutorial:
            {
                newCondition = new TriggerCodeFromTutorial(values[0]);
                break;
            }

            case TutorialActionTypes.TriggerEventAnalytics:
            {
                newCondition = new TriggerEventAnalytics(values[0]);
                break;
            }
            // No parameters are read for this action.
            case TutorialActionTypes.StartPetOffer:
               {
                   newCondition = new StartPetOfferAction();
                   break;   
               }
            // An unmapped type is logged with its name and leaves the result null; nothing is
            // thrown here.
            default:
            {
                DKCLog.Error("Missing mapping for Tutorial Action Type: " + data.ActionType + " in TutorialActionFactory", new object[0]);
                break;
            }
        }

        // Null for an unmapped type, otherwise the single action built by the matching case.
        return newCondition;
    }
}
