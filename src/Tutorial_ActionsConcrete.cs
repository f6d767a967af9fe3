using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Clicker.Core;
using MelriLor.Core;

// For keeping any SMALL concrete action classes which do not warrant their own file

public class WaitForPVPHubPageAction : TutorialCoroutineAction
{
    PVPHubPopupNew.PageType m_page;

    public WaitForPVPHubPageAction(PVPHubPopupNew.PageType page)
    {
        m_page = page;
    }

    protected override IEnumerator PerformRoutine()
    {
        PVPHubPopupNew popup = ManagerCollection.Get<SceneTransitionManager>().GetCurrentPopup<PVPHubPopupNew>();

        // The popup is fetched once before waiting, so this relies on the hub popup already being
        // the current popup.
        yield return new WaitUntil(() => { return popup.CurrentPage != null && popup.CurrentPage.Type == m_page; });

        // One extra frame lets the newly shown page finish updating before the next step.
        yield return null; // Give page a CHANCE to update
    }
}

public class WaitForRelicsAction : TutorialCoroutineAction
{
    int m_relicCount;

    public WaitForRelicsAction(int count)
    {
        m_relicCount = count;
    }

    protected override IEnumerator PerformRoutine()
    {
        // Count is compared with >=, so the step also ends at once if the player already owns
        // enough relics.
        yield return new WaitUntil(() => { return ManagerCollection.Get<ArtifactManager>().OwnedArtifacts.Count >= m_relicCount; });
    }
}

public class WaitForSchoolRankOpenAction : TutorialCoroutineAction
{
    public WaitForSchoolRankOpenAction()
    {
    }

    protected override IEnumerator PerformRoutine()
    {
        yield return new WaitUntil(() => { return ManagerCollection.Get<SchoolRankManager>().SchoolRankTab.activeSelf; });

        yield return null; // Give page a CHANCE to update
    }
}

public class WaitForSecondsAction : TutorialCoroutineAction
{
    private float m_duration;

    public WaitForSecondsAction(float duration)
    {
        m_duration = duration;
    }

    protected override IEnumerator PerformRoutine()
    {
        yield return new WaitForSeconds(m_duration);
    }
}

public class WaitForSuperchargerRolled : TutorialAction
{
    public WaitForSuperchargerRolled()
    {
    }

    public override void Perform()
    {
        // Finishes on the first roll event; TidyUp must remove the handler so later rolls do not
        // call Finished again.
        ManagerCollection.Get<SuperChargerManager>().OnMultiplierRolled += OnMultiplierRolled;
    }

    public sealed override void TidyUp()
    {
        ManagerCollection.Get<SuperChargerManager>().OnMultiplierRolled -= OnMultiplierRolled;
    }

    void OnMultiplierRolled()
    {
        Finished();
    }
}

public class WaitForSuperchargerSpinAction : TutorialAction
{
    public WaitForSuperchargerSpinAction()
    {
    }

    public override void Perform()
    {
        // Same pattern on the change event; unsubscribing in TidyUp keeps a finished step from
        // being reused by later spins.
        ManagerCollection.Get<SuperChargerManager>().OnMultiplierChanged += OnMultiplierChanged;
    }

    public sealed override void TidyUp()
    {
        ManagerCollection.Get<SuperChargerManager>().OnMultiplierChanged -= OnMultiplierChanged;
    }

    void OnMultiplierChanged()
    {
        Finished();
    }

}

public class AwardFreeIVISpinAction : InstantTutorialAction
{
    public AwardFreeIVISpinAction()
    {
    }

    protected override void PerformInstant()
    {
        ManagerCollection.Get<SuperChargerManager>().AwardFreeSpin();
    }
}

public class CancelPrestigeAction : InstantTutorialAction
{
    public CancelPrestigeAction()
    { }

    protected override void PerformInstant()
    {
        PrestigeMenuScreen currentPopup = ManagerCollection.Get<SceneTransitionManager>().GetCurrentPopup<PrestigeMenuScreen>();
        currentPopup.CancelPrestige();
    }
}

public class ClearCTAGameAreaAction : InstantTutorialAction
{
    private GameAreas m_gameArea = GameAreas.Invalid;

