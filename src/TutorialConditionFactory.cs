/*
 * Builds TutorialCondition objects from a condition type and positional string parameters, which
 * come either from TutorialConditionData or from a caller such as WaitForConditionAction that
 * splits a '|' separated string. Each case parses its own parameters and passes them to one
 * condition constructor. Integer parameters are cast straight to enums, so the stored number must
 * match the enum's underlying value. An unmapped type logs an error and returns null.
 */
using System;
using System.Globalization;

public static class TutorialConditionFactory
{
    public static TutorialCondition CreateCondition(TutorialConditionData data)
    {
        return CreateCondition(data.ConditionType, data.Parameters);
    }

    /// <summary>
    /// Parameters are read by index: too few entries throw IndexOutOfRangeException, and text that
    /// won't parse throws FormatException; neither is caught here. WheelSpun,
    /// FullyAssignedDefenders and InDefenseSetup ignore the array.
    /// </summary>
    public static TutorialCondition CreateCondition(TutorialConditionTypes type ,string[] paramSplit)
    {
        TutorialCondition newCondition = null;

        switch (type)
        {
            case TutorialConditionTypes.GoldAmount:
                // Doubles and floats are parsed with InvariantCulture, so "1500.5" reads the same
                // on every device locale; the int.Parse calls use the current culture.
                newCondition = new GoldCondition(double.Parse(paramSplit[0], CultureInfo.InvariantCulture));
                break;

            case TutorialConditionTypes.CurrencyAmount:
                // Amount first, then currency, for example "250|2" gives 250.0 and (Currency)2.
                newCondition = new CurrencyCondition(double.Parse(paramSplit[0], CultureInfo.InvariantCulture), (Currency)int.Parse(paramSplit[1]));
                break;

            case TutorialConditionTypes.TutorialCompleted:
                // The string parameter is passed through unparsed.
                newCondition = new TutorialCompletedCondition(paramSplit[0]);
                break;

            case TutorialConditionTypes.UpgradeCount:
                newCondition = new UpgradeCountCondition(int.Parse(paramSplit[0]));
                break;

            case TutorialConditionTypes.RoomLevel:
                newCondition = new RoomLevelCondition(int.Parse(paramSplit[0]));
                break;

            case TutorialConditionTypes.RoomsOwned:
                newCondition = new RoomsOwnedCountCondition(int.Parse(paramSplit[0]));
                break;

            case TutorialConditionTypes.PurchasesMadeCondition:
                newCondition = new PurchasesMadeCondition(int.Parse(paramSplit[0]));
                break;

            case TutorialConditionTypes.Platform:
                newCondition = new PlatformCondition((PlatformCondition.PlatformType)int.Parse(paramSplit[0]));
                break;

            case TutorialConditionTypes.WheelSpun:
                newCondition = new WheelSpunCondition();
                break;
                
            case TutorialConditionTypes.CurrentPopup:
                newCondition = new CurrentPopupCondition( (PopupType)int.Parse(paramSplit[0]));
                break;

            case TutorialConditionTypes.AssignedDefenders:
                newCondition = new AssignedDefendersCount(int.Parse(paramSplit[0]));
                break;

            case TutorialConditionTypes.RaidStatus:
                newCondition = new RaidStatusCondition((RaidStatusCondition.RaidStatus)int.Parse(paramSplit[0]));
                break;

            case TutorialConditionTypes.LocationUnlocked:
                newCondition = new LocationUnlockedCondition(int.Parse(paramSplit[0]));
                break;

            case TutorialConditionTypes.RaidsCompleted:
                newCondition = new RaidsCompletedCondition(int.Parse(paramSplit[0]));
                break;

            case TutorialConditionTypes.UpgradesSinceLastStep:
                newCondition = new UpgradesSinceLastStepCondition(int.Parse(paramSplit[0]));
                break;

            case TutorialConditionTypes.RaidPastPoint:
                // Three parameters, for example "3|7|0.5" gives 3, 7 and 0.5f.
                newCondition = new RaidPastPointCondition(int.Parse(paramSplit[0]), int.Parse(paramSplit[1]), float.Parse(paramSplit[2], CultureInfo.InvariantCulture));
                break;

            case TutorialConditionTypes.OwnedMonsters:
                newCondition = new OwnedDefendersCountCondition(int.Parse(paramSplit[0]));
                break;

            case TutorialConditionTypes.OwnDefendersOfRarity:
                newCondition = new OwnDefendersOfRarityCondition((Rarity)int.Parse(paramSplit[0]), int.Parse(paramSplit[1]));
                break;

            case TutorialConditionTypes.AssignedDefendersOfRarity:
                newCondition = new AssignedDefendersOfRarityCount((Rarity)int.Parse(paramSplit[0]), int.Parse(paramSplit[1]));
                break;

            case TutorialConditionTypes.InOwnDungeon:
                // bool.Parse accepts "true" or "false" in any letter case and throws on anything
                // else.
                newCondition = new InOwnDungeonCondition(bool.Parse(paramSplit[0]));
                break;

            case TutorialConditionTypes.OnlineStatus:
                newCondition = new OnlineStatusCondition(bool.Parse(paramSplit[0]));
                break;

            case TutorialConditionTypes.DeadDefenders:
                newCondition = new DeadDefendersCountCondition(int.Parse(paramSplit[0]));
                break;

            case TutorialConditionTypes.PVPRaidsWon:
                newCondition = new PVPRaidsWonCondition(int.Parse(paramSplit[0]));
                break;

            case TutorialConditionTypes.PVPEventStatus:
                newCondition = new PVPEventStatusCondition(bool.Parse(paramSplit[0]));
                break;

            case TutorialConditionTypes.CanAffordLocation:
                newCondition = new CanAffordLocationCondition(int.Parse(paramSplit[0]));
                break;

            case TutorialConditionTypes.CurrentLocation:
                newCondition = new CurrentLocationCondition(int.Parse(paramSplit[0]));
                break;

            case TutorialConditionTypes.PlaytimeSeconds:
                newCondition = new TimeCondition(int.Parse(paramSplit[0]));
                break;

            case TutorialConditionTypes.AfterTutorialCompleted:
                // A tutorial name, then a double parsed with InvariantCulture.
                newCondition = new AfterTutorialCompletedCondition(paramSplit[0], double.Parse(paramSplit[1], CultureInfo.InvariantCulture));
                break;

            case TutorialConditionTypes.CanAffordChestCondition:
                newCondition = new CanAffordChestCondition(paramSplit[0]);
                break;

            case TutorialConditionTypes.FullyAssignedDefenders:
                newCondition = new FullyAssignedDefendersCondition();
                break;
            case TutorialConditionTypes.InDefenseSetup:
                newCondition = new InDefenseSetupCondition();
                break;
            case TutorialConditionTypes.TrapsCount:
                newCondition = new TrapsOwnedCondition(int.Parse(paramSplit[0]));
                break;
            case TutorialConditionTypes.SpellCardsCount:
                newCondition = new SpellCardsOwnedCondition(int.Parse(paramSplit[0]));
                break;

            case TutorialConditionTypes.WaitForPvpHubPage:
                newCondition = new WaitForPVPHubPageCondition((PVPHubPopupNew.PageType)int.Parse(paramSplit[0]));
                break;

            case TutorialConditionTypes.CanAffordRoomCondition:
                newCondition = new CanAffordRoomCondition(int.Parse(paramSplit[0]), int.Parse(paramSplit[1]));
                break;
            case TutorialConditionTypes.RelicCount:
                newCondition = new RelicCountCondition(int.Parse(paramSplit[0]));
                break;

            case TutorialConditionTypes.LifetimePrestiges:
                newCondition = new LifetimePrestigesCondition(int.Parse(paramSplit[0]), bool.Parse(paramSplit[1]));
                break;

            case TutorialConditionTypes.CanAffordRelic:
                newCondition = new CanAffordRelicCondition(bool.Parse(paramSplit[0]));
                break;
            case TutorialConditionTypes.PrestigeState:
                newCondition = new PrestigeStateCondition((PrestigeMenuScreen.State)int.Parse(paramSplit[0]), bool.Parse(paramSplit[1]));
                break;

            case TutorialConditionTypes.SchoolRankPlacement:
                newCondition = new SchoolRankingsCondition(int.Parse(paramSplit[0]));
                break;
            case TutorialConditionTypes.FirstTimeOfferExpired:
                newCondition = new FirstTimeOfferExpiredCondition(bool.Parse(paramSplit[0]));
                break;

            // The condition stays null, so callers receive null for this type.
            default: DKCLog.Error("Missing mapping for Tutorial Condition Type: " + type + " in TutorialConditionFactory"); break;
        }

        return newCondition;
    }
}
