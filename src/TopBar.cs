/*
 * Drives the top bar. Initialise sets up the platform service buttons, initialises the child
 * displays and subscribes to raid, prestige and delivery events. SetState maps UIStateFlags onto
 * which widgets are visible, and the click handlers open settings, play services and the store. A
 * vignette reflects whether a raid or a delivery is in progress, through the vignette object's
 * Animator when it has one, otherwise by toggling the object itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class TopBar : MonoBehaviour, IInitialised
{
    #region Members
    [Header("Containers")]
    [SerializeField]
    private GameObject m_walletContainer;
    [SerializeField] private IVIDisplay m_superChargerDisplay;
    [SerializeField]
    private GameObject m_playGamesServicesButton;
    [SerializeField]
    private GameObject m_gameCenterButton;
    [SerializeField]
    private GameObject m_settingsButton;
    [SerializeField] private CourierSpellDisplay m_courierSpellDisplay;
    [SerializeField]
    private GameObject m_darkenator;
    [SerializeField]
    private GameObject m_limitedTimeOfferContainer;
    [SerializeField]
    private NavigationBar m_navigationBar = null;
    [SerializeField]
    private Text m_currencyLostText = null;
    [SerializeField] private Animator m_animator = null;
    [SerializeField]
    private TrophyEarnedDisplay m_trophyEarnedDisplay = null; 
    [SerializeField]
    private GameObject m_auditVignette = null;
    [SerializeField]
    private GameObject m_poisonCurrency;
    /// <summary>
    /// The raid the vignette shows, set on raid start and cleared on a matching cleanup or a
    /// prestige.
    /// </summary>
    private Raid m_currentRaid;
    /// <summary>
    /// The present being delivered, set while a delivery runs.
    /// </summary>
    private BasePresent m_currentIVIPresent;
    /// <summary>
    /// Returns the play services button, which SetState toggles.
    /// </summary>
    public GameObject GameCenterButton { get { return m_playGamesServicesButton; } }
    private Animator m_vignetteAnimator;
    /// <summary>
    /// True while the NavigationBar flag is set. The vignette only shows while it holds.
    /// </summary>
    private bool m_onGameScreen = true;
    #endregion


    #region Implementation of IInitialised
    /// <inheritdoc cref="IInitialised.Initialise"/>
    public void Initialise()
    {
        // Both service buttons start hidden. Only the play services button is shown, and only when
        // the restrictions manager reports the service available.
        m_playGamesServicesButton.SetActive(false);
        m_gameCenterButton.SetActive(false);
        m_gameCenterButton.SetActive(false);
        if(ManagerCollection.Get<RestrictionsManager>().IsGooglePlayGamesServicesAvailable)
        {
            m_playGamesServicesButton.SetActive(true);
        }
        m_courierSpellDisplay.Initialise();
        m_navigationBar.Initialise();
        m_trophyEarnedDisplay.Initialise();
        m_navigationBar.Initialise();
        if(m_auditVignette != null)
        {
            // The vignette Animator is optional. Without it, RefreshVignette toggles the object
            // instead.
            m_vignetteAnimator = m_auditVignette.GetComponent<Animator>();
        }
        // These handlers keep the raid and present fields current and refresh the vignette on each
        // change.
        ManagerCollection.Get<RaidManager>().OnRaidStarted += OnRaidStarted;
        ManagerCollection.Get<RaidManager>().OnRaidCleanUp += OnRaidEnded;
        ManagerCollection.Get<PrestigeManager>().OnPrestigeVisualPass += OnPrestige;
        ManagerCollection.Get<PresentManager>().OnIVIDeliveryStarted += OnIVIDeliveryStarted;
        ManagerCollection.Get<PresentManager>().OnIVIDeliveryEnded += OnIVIDeliveryEnded;
    }
    /// <inheritdoc cref="IInitialised.Shutdown"/>
    public void Shutdown()
    {
        m_courierSpellDisplay.Shutdown();
        m_navigationBar.Shutdown();
        m_trophyEarnedDisplay.Shutdown();
    }
    #endregion


    #region Implementation
    private static bool HasFlag(UIStateFlags state, UIStateFlags flag)
    {
        // True if any bit of flag is also set in state.
        return ((int)(state & flag)) != 0;
    }
    public void SetState(UIStateFlags state)
    {
        // The wallet and the darkenator both follow the Currency flag.
        m_walletContainer.SetVisible(HasFlag(state, UIStateFlags.Currency));
        m_darkenator.SetVisible(HasFlag(state, UIStateFlags.Currency));
        IVIDisplay.ShowWhen courierShowWhen = IVIDisplay.ShowWhen.Never;
        // Wheel outranks WheelIfCTA. With neither flag set, the display is told Never.
        if (HasFlag(state, UIStateFlags.Wheel))
        {
            courierShowWhen = IVIDisplay.ShowWhen.Always;
        }
        else if (HasFlag(state, UIStateFlags.WheelIfCTA))
        {
            courierShowWhen = IVIDisplay.ShowWhen.IfCTA;
        }
        m_superChargerDisplay.Show(courierShowWhen);
        // Set before RefreshVignette, which reads it.
        m_onGameScreen = HasFlag(state, UIStateFlags.NavigationBar);
        RefreshVignette();
        m_limitedTimeOfferContainer.SetVisible(HasFlag(state, UIStateFlags.LimitedTimeOffer));
        m_navigationBar.SetVisible(HasFlag(state, UIStateFlags.NavigationBar));
        bool isInteractive = HasFlag(state, UIStateFlags.TopBarInteractive);

        m_settingsButton.SetVisible(isInteractive);

        // The NoPoison flag is inverted here, so the poison currency shows unless the flag is set.
        bool showPoison = !HasFlag(state, UIStateFlags.NoPoison);
        if (this.m_poisonCurrency != null)
        {
            m_poisonCurrency.SetVisible(showPoison);
        }
        // Toggled only when the service is available; otherwise the button stays hidden from
        // Initialise.
        if(ManagerCollection.Get<RestrictionsManager>().IsGooglePlayGamesServicesAvailable)
        {
            GameCenterButton.SetVisible(isInteractive);
        }
    }
    public void OnSettingsClicked()
    {
        ManagerCollection.Get<SceneTransitionManager>().ShowOrHidePopup(PopupType.Settings);
    }
    public void OnPlayServicesClicked()
    {
        // Achievements are checked on every click, even when the popup is not shown.
        StartCoroutine(ManagerCollection.Get<AchievementManager>().CheckAllAchievements());
        if(ManagerCollection.Get<RestrictionsManager>().IsGooglePlayGamesServicesAvailable)
        {
            ManagerCollection.Get<SceneTransitionManager>().ShowOrHidePopup(PopupType.PlayServices);
        }
    }
    public void OnHardCurrencyClicked()
    {
        GoToStore(PurchaseManager.StorePosition.Gems);
    }
    public void OnSoftCurrencyClicked()
    {
        GoToStore(PurchaseManager.StorePosition.Gold);
    }
    private void GoToStore(PurchaseManager.StorePosition storePosition)
    {
        var sceneManager = ManagerCollection.Get<SceneTransitionManager>();
        // When the store is not open, the position is queued and the store is opened. When it is
        // already open, the open store snaps to the position instead.
        if (sceneManager.CurrentSectionType != PopupType.Store)
        {
            ManagerCollection.Get<PurchaseManager>().SetQueueScoreState(storePosition);
            sceneManager.ShowOrHidePopup(PopupType.Store);
        }
        else
        {
            var store = sceneManager.GetCurrentPopup<StorePopup>();
            if (store != null)
            {
                store.SnapToPosition(storePosition);
            }
        }
    }

    public void PlayCurrencyStolen(string currency)
    {
        // Shows the lost amount, plays the currency-loss animation and plays the coin-loss sound.
        m_currencyLostText.SetText(currency);
        m_animator.SetTrigger("AuditCurrencyLoss");
        ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.RaidCoinLoss);
    }
    public void NavigationRightPressed()
    {
        EnvironmentTransitionAnimator.Instance.TransitionRight();
    }
    public void NavigationLeftPressed()
    {
        EnvironmentTransitionAnimator.Instance.TransitionLeft();
    }
    public void HideDeliveryVignette()
    {
        // Only the animator path is handled. Without an animator, nothing changes.
        if(m_vignetteAnimator != null)
        {
            this.m_vignetteAnimator.SetBool("Delivery", false);
        }
    }

    #endregion

    #region Delivery FX

    private void OnRaidStarted(Raid raid)
    {
        m_currentRaid = raid;
        RefreshVignette();
    }
    private void OnRaidEnded(Raid raid)
    {
        // Cleared only when the ended raid shares the current raid's environment, so other raids
        // ending keep the vignette.
        if(raid != null && m_currentRaid != null && raid.Environment == m_currentRaid.Environment)
        {
            m_currentRaid = null;
        }
        RefreshVignette();
    }
    private void OnIVIDeliveryStarted(BasePresent present)
    {
        m_currentIVIPresent = present;
        RefreshVignette();
    }
    private void OnIVIDeliveryEnded()
    {
        m_currentIVIPresent = null;
        RefreshVignette();
    }
    private void OnPrestige()
    {
        // Prestige clears the raid whatever its environment.
        m_currentRaid = null;
        RefreshVignette();
    }
    private void RefreshVignette()
    {
        if(m_vignetteAnimator != null)
        {
            // The raid vignette outranks delivery. With both a raid and a present set, Vignette is
            // true and Delivery is false.
            m_vignetteAnimator.SetBool("Vignette", m_onGameScreen && m_currentRaid != null);
            m_vignetteAnimator.SetBool("Delivery", m_onGameScreen && m_currentIVIPresent != null && m_currentRaid == null);
        }
        else if(m_auditVignette != null)
        {
            // Without an animator, one object covers both cases and shows if either a raid or a
            // delivery is active on the game screen.
            m_auditVignette.SetActive(m_onGameScreen && (m_currentRaid != null || m_currentIVIPresent != null ));
        }
    }
    #endregion
}