    public ClearCTAGameAreaAction(GameAreas area)
    {
        m_gameArea = area;
    }

    protected override void PerformInstant()
    {
        ManagerCollection.Get<GameAreaManager>().CTAArea(m_gameArea, false);
    }
}

public class ClosePopupAction : InstantTutorialAction
{
    private PopupType m_popupType;

    public ClosePopupAction(PopupType popupType)
    { 
        m_popupType = popupType;
    }

    protected override void PerformInstant()
    {
        ManagerCollection.Get<SceneTransitionManager>().ClosePopupOrSection(m_popupType);
    }
}

public class CTAGameAreaAction : InstantTutorialAction
{
    private GameAreas m_gameArea = GameAreas.Invalid;

    public CTAGameAreaAction(GameAreas area)
    {
        m_gameArea = area;
    }

    protected override void PerformInstant()
    {
        ManagerCollection.Get<GameAreaManager>().CTAArea(m_gameArea, true);
    }
}


public class DebugLogAction : InstantTutorialAction
{
    private string m_messageToLog = string.Empty;

    public DebugLogAction(string message)
    {
        m_messageToLog = message;
    }

    protected override void PerformInstant()
    {
        DKCLog.Debug(m_messageToLog);
    }
}

public class FingerElementAction : InstantTutorialAction
{
    private string m_targetID = string.Empty;
    private FingerDirection m_direction = FingerDirection.PointDown;

    public FingerElementAction(FingerDirection direction, string targetID)
    {
        m_targetID = targetID;
        m_direction = direction;
    }

    protected override void PerformInstant()
    {
        TutorialManager tutorialManager = ManagerCollection.Get<TutorialManager>();
        tutorialManager.ViewController.Finger(m_direction, m_targetID);
    }
}

public class ForceNextFreeChestAction : InstantTutorialAction
{
    private string m_chestId = string.Empty;

    public ForceNextFreeChestAction(string chestId)
    {
        m_chestId = chestId;
    }

    protected override void PerformInstant()
    {
        ManagerCollection.Get<FreeChestManager>().ForceNextFreeChest(m_chestId);
        // The forced chest is set first, then made available, so the chest the player opens is the
        // forced one.
        ManagerCollection.Get<FreeChestManager>().SetChestAvailable();
    }
}

public class ForceNextIVISpinMultiplier : InstantTutorialAction
{
    private int m_multiplier = 1;

    public ForceNextIVISpinMultiplier(int multiplier)
    {
        m_multiplier = multiplier;
    }

    protected override void PerformInstant()
    {
        ManagerCollection.Get<SuperChargerManager>().ForceNextMultiplierValue(m_multiplier);
    }
}

public class ForceNextRaidAction : InstantTutorialAction
{
    bool m_autoStart;
    int m_raidIndex = EnvironmentManager.INVALID_ENVIRONMENT;
    int m_environmentIndex = EnvironmentManager.INVALID_ENVIRONMENT;

    public ForceNextRaidAction(int raidIndex, int environmentIndex, bool autoStart)
    {
        m_raidIndex = raidIndex;
        m_environmentIndex = environmentIndex;
        m_autoStart = autoStart;
    }
    protected override void PerformInstant()
    {
        // The environment is forced before the audit index for it, then the audit starts only if
        // requested.
        ManagerCollection.Get<AuditManager>().ForceSetNextAuditEnvironment(m_environmentIndex);
        ManagerCollection.Get<AuditManager>().ForceSetAuditIndexForEnvironment(m_environmentIndex, m_raidIndex);

        if (m_autoStart)
        {
            ManagerCollection.Get<AuditManager>().StartAudit();
        }
    }
}

public class ForceRefreshCanvasesAction : InstantTutorialAction
{
    public ForceRefreshCanvasesAction()
    { }

    protected override void PerformInstant()
    {
        Canvas.ForceUpdateCanvases();
    }
}

public class GiveChestRewardAction : InstantTutorialAction
{
    private string m_chestID = string.Empty;

    public GiveChestRewardAction(string chestID)
    {
        m_chestID = chestID;
    }

