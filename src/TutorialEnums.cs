/// <summary>
/// Tutorial steps are named by an action type and gated by condition types, and a tutorial's
/// progress is one of four states; action and condition types start at 1, so the default value 0
/// names no member of either.
/// </summary>
public enum TutorialActionTypes : int
{
    DebugLog = 1,
    TutorialMessage = 2,
    RequestPushIOS = 3,
    UnlockGameArea = 4,
    CTAGameArea = 5,
    Darkenate = 6,
    HideDarkenator = 7,
    WaitForPopup = 8,
    AwardFreeSpin = 9,
    WaitForSuperchargerSpin = 10,
    WaitForSuperchargerRolled = 11,
    WaitForPopupClosed = 12,
    ForceNextRaid = 13,
    LockGameArea = 14,
    MarkAndSaveTutorial = 15,
    OpenPopup = 16,
    NavigateDungeonTo = 17,
    ForceNextFreeChest = 18,
    ForceNextIVISpinMultiplier = 19,
    NUFPrestigeStart = 20,
    StartFirstTimeOffer = 21,
    ResetUpgradeCounter = 22,
    WaitForSeconds = 23,
    NUFPrestigePerform = 24,
    ClosePopup = 25,
    ScrollMonsterCollection = 26,
    WaitForMonsterSelectionAnimation = 27,
    WaitForMonsterLevelUp = 28,
    WaitForPrestigeState = 29,
    LimitInteraction = 30,
    RestoreInteraction = 31,
    WaitForDefenderPicker = 32,
    FingerElement = 33,
    HideFinger = 34,
    WaitForCondition = 35,
    NUFForceRaidTapToWin = 36,
    WaitForEnvironment = 37,
    HidePrestigeBack = 38,
    WaitForRelics = 39,
    WaitForPVPHubPage = 40,
    ReviveAllCharacters = 41,
    WaitForAssignedAttackers = 42,
    Coroutine = 43,
    TrackProgress = 44,
    ForceRefreshCanvases = 45,
    WaitForPrestige = 46,
    WaitForNUFPrestigeFinish = 47,
    ForceCloudSave = 48,
    GiveChestReward = 49,
    WaitForPVPDefenseOpen = 50,
    WaitForPVPDefenseSetup = 51,
    ShowLimitedTimeOfferPopup = 52,
    SetMinimumCurrency = 53,
    GiveMinimumCurrencyForNextRelic = 54,
    ClearCTAGameArea = 55,
    CancelPrestige = 56,
    PostponeAudits = 57,
    EnableBackButtonOverride = 58,
    WaitForSchoolRankOpen = 59,
    TriggerCodeFromTutorial = 60,
    TriggerEventAnalytics = 61,
    StartPetOffer = 62,
    /// <summary>
    /// Comment sits at 9999, far above the other actions, which run 1 to 62 without gaps.
    /// </summary>
    Comment = 9999,
}

public enum TutorialConditionTypes : int
{
    GoldAmount = 1,
    TutorialCompleted = 2,
    UpgradeCount = 3,
    RoomLevel = 4,
    RoomsOwned = 5,
    Platform = 6,
    WheelSpun = 7,
    CurrentPopup = 8,
    AssignedDefenders = 9,
    RaidStatus = 10,
    LocationUnlocked = 11,
    RaidsCompleted = 12,
    UpgradesSinceLastStep = 13,
    RaidPastPoint = 14,
    OwnedMonsters = 15,
    OwnDefendersOfRarity = 16,
    AssignedDefendersOfRarity = 17,
    InOwnDungeon = 18,
    OnlineStatus = 19,
    DeadDefenders = 20,
    PVPRaidsWon = 21,
    PVPEventStatus = 22,
    CanAffordLocation = 23,
    CurrentLocation = 24,
    PlaytimeSeconds = 25,
    AfterTutorialCompleted = 26,
    CanAffordChestCondition = 27,
    PurchasesMadeCondition = 28,
    /// <summary>
    /// 29 is unassigned: PurchasesMadeCondition is 28 and FullyAssignedDefenders 30, so condition
    /// numbers are not a count of members.
    /// </summary>
    FullyAssignedDefenders = 30,
    InDefenseSetup = 31,
    TrapsCount = 32,
    SpellCardsCount = 33,
    /// <summary>
    /// WaitForPvpHubPage is a condition at 34, and WaitForPVPHubPage is an action at 40; the two
    /// enums number their members independently.
    /// </summary>
    WaitForPvpHubPage = 34,
    CanAffordRoomCondition = 35,
    RelicCount = 36,
    CurrencyAmount = 37,
    LifetimePrestiges = 38,
    CanAffordRelic = 39,
    PrestigeState = 40,
    SchoolRankPlacement = 41,
    FirstTimeOfferExpired = 42,
}

public enum TutorialStates : int
{
    /// <summary>
    /// Idle is 0, the default value, and the states rise in order to Completed at 3, so
    /// FinishedForNow at 2 lies between Running and Completed.
    /// </summary>
    Idle = 0,
    Running = 1,
    FinishedForNow = 2,
    Completed = 3,
}
