/*
 * Drives the raiding tab of the PVP hub. It keeps the raid key counter, the defense buttons, the
 * level display and the subscription button up to date, and runs the flow that starts a raid.
 * StartRaidCoroutine may show a conflict popup and an energy popup, then plays the attack
 * animation while hub input is blocked. OnAnimationComplete, or a one second failsafe counted down
 * in Update, unblocks input, and the callback opens the raider picker page. Later pages call back
 * into _FactionToAttackSelected or BeginRaid, and the hub closes once the online service reports
 * that the raid is running.
 */
using System.Collections;

using MelriLor.Core;
using MelriLor.Localisation;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class PVPHubRaidingTab : PVPTabContent, IAnimationStateCompleteListener
{
    #region Private Serialized
    [SerializeField]
    private RaiderPicker m_attackerPicker = null;
    [SerializeField]
    private DKCButton m_defenseSetupButton = null;
    [SerializeField]
    private DKCButton m_defenseCollectButton = null;
    [SerializeField]
    private CurrencyDisplay m_currencyDisplay = null;
    [SerializeField]
    private PlayerLevelDetailsPopulator m_playerLevelDisplay = null;
    [SerializeField]
    private OnDemandAnimator m_animator = null;
    [SerializeField]
    private ScrollRect m_scrollRect = null;
    [SerializeField]
    private FomoStorePopulator m_fomoStore = null;
    [SerializeField]
    private DKCButton m_investButton = null;
    [SerializeField]
    private Text m_investText = null;
    #endregion

    #region Private
    private PVPHubPopupNew m_pvpHub;
    private LeaderboardEventManager m_leaderboardEventManager;
    private OnlineServiceManager m_onlineServiceManager;
    private SceneTransitionManager m_sceneTransitionManager;
    private RaidManager m_raidManager;
    private SoundManager m_soundManager;

    private bool m_displayEventResults = false;
    private bool m_postRaidSequence = false;
    /// <summary>
    /// Set while ShowDefenseResultsCoroutine runs, so repeated clicks on the collect button cannot
    /// open a second results popup.
    /// </summary>
    private bool m_showDefenseResults = false;
    /// <summary>
    /// Seconds left before hub input is re-enabled even if the attack animation never reports
    /// completion; zero means the failsafe is not armed.
    /// </summary>
    private float m_failsafeTimer = 0;
    #endregion
    
    #region Properties
    public RaiderPicker RaiderPicker { get { return m_attackerPicker; } }
    #endregion

    #region IAnimationStateCompleteListener
    /// <summary>
    /// Caches the parent hub and the managers that the refresh and raid methods use, so it must run
    /// before any of them.
    /// </summary>
    public override void Initialise()
    {
        m_pvpHub = GetComponentInParent<PVPHubPopupNew>();
        m_leaderboardEventManager = ManagerCollection.Get<LeaderboardEventManager>();
        m_onlineServiceManager = ManagerCollection.Get<OnlineServiceManager>();
        m_sceneTransitionManager = ManagerCollection.Get<SceneTransitionManager>();
        m_raidManager = ManagerCollection.Get<RaidManager>();
        m_soundManager = ManagerCollection.Get<SoundManager>();
    }

    /// <summary>
    /// Every handler added here is removed in OnDisable, so a disabled tab gets no currency or
    /// level events; the subscription button is rebuilt on each enable to match the current
    /// investor status.
    /// </summary>
    private void OnEnable()
    {
        SingletonInstance<Profile>.Instance.GetWallet(Currency.RaidKeyCurrency).OnCurrencyChanged += OnCurrencyChanged;

        m_playerLevelDisplay.LeveledUp += OnLeveledUp;

        PopulateSubscriptionCarrot();
    }

    private void OnDisable()
    {
        SingletonInstance<Profile>.Instance.GetWallet(Currency.RaidKeyCurrency).OnCurrencyChanged -= OnCurrencyChanged;
        m_playerLevelDisplay.LeveledUp -= OnLeveledUp;
    }

    private void PopulateSubscriptionCarrot()
    {
        // Investors get the Normal button state and the subscribed text, and everyone else gets
        // the CTA state; the text is optional and is only set when assigned.
        if(ManagerCollection.Get<InvestorManager>().IsInvestor)
        {
            m_investButton.SetState(DKCButton.ButtonStates.Normal);

            if(m_investText != null)
            {
                m_investText.SetText(Singleton<MelriLor.Localisation.Localisation>.Instance.Translate("SUBSCRIPTION_CARROT_KEYS_SUBSCRIBED"));
            }
        }
        else
        {
            m_investButton.SetState(DKCButton.ButtonStates.CTA);

            if (m_investText != null)
            {
                m_investText.SetText(Singleton<MelriLor.Localisation.Localisation>.Instance.Translate("SUBSCRIPTION_CARROT_KEYS"));
            }
        }
    }

    public override void Populate()
    {
    }

    public override void RefreshTabContent()
    {
        // Clears the Attack flag set by PlayStartRaidAnimation, so a refresh never leaves the
        // animator in the attack state.
        m_animator.SetBool("Attack", false);

        base.RefreshTabContent();

        m_playerLevelDisplay.Populate();
        RefreshDefenseButton();
        m_fomoStore.Refresh();

        // A queued store position takes priority; the fomo scroll happens only when nothing is
        // queued, the key tutorial is finished and new offers are still unseen.
        if(ManagerCollection.Get<PurchaseManager>().QueuedPvpStoreState != PurchaseManager.PVPHubPosition.None)
        {
            //Store scroll to key vendors
            StartCoroutine(RespositionToKeys());
        }
        else if(ManagerCollection.Get<TutorialManager>().IsTutorialFinished("PVP_ABOUT_KEYS")
            && !ManagerCollection.Get<FomoStoreManager>().HasSeenNewOffers)
        {
            //Shows a new fomo offer
            StartCoroutine(RespositionToFomo());
        }
    }

    private System.Collections.IEnumerator RespositionToFomo()
    {
        // Offers are marked as seen only after the scroll completes, so a refresh that is
        // interrupted before then scrolls again.
        yield return StartCoroutine(RepositionScrollAreaAfterNextFrame(0.3f));

        ManagerCollection.Get<FomoStoreManager>().MarkNewOffersAsSeen();
    }

    private System.Collections.IEnumerator RespositionToKeys()
    {
        //Store scroll to key vendors
        yield return StartCoroutine(RepositionScrollAreaAfterNextFrame(0f));

        ManagerCollection.Get<PurchaseManager>().SetQueuePvpScoreState(PurchaseManager.PVPHubPosition.Top);
    }

    /// <summary>
    /// Waits a frame, then waits until the hub shows its main page, then one more frame before
    /// animating; it stops without scrolling if the tab content has been hidden in the meantime.
    /// </summary>
    private IEnumerator RepositionScrollAreaAfterNextFrame(float verticalPosition)
    {
        yield return null;

        PVPHubPopupNew popup = ManagerCollection.Get<SceneTransitionManager>().GetCurrentPopup<PVPHubPopupNew>();

        if(popup != null)
        {
            yield return new WaitUntil(() => popup.CurrentPage != null && popup.CurrentPage.Type == PVPHubPopupNew.PageType.Main);
        }

        yield return null;

        if (m_contentContainer.gameObject.activeSelf == false)
        {
            yield break;
        }

        float timeElapsed = 0;
        // Eases from the top (1) to the target over 0.15 s. For example, with target 0.3 at 0.075
        // s, SmoothStep of 0.5 gives 0.65. The clamp keeps the value between the target and 1.
        while (timeElapsed < 0.15f)
        {
            m_scrollRect.verticalNormalizedPosition = Mathf.Clamp(Mathf.SmoothStep(1, verticalPosition, timeElapsed / 0.15f), verticalPosition, 1);
            timeElapsed += Time.deltaTime;
            yield return null;
        }
    }

    private void RefreshDefenseButton()
    {
        // Exactly one of the two defense buttons is active: collect when there are defense results
        // with keys and the raided messages area is available, otherwise setup.
        var shouldCollectDefense = m_leaderboardEventManager.HasDefenseResultsWithKeys && App.Get<GameAreaManager>().GetArea(GameAreas.RaidedMessages).IsAvailable;

        m_defenseCollectButton.gameObject.SetActive(shouldCollectDefense);
        m_defenseSetupButton.gameObject.SetActive(!shouldCollectDefense);
    }

    private void OnCurrencyChanged()
    {
        // Animates the display toward the wallet's current total, not by the size of the change.
        m_currencyDisplay.LerpCurrencyTo(Currency.RaidKeyCurrency, SingletonInstance<Profile>.Instance.GetWallet(Currency.RaidKeyCurrency).Value);
    }

    public void _StartRaidClicked()
    {
        StartCoroutine(StartRaidCoroutine());
    }

    /// <summary>
    /// conflict starts out true when raids are active, and only a confirmed Continue in the
    /// conflict popup clears it; if that popup can't be fetched, the raid does not start. When no
    /// more keys can be earned, the energy popup's Back or CantAffordPurchase result aborts, and
    /// any other result carries on. Finally the raid needs both no conflict and a running event.
    /// </summary>
    private System.Collections.IEnumerator StartRaidCoroutine()
    {
        bool conflict = false;

        if(m_raidManager.ActiveRaidsCount() > 0)
        {
            conflict = true;

            // Popup loading runs on the scene transition manager rather than on this tab, so it
            // does not depend on this object's coroutines.
            yield return m_sceneTransitionManager.StartCoroutine(m_sceneTransitionManager.LoadPopupAysnc(PopupType.PvPConflict));

            PVPConflictPopup popup = m_sceneTransitionManager.GetCurrentPopup<PVPConflictPopup>();
            if(popup != null)
            {
                yield return popup.WaitForClose();

                conflict = popup.ContinueConfirmed == false;
            }
        }

        EnergyManager energy = ManagerCollection.Get<EnergyManager>();
        if (!energy.CanEarnMoreKeys())
        {
            yield return m_sceneTransitionManager.StartCoroutine(m_sceneTransitionManager.LoadPopupAysnc(PopupType.EnergyPurchase));
            EnergyPurchasePopup popup = m_sceneTransitionManager.GetCurrentPopup<EnergyPurchasePopup>();


            if (popup != null)
            {
                yield return popup.WaitForClose();

                if(popup.PopupResult == EnergyPurchasePopup.Result.Back)
                {
                    yield break;
                }

                if(popup.PopupResult == EnergyPurchasePopup.Result.CantAffordPurchase)
                {
                    yield break;
                }
            }
        }

        if (!conflict && CanStartRaid())
        {
            // Active raids are postponed before the attack animation, which leads to the picker
            // page for the new raid.
            m_raidManager.PostponeActiveRaids(true);
            PlayStartRaidAnimation();
        }
    }

    private void Update()
    {
        // Counts the failsafe down and re-enables hub input once it reaches zero;
        // OnAnimationComplete zeroes it first in the normal case.
        if(m_failsafeTimer > 0)
        {
            m_failsafeTimer -= Time.deltaTime;

            if(m_failsafeTimer <= 0)
            {
                m_failsafeTimer = 0;
                ManagerCollection.Get<InputManager>().EnableSystem(InputBlockFlags.PVPHubProcessing);
            }
        }
    }

    private void PlayStartRaidAnimation()
    {
        // Hub input stays blocked until OnAnimationComplete or the one second failsafe in Update
        // re-enables it.
        ManagerCollection.Get<InputManager>().DisableSystem(InputBlockFlags.PVPHubProcessing);
        m_animator.SetBool("Attack", true);
        m_soundManager.PlaySoundType(SFXAudioKey.RaidPVPHub_SwordAndPencilClash);
        m_failsafeTimer = 1;
    }

    /// <summary>
    /// Re-enables input, resets the Attack flag and disarms the failsafe, so Update does not enable
    /// input a second time.
    /// </summary>
    public void OnAnimationComplete(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        ManagerCollection.Get<InputManager>().EnableSystem(InputBlockFlags.PVPHubProcessing);
        m_animator.SetBool("Attack", false);

        m_pvpHub.OpenPage(PVPHubPopupNew.PageType.AttackerPicker);
        m_failsafeTimer = 0;
    }

    private bool CanStartRaid()
    {
        // A raid can start only when an event exists and has time left; zero remaining seconds
        // counts as no event.
        bool isInEvent = m_leaderboardEventManager.HasEvent && m_leaderboardEventManager.RemainingSecondsInCurrentEvent > 0;

        return isInEvent;
    }

    public void _DefenceButtonClicked()
    {
        OpenDefenseSetup();
    }
    
    private void OpenDefenseSetup()
    {
        // The pet manager flag is set before entering defense setup, and the hub closes
        // afterwards.
        ManagerCollection.Get<PetManager>().isInDefenseSetup = true;
        SingletonInstance<UserInterfaceManager>.Instance.EnterPvPDefenseSetup();
        m_pvpHub.Close();
    }

    public void _RaiderPickerReadyClicked()
    {
        // Moves from the raider picker to faction selection; the raid itself begins later through
        // BeginRaid or _FactionToAttackSelected, which run the same coroutine.
        m_pvpHub.OpenPage(PVPHubPopupNew.PageType.FactionToAttack);

    }

    public void BeginRaid()
    {
        StartCoroutine(RaiderPickerReadyClickedCoroutine());
    }

    private System.Collections.IEnumerator RaiderPickerReadyClickedCoroutine()
    {
        // Sends the picked raiders and spell cards, then closes the hub only if the attack raid
        // manager has reached Raiding; in any other state the hub stays open.
        yield return m_onlineServiceManager.GoRaiding(m_attackerPicker.PickedRaiders, m_attackerPicker.PickedSpellCards);

        if (m_onlineServiceManager.AttackRaidManager.CurrentState == PVPAttackRaidManager.State.Raiding)
        {
            m_pvpHub.Close();
        }
    }

    public void _FactionToAttackSelected()
    {
        StartCoroutine(RaiderPickerReadyClickedCoroutine());
    }

    public void _CollectDefenseResultsClicked()
    {
        if (!m_showDefenseResults)
        {
            StartCoroutine(ShowDefenseResultsCoroutine());
        }
    }

    IEnumerator ShowDefenseResultsCoroutine()
    {

        DKCLog.Debug("PvPHubPopup: ShowDefenseResultsCoroutine");

        m_showDefenseResults = true;

        SceneTransitionManager sceneManager = ManagerCollection.Get<SceneTransitionManager>();
        yield return sceneManager.StartCoroutine(sceneManager.LoadPopupAysnc(PopupType.PvPDefenseResults));

        DefenseResultsPopup popup = sceneManager.GetCurrentPopup<DefenseResultsPopup>();

        if (popup != null)
        {
            // The collect button is disabled while the results popup is open. Afterwards the
            // buttons are re-evaluated, since collecting may leave no results with keys.
            m_defenseCollectButton.SetState(DKCButton.ButtonStates.Disabled);

            yield return popup.WaitForClose();

            m_defenseCollectButton.SetState(DKCButton.ButtonStates.Normal);
        }

        RefreshDefenseButton();

        m_showDefenseResults = false;

        DKCLog.Debug("PvPHubPopup: Finished ShowDefenseResultsCoroutine");
    }

    void OnLeveledUp(PlayerLevel playerLevel)
    {
        int nextLevelThreshold;
        int oldLevel;
        // Only the returned level is used here; the level-up popup appears for levels above 1 that
        // haven't been viewed yet.
        int newLevel = playerLevel.DetermineLevel(out nextLevelThreshold, out oldLevel);

        if(playerLevel.ViewedLevelUp == false && newLevel > 1)
        {
            StartCoroutine(ShowLevelUpRoutine(playerLevel));
        }
    }

    IEnumerator ShowLevelUpRoutine(PlayerLevel playerLevel)
    {
        SceneTransitionManager sceneManager = ManagerCollection.Get<SceneTransitionManager>();

        // Holds the popup until no section switch is running, no popup is visible and this tab's
        // content is active.
        if(sceneManager.IsSwitchingSection || sceneManager.IsPopupVisible || !m_contentContainer.gameObject.activeSelf)
        {
            yield return new WaitUntil(() => !sceneManager.IsSwitchingSection && !sceneManager.IsPopupVisible && m_contentContainer.gameObject.activeSelf);
        }

        yield return null;

        // Marked as viewed before the popup is shown, so a later LeveledUp event for the same
        // level does not start another routine.
        playerLevel.ViewedLevelUp = true;
        sceneManager.ShowPopup(PopupType.PlayerLeveledUp);
    }

    public void PlayGoblinsPokeSound(bool leftGoblin)
    {
        if(leftGoblin)
        {
            m_soundManager.PlayPokeSound(SFXAudioKey.RaidPVPHub_LeftGoblin);
        }
        else
        {
            m_soundManager.PlayPokeSound(SFXAudioKey.RaidPVPHub_RightGoblin);
        }
    }

    public void GoToStore()
    {

        PurchaseManager purchaseManager = ManagerCollection.Get<PurchaseManager>();

        // Queues the investment position for the store, then runs the store coroutine on the scene
        // transition manager, so it keeps running after this tab is disabled.
        purchaseManager.SetQueueScoreState(PurchaseManager.StorePosition.Investment);


        SceneTransitionManager sceneManager = ManagerCollection.Get<SceneTransitionManager>();

        sceneManager.StartCoroutine(StorePopup.ShowCoroutine(CTAAnalyticGenerator.SubscriptionImpressionName, CTAAnalyticGenerator.CTACategory.PVP, CTAAnalyticGenerator.SubscriptionSubCategory.ROW.ToString()));
    }
    #endregion
}