    protected override void PerformInstant()
    {
        RewardManager rewardManager = ManagerCollection.Get<RewardManager>();
        Chest chest = ManagerCollection.Get<ChestManager>().MakeChest(m_chestID);
        RewardContent rewardContent = rewardManager.CreateRewardContents(chest.Definition.RewardID, MultiplierTypes.All);
        rewardManager.ApplyRewardContents(rewardContent, EconomyTracking.Context.NUF);
    }
}

public class GiveMinimumCurrencyForNextRelic : InstantTutorialAction
{
    public GiveMinimumCurrencyForNextRelic()
    {
    }

    protected override void PerformInstant()
    {
        int requiredPrestige = ManagerCollection.Get<ArtifactManager>().NextArtifactCost;
        Wallet prestigeWallet = SingletonInstance<Profile>.Instance.GetWallet(Currency.PrestigeCurrency);

        // Only raises the balance to the next cost and never lowers a larger one.
        if(prestigeWallet.Value < requiredPrestige)
        {
            prestigeWallet.Set(requiredPrestige);
        }
    }
}

public class HideFingerAction : InstantTutorialAction
{
    public HideFingerAction() { }

    protected override void PerformInstant()
    {
        TutorialManager tutorialManager = ManagerCollection.Get<TutorialManager>();
        tutorialManager.ViewController.HideFinger();
    }
}

public class HidePrestigeBackAction : InstantTutorialAction
{
    public HidePrestigeBackAction()
    { }

    protected override void PerformInstant()
    {
        PrestigeMenuScreen currentPopup = ManagerCollection.Get<SceneTransitionManager>().GetCurrentPopup<PrestigeMenuScreen>();
        currentPopup.HideBackButton();
    }
}

public class LockGameAreaAction : InstantTutorialAction
{
    private GameAreas m_gameArea = GameAreas.Invalid;

    public LockGameAreaAction(GameAreas area)
    {
        m_gameArea = area;
    }

    protected override void PerformInstant()
    {
        ManagerCollection.Get<GameAreaManager>().LockArea(m_gameArea);
    }
}

public class ManualCloudSaveAction : InstantTutorialAction
{
    public ManualCloudSaveAction()
    { }

    protected override void PerformInstant()
    {
    }
}

public class ManualSaveAction : InstantTutorialAction
{
    private string m_tutorialId = string.Empty;

    public ManualSaveAction(string tutorialId)
    {
        m_tutorialId = tutorialId;
    }

    protected override void PerformInstant()
    {
        ManagerCollection.Get<TutorialManager>().MarkAndSaveCompleted(m_tutorialId);
    }
}

public class OpenPopupAction : InstantTutorialAction
{
    private PopupType m_popupType;

    public OpenPopupAction(PopupType popupType)
    { 
        m_popupType = popupType;
    }

    protected override void PerformInstant()
    {
        ManagerCollection.Get<SceneTransitionManager>().ShowPopup(m_popupType);
    }
}

public class PostponeAuditsAction : InstantTutorialAction
{
    public PostponeAuditsAction()
    {
    }

    protected override void PerformInstant()
    {
        RaidManager raidManager = ManagerCollection.Get<RaidManager>();
        raidManager.PostponeActiveRaids(true);
    }
}

public class ResetUpgradeCounterAction : InstantTutorialAction
{
    public ResetUpgradeCounterAction()
    { }

    protected override void PerformInstant()
    {
        ManagerCollection.Get<TutorialManager>().Stats.ResetCount();
    }
}

public class TutorialStats : IProfileDelegate, IInitialised
{
    private int m_upgradesSinceLastStep = 0;
    public int UpgradesSinceLastStep { get { return m_upgradesSinceLastStep; } }

    public void Initialise()
    {
        SingletonInstance<Profile>.Instance.Register(this);

        // Counts generators bought between tutorial steps; each purchase queues a profile save so
        // the count survives restarts.
        ManagerCollection.Get<CurrencyGeneratorManager>().OnGeneratorPurchased += new System.Action<CurrencyGenerator, int>(OnGeneratorPurchased);
    }

    public void Shutdown()
    {
        SingletonInstance<Profile>.Instance.Deregister(this);

        // A new delegate over the same method is equal, so this removes the handler added in
        // Initialise.
        ManagerCollection.Get<CurrencyGeneratorManager>().OnGeneratorPurchased -= new System.Action<CurrencyGenerator, int>(OnGeneratorPurchased);
    }

    private void OnGeneratorPurchased(CurrencyGenerator generator, int count)
    {
        m_upgradesSinceLastStep += count;

        SingletonInstance<Profile>.Instance.QueueSave(this);
    }

    public string Id { get { return GetType().Name; } }

    public void SaveProfile()
    {
        MelriLor.Core.Storage.KeyValueStorage.SetValue("Tutorial.UpgradesSinceLastStep", m_upgradesSinceLastStep);
    }

    public void LoadProfile()
    {
        // Defaults to 0 when no stored value exists.
        m_upgradesSinceLastStep = (int)MelriLor.Core.Storage.KeyValueStorage.GetValue("Tutorial.UpgradesSinceLastStep", 0);
    }

    public void PostLoadProfile()
    {
    }

    /// <summary>
    /// Called by ResetUpgradeCounterAction at the start of a step so counting restarts from zero.
    /// </summary>
    public void ResetCount()
    {
        m_upgradesSinceLastStep = 0;

        SingletonInstance<Profile>.Instance.QueueSave(this);
    }
}

public class ReviveAllCharactersAction : InstantTutorialAction
{
    public ReviveAllCharactersAction()
    {
    }

    protected override void PerformInstant()
    {
        List<Defender> list = ManagerCollection.Get<CharacterManager>().GetOwnedDefenders();

        for (int i = 0; i < list.Count; i++)
        {
            list[i].Revive();
        }
    }
}

public class SetMinimumCurrencyAction : InstantTutorialAction
{
    private double m_minimumAmount;
    private Currency m_currencyType;

    public SetMinimumCurrencyAction(Currency type, double amount)
    {
        m_minimumAmount = amount;
        m_currencyType = type;
    }

    protected override void PerformInstant()
    {
        // Rejects values outside 0 up to NumCurrencies before looking up the wallet, logging
        // instead.
        if (m_currencyType < Currency.NumCurrencies && m_currencyType >= 0)
        {
            Wallet currencyWallet = SingletonInstance<Profile>.Instance.GetWallet(m_currencyType);
            // Raises only; a balance already at or above the amount is left as is.
            if (currencyWallet.Value < m_minimumAmount)
            {
                currencyWallet.Set(m_minimumAmount);
            }
        }
        else
        {
            DKCLog.Error("Can not get wallet for type {0}", m_currencyType.ToString());
        }

    }
}

public class ShowLimitedTimeOfferPopupAction : InstantTutorialAction
{
    public ShowLimitedTimeOfferPopupAction()
    { }

	protected override void PerformInstant()
	{
		LimitedTimeOfferManager limitedTimeOfferManager = ManagerCollection.Get<LimitedTimeOfferManager>();

		limitedTimeOfferManager.StartCoroutine(limitedTimeOfferManager.DisplayLimitedTimeOfferPopupsCoroutine(LimitedTimeOfferPopup.Origin.NUFpopup));
	}
}

public class StartFirstTimeOfferAction : InstantTutorialAction
{
    public StartFirstTimeOfferAction() { }

    protected override void PerformInstant()
    {
        LimitedTimeOfferManager limitedTimeOfferManager = ManagerCollection.Get<LimitedTimeOfferManager>();

        limitedTimeOfferManager.ActivateFirstTimeOffer();
    }
}

public class StartPetOfferAction : InstantTutorialAction
{
    public StartPetOfferAction() { }

    protected override void PerformInstant()
    {
        LimitedTimeOfferManager limitedTimeOfferManager = ManagerCollection.Get<LimitedTimeOfferManager>();

        limitedTimeOfferManager.ActivatePetOffer();
    }
}

public class TrackProgressAction : InstantTutorialAction
{
    /// <summary>
    /// Indexes come from construction order across all instances, starting at 1, so they form the
    /// funnel step order; creating actions in another order changes the reported steps.
    /// </summary>
    private static int s_nextIndex = 1;

    private int m_index;

    public TrackProgressAction()
    {
        m_index = s_nextIndex++;
    }

    protected override void PerformInstant()
    {
        if (ManagerCollection.Get<TutorialManager>().IsTutorialActive())
        {
            if (ManagerCollection.Get<TutorialManager>().ActiveTutorialID == TutorialIDs.ID.FIRST_TIME_OFFER)
            {
                // The first-time-offer tutorial reports under its own NUF funnel ID and also sends
                // an analytics event.
                Singleton<Tracking>.Instance.SendFunnelEvent(FunnelData.FunnelType.NUF, m_index, 0x0, TutorialIDs.ID.FIRST_TIME_OFFER_NUF, -1);

                MelriLor.Analytics.AnalyticEvent analyticEvent = MelriLor.Analytics.Analytics.Event(TutorialIDs.ID.FIRST_TIME_OFFER_NUF);
                MelriLor.Analytics.Analytics.Send(analyticEvent);
            }
            else
            {
                Singleton<Tracking>.Instance.SendFunnelEvent(FunnelData.FunnelType.NUF, m_index, 0x0, ManagerCollection.Get<TutorialManager>().ActiveTutorialID, -1);
            }
        }
    }
}

public class TutorialAllowBackButtonOverride : InstantTutorialAction
{
    bool m_isBackButtonEnabled;

    public TutorialAllowBackButtonOverride(bool isBackButtonEnabled = false)
    {
        m_isBackButtonEnabled = isBackButtonEnabled;
    }

    protected override void PerformInstant()
    {
        TutorialManager tutorialManager = ManagerCollection.Get<TutorialManager>();
        tutorialManager.ViewController.SetBackButtonOverride(m_isBackButtonEnabled);
    }
}

public class TutorialDarkenateAction : InstantTutorialAction
{
    private string m_targetID = string.Empty;
    private string m_targetID2 = string.Empty;

    public TutorialDarkenateAction(string targetID, string targetId2)
    {
        m_targetID = targetID;
        m_targetID2 = targetId2;
    }

    protected override void PerformInstant()
    {
        TutorialManager tutorialManager = ManagerCollection.Get<TutorialManager>();
        tutorialManager.ViewController.Darkenate(m_targetID, m_targetID2);
    }
}

public class TutorialHideDarkenatorAction : InstantTutorialAction
{
    public TutorialHideDarkenatorAction()
    { }

    protected override void PerformInstant()
    {
        TutorialManager tutorialManager = ManagerCollection.Get<TutorialManager>();
        tutorialManager.ViewController.HideDarkenator();
    }
}

public class TutorialOverrideInteractionAction : InstantTutorialAction
{
    private string m_targetID = string.Empty;

    public TutorialOverrideInteractionAction(string targetID)
    {
        m_targetID = targetID;
    }

    protected override void PerformInstant()
    {
        TutorialManager tutorialManager = ManagerCollection.Get<TutorialManager>();
        tutorialManager.ViewController.OverrideInteraction(m_targetID);
    }
}

public class TutorialPushPermissionAction : TutorialAction
{
    public TutorialPushPermissionAction()
    {
    }

    public override void Perform()
    {
        // Finishes at once when performed; OnPopupClosed also calls Finished and logs if the
        // closed popup is not the notifications one.
        Finished();
    }

    public sealed override void TidyUp()
    {
    }

    public void OnPopupClosed(PopupType type)
    {
        if(type != PopupType.EnableNotifications)
            Debug.LogError("TutorialPushPermissionAction: Incorrect popup was clossed - " + type.ToString());

        Finished();
    }
}

public class TutorialRestoreInteractionAction : InstantTutorialAction
{
    public TutorialRestoreInteractionAction()
    { }

    protected override void PerformInstant()
    {
        TutorialManager tutorialManager = ManagerCollection.Get<TutorialManager>();
        tutorialManager.ViewController.ResetOverrides();
    }
}

public class UnlockGameAreaAction : InstantTutorialAction
{
    private GameAreas m_gameArea = GameAreas.Invalid;

    public UnlockGameAreaAction(GameAreas area)
    {
        m_gameArea = area;
    }

    protected override void PerformInstant()
    {
        ManagerCollection.Get<GameAreaManager>().UnlockArea(m_gameArea);
    }
}

// Do not require functionality but used to disable actions
public sealed class StubTutorialAction : InstantTutorialAction
{
    public StubTutorialAction()
    { }

    protected override void PerformInstant()
    { }
}
