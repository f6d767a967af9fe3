/*
 * Drives the multiplier wheel popup. It picks one visible panel out of a table of state objects,
 * based on free spins, connectivity, advertising mode, video availability and the current
 * multiplier. It also updates the extend buttons, multiplier badges, timers and subscription text.
 * Unity lifecycle methods subscribe to super charger and advertising manager events, and their
 * handlers feed into OnVideoStateChanged and RefreshState. Watching a video, or spending premium
 * currency, runs WatchVideoCoroutine, which either extends the running bonus or awards a free spin
 * and chains into SpinCoroutine. Both coroutines block wheel input while they run and pick the
 * panel again afterwards.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using MelriLor.Core;

public class SuperChargerPopup : Popup
{
	//--------------------------------------------------------------------
	// States
	[System.Serializable]
	public class SuperChargerStates
	{
		[SerializeField] public GameObject OfflineState            = null;
		[SerializeField] public GameObject NoVideoState            = null;
		[SerializeField] public GameObject WaitingForVideoState    = null;
		[SerializeField] public GameObject WatchToSpinState        = null;
		[SerializeField] public GameObject WatchToRespinState      = null;
		[SerializeField] public GameObject WatchToRespinCTAState   = null;
		[SerializeField] public GameObject PoweringUpState         = null;
		[SerializeField] public GameObject SpinAvailableState      = null;
		[SerializeField] public GameObject SpinningState           = null;
		[SerializeField] public GameObject PayToSpinButton         = null;
		[SerializeField] public GameObject PayToRespinButton       = null;
		[SerializeField] public GameObject RespinMaxedButton       = null;
	}

	[System.Serializable]
    public class ExtendStates
    {
        [SerializeField] public GameObject OfflineState       = null;
        [SerializeField] public GameObject CanExtendState     = null;
        [SerializeField] public GameObject ExtendMaxedState   = null;

		/// <summary>
		/// Each non-null object is active only when its value matches, so NONE or MAX turns all
		/// three off.
		/// </summary>
		public void SetSubstate(SubState substate)
        {
            if(OfflineState != null)
            {
				OfflineState.SetActive(substate == SubState.Offline);
            }

            if(CanExtendState != null)
            {
				CanExtendState.SetActive(substate == SubState.CanExtend);
            }

            if(ExtendMaxedState != null)
            {
				ExtendMaxedState.SetActive(substate == SubState.ExtendMaxed);
            }
        }
    }

	/// <summary>
	/// The values from Offline up to RespinMaxed index m_chargerStates, so their order must match
	/// the table built in Awake. MAX sizes that table. RefreshIVIUI compares against PoweringUp and
	/// Spinning, so every state outside that range must be one where no bonus is being rewarded.
	/// </summary>
	public enum State
	{
		NONE = -1,
		Offline = 0,
		NoVideos,
		WaitingForVideo,
		WatchToSpin,
		WatchToRespin,
		WatchToRespinCTA,
		PoweringUp,
		SpinAvailable,
		Spinning,
		PayToSpin,
		PayToRespin,
		RespinMaxed,
		MAX
	}

    public enum SubState
    {
        NONE = -1,
        Offline = 0,
        CanExtend,
        ExtendMaxed,
        MAX
    }

    [SerializeField] private SuperChargerStates		m_states;
    /// <summary>
    /// Every entry receives the same substate in RefreshExtend.
    /// </summary>
    [SerializeField] private ExtendStates[]         m_extendButtons;

	//--------------------------------------------------------------------
	// UI
	[SerializeField] private Text					m_stateInfo;

	/// <summary>
	/// Every text in each array receives the same cost string, and only in the two pay states.
	/// </summary>
	[SerializeField] public Text[]					m_payToSpinCostText;
	[SerializeField] public Text[]					m_payToRespinCostText;	
	[SerializeField] private GameObject				m_2xMultipler = null;
	[SerializeField] private Text					m_2xMultiplerText;
	[SerializeField] private GameObject				m_3xMultipler = null;
	[SerializeField] private Text					m_3xMultiplerText;
	[SerializeField] private GameObject				m_4xMultipler = null;
	[SerializeField] private Text					m_4xMultiplerText;
	[SerializeField] private Text					m_multiplerTimerInfo;
	[SerializeField] private Text					m_multiplerTimerExtendedInfo;
	[SerializeField] private GameObject 			m_multiplerInfoExtended;
	[SerializeField] private GameObject				m_multiplerInfoActive;
	[SerializeField] private GameObject 			m_multiplerInfoDeactive;
	[SerializeField] private Button					m_closeButton;
	[SerializeField] IVIWheelAnimationController	m_wheelAnimationController;

	[SerializeField] private DKCButton				m_investButton;
	[SerializeField] private Text                   m_investText;

	//--------------------------------------------------------------------
	private const float					kSpinDelay					= 0.5f;
	/// <summary>
	/// kSpinDelay is the pause after a video ends, and kBonusDelay is the wait after the bonus
	/// sound before input is unblocked. The third delay comes before the top-bonus music starts.
	/// </summary>
	private const float					kBonusDelay					= 1.0f;
	private const float					kWaitFor4xBonusMusicDelay	= 1.0f;

	/// <summary>
	/// Indexed by (int)State and filled in Awake. RefreshState walks it to show one entry and hide
	/// the rest.
	/// </summary>
	private GameObject[]				m_chargerStates;

	private SuperChargerManager m_superCharger;
	private bool                        m_isFreshSpin = false;
    private AdvertisingManager          m_advertisingManager;

	/// <summary>
	/// Starts at NONE, which matches no table entry. RefreshIVIUI reads it to decide whether the
	/// panel may change, and RefreshInfo reads it to decide whether to write cost texts.
	/// </summary>
	private State						m_currentChargerState	= State.NONE;
    /// <summary>
    /// Kept so that RefreshExtend sends the extend impression only on a change into CanExtend.
    /// </summary>
    private SubState                    m_currentSubstate       = SubState.NONE;

    //--------------------------------------------------------------------
    protected override void Awake()
	{
		base.Awake();

		// Fetched here rather than in Start because OnEnable, which Unity runs right after Awake,
		// subscribes to this manager. The advertising manager is only fetched in Start.
		m_superCharger		= ManagerCollection.Get<SuperChargerManager>();
        m_chargerStates		= new GameObject[ (int)State.MAX ];

		m_chargerStates[ (int)State.Offline ]			= m_states.OfflineState;
		m_chargerStates[ (int)State.NoVideos ]			= m_states.NoVideoState;
		m_chargerStates[ (int)State.WaitingForVideo ]	= m_states.WaitingForVideoState;
		m_chargerStates[ (int)State.WatchToSpin ]		= m_states.WatchToSpinState;
		m_chargerStates[ (int)State.WatchToRespin ]		= m_states.WatchToRespinState;
		m_chargerStates[ (int)State.WatchToRespinCTA ]	= m_states.WatchToRespinCTAState;
		m_chargerStates[ (int)State.PoweringUp ]		= m_states.PoweringUpState;
		m_chargerStates[ (int)State.SpinAvailable ]		= m_states.SpinAvailableState;
		m_chargerStates[ (int)State.Spinning ]			= m_states.SpinningState;
		m_chargerStates[ (int)State.PayToSpin ]			= m_states.PayToSpinButton;
		m_chargerStates[ (int)State.PayToRespin ]		= m_states.PayToRespinButton;
		m_chargerStates[ (int)State.RespinMaxed ]		= m_states.RespinMaxedButton;

		// Sets the badges and timers before the first frame, from whatever bonus is already
		// running.
		RefreshInfo();
	}

	void OnEnable()
	{
        // Paired with the removal in OnDisable, so the multiplier handler is only attached while
        // the popup is enabled.
        m_superCharger.OnMultiplierChanged += RefreshIVIUI;
    }

	void OnDisable()
	{
		m_superCharger.OnMultiplierChanged -= RefreshIVIUI;
	}

	void Start()
    {
        m_advertisingManager			= ManagerCollection.Get<AdvertisingManager>();

		// information update
        OnVideoStateChanged(m_advertisingManager.CurrentVideoAvailability);
        // The current availability is applied first, so a panel is shown even if no change event
        // ever fires.
        m_advertisingManager.OnVideoAvailabilityChanged += OnVideoStateChanged;

        m_superCharger.OnFreeSpinsChanged += OnFreeSpinsChanged;
		m_superCharger.RefreshGemCost();
		      
		// prefetch video if needed
		if(m_advertisingManager.CurrentVideoAvailability != AdvertisingManager.VideoAvailability.FetchingVideo ||
			m_advertisingManager.Mode == AdvertisingManager.AdvertisingMode.ImmediateRewards)
		{
            // Caching is requested unless a fetch is already under way. In ImmediateRewards mode
            // it is requested regardless.
            m_advertisingManager.CacheVideo(true);
		}

		// Carrot Button
		bool isStoreAvailable = ManagerCollection.Get<GameAreaManager>().GetArea(GameAreas.IAPStore).IsAvailable;

		InvestorManager investorManager = ManagerCollection.Get<InvestorManager>();
		// The availability check runs before the investor check, so the button is Disabled
		// whenever the store area is unavailable, even for an investor. Otherwise an investor gets
		// Normal and everyone else gets CTA.
		DKCButton.ButtonStates investButtonState = DKCButton.ButtonStates.CTA;

		// store set unavailable through remote flags
		if(!isStoreAvailable)
		{
			investButtonState = DKCButton.ButtonStates.Disabled;
		}
		else if(investorManager.IsInvestor)
		{
			// the user is already an investor
			investButtonState = DKCButton.ButtonStates.Normal;
		}
		else // the user is not an investor but the store offer is available
		{
			investButtonState = DKCButton.ButtonStates.CTA;
		}

		m_investButton.SetState(investButtonState);

		// show the carrot analytics only if not subbed
		if(!investorManager.IsInvestor)
		{
			// The impression is sent whenever the player is not an investor, even if the button
			// was disabled above.
			CTAAnalyticGenerator.SendSubscriptionEvent(CTAAnalyticGenerator.CTACategory.Wheel, CTAAnalyticGenerator.SubscriptionSubCategory.ROW, CTAAnalyticGenerator.CountType.Impression);
		}

		RefreshCarrotText();
	}

	void OnDestroy()
	{
		// cleanup
		m_advertisingManager.OnVideoAvailabilityChanged -= OnVideoStateChanged;
		// These handlers were added in Start, so they are removed here instead of in OnDisable.
		m_superCharger.OnFreeSpinsChanged -= OnFreeSpinsChanged;

		// release video on destroy
		if(m_advertisingManager.CurrentVideoAvailability != AdvertisingManager.VideoAvailability.FetchingVideo)
		{
			// The video is released unless a fetch is still in progress.
			m_advertisingManager.CacheVideo(false);
		}
	}

	// Update is called once per frame
	void Update()
	{
		// update the bonus timer
		if(m_superCharger.IsMultiplierBonusActive)
		{
			// Runs every frame only while a bonus is active, which keeps the countdown texts
			// current.
			RefreshInfo();
		}
	}

    //--------------------------------------------------------------------
	// Refresh the UI that is shown in game
    private void RefreshIVIUI()
    {
        RefreshInfo();

		// if not multiplying, clear glows from picking menu
        if (!m_superCharger.IsMultiplierBonusActive)
        {
            m_wheelAnimationController.ClearGlows();

			// don't change state if rewarding a bonus
            if(m_currentChargerState < State.PoweringUp || m_currentChargerState > State.Spinning)
			{
                // The protected range covers PoweringUp, SpinAvailable and Spinning. A bonus
                // expiring mid-video or mid-spin therefore leaves the panel alone, and any other
                // state is picked again from the current video availability.
                OnVideoStateChanged(m_advertisingManager.CurrentVideoAvailability);
			}
        }
    }

    //--------------------------------------------------------------------
    private void RefreshExtend(SubState subState = SubState.NONE)
    {
        SubState oldSubstate = m_currentSubstate;

		// resolve what state we want
        if(subState == SubState.NONE)
        {
            // With NONE, the substate is worked out from the super charger: CanExtend when another
            // extension is allowed, ExtendMaxed otherwise.
            subState = m_superCharger.CanExtend() ? SubState.CanExtend : SubState.ExtendMaxed;
        }

		// assign the state
        for(int i=0; i<m_extendButtons.Length; ++i)
        {
            m_extendButtons[i].SetSubstate(subState);
        }

        m_currentSubstate = subState;

        // analytics
        if(subState == SubState.CanExtend && oldSubstate != subState)
        {
            // Sent only on a transition into CanExtend, so repeated refreshes in that substate do
            // not count twice. The maxed impression is added when NearMaxExtend also holds.
            CTAAnalyticGenerator.SendWheelExtendEvent(CTAAnalyticGenerator.CountType.Impression);

            if(m_superCharger.NearMaxExtend())
            {
                CTAAnalyticGenerator.SendWheelExtendMaxedEvent(CTAAnalyticGenerator.CountType.Impression);
            }
        }
    }
	
    //--------------------------------------------------------------------
	// On an advertising manager callback, update the superchager
    private void OnVideoStateChanged(AdvertisingManager.VideoAvailability videoState)
    {
		// if we have a free spin
        if(m_superCharger.HasFreeSpin())
        {
            // A free spin takes priority over every other case, including being offline.
            // SpinAvailable keeps the extend substate resolved inside RefreshState.
            RefreshState(State.SpinAvailable);
        }
        else if(!ManagerCollection.Get<OnlineServiceManager>().IsInternetConnected(true) && 
                m_advertisingManager.Mode != AdvertisingManager.AdvertisingMode.ImmediateRewards)
        {
            // Offline is only chosen outside ImmediateRewards mode. RefreshState has already
            // resolved an extend substate, so the explicit Offline call that follows is the one
            // left on screen, and the return skips the checks below.
            RefreshState(State.Offline);
            RefreshExtend(SubState.Offline);
			return;
        }
		// if the state of the video is available
        else if(videoState == AdvertisingManager.VideoAvailability.VideoReady)
        {
			Tracking track = Singleton<Tracking>.Instance;
			track.SendButtonActionEvent(FunnelData.FunnelType.IVI, Tracking.Button.AccessedScreenWithButton);
            CTAAnalyticGenerator.SendWheelIVIEvent(CTAAnalyticGenerator.CountType.Impression);
			
            if(m_advertisingManager.Mode == AdvertisingManager.AdvertisingMode.ImmediateRewards)
            {
                // When paying with gems, a running multiplier (raw value above 1) offers a respin
                // with extend buttons; otherwise it offers a first paid spin.
                if(m_superCharger.RawMultiplierBonus > 1)
                {
                    RefreshState(State.PayToRespin);
                    RefreshExtend(SubState.NONE);
                }
                else
                {
                    RefreshState(State.PayToSpin);
                }
            }
            else // assume watching videos rewards
            {
				// In video mode, raw 2 shows the respin call to action, 3 the plain respin, 4 or
				// more the maxed panel, and anything lower the first spin. Example: raw 3 selects
				// WatchToRespin, with the extend substate resolved from CanExtend.
				if(m_superCharger.RawMultiplierBonus == 2)
                {
                    RefreshState(State.WatchToRespinCTA);
                    RefreshExtend(SubState.NONE);
                }
                else if(m_superCharger.RawMultiplierBonus == 3)
                {
                    RefreshState(State.WatchToRespin);
                    RefreshExtend(SubState.NONE);
                }
                else if(m_superCharger.RawMultiplierBonus >= 4)
                {
                    RefreshState(State.RespinMaxed);
                    RefreshExtend(SubState.NONE);
                }
                else
                {
                    RefreshState(State.WatchToSpin);
                }
            }
        }
        else if(videoState == AdvertisingManager.VideoAvailability.NoVideos)
        {
            RefreshState(State.NoVideos);
            // With no videos, the extend buttons show their offline substate as well.
            RefreshExtend(SubState.Offline);
        }
        else if(videoState == AdvertisingManager.VideoAvailability.FetchingVideo)
        {
            RefreshState(State.WaitingForVideo);
			RefreshExtend(SubState.NONE);
		}
    }

	//--------------------------------------------------------------------
	// free spins update
	private void OnFreeSpinsChanged()
	{
		// Only gaining a free spin changes the panel here; other transitions are left to the other
		// handlers.
		if(m_superCharger.HasFreeSpin())
        {
            RefreshState(State.SpinAvailable);
        }
    }

	//--------------------------------------------------------------------
	// Refresh the UI states
	private void RefreshState(State state)
	{
		DKCLog.Log("SuperChargerPopup | RefreshState: {0}", state);

		// Stored first because RefreshInfo, called at the end, reads it to decide whether to fill
		// the cost texts.
		m_currentChargerState = state;

		// cast our state
		int castState = (int)state;
		
		// active the correct state
		for(int i = 0; i < m_chargerStates.Length; ++i)
		{
			// Exactly one entry is shown for states from Offline to RespinMaxed. NONE or MAX hides
			// them all.
			if(i == castState)
			{
				m_chargerStates[i].Show();
			}
			else
			{
				m_chargerStates[i].Hide();
			}
		}

        if(state == State.WatchToRespin ||
           state == State.WatchToRespinCTA)
        {
            // Sent on every RefreshState into either watch-to-respin state, including repeats of
            // the same state.
            CTAAnalyticGenerator.SendWheelRespinEvent(CTAAnalyticGenerator.CountType.Impression);
        }
		
        RefreshCarrotText();
		// Called without an argument, so the substate is resolved from CanExtend. Callers that
		// need Offline or another substate call RefreshExtend again afterwards, and their call is
		// the one that stays.
		RefreshExtend();
		RefreshInfo();
	}

	//--------------------------------------------------------------------
	// Infromation changed, update the UI
	private void RefreshInfo()
	{
		// if the supercharger bonus isn't active, we want to clear it.
		if(!m_superCharger.IsMultiplierBonusActive)
		{
			// With no active bonus, every badge and the extended and active panels are hidden, and
			// only the inactive panel shows. Timer and cost texts keep their old values.
			m_2xMultipler.Hide();
			m_3xMultipler.Hide();
			m_4xMultipler.Hide();
			m_multiplerInfoExtended.Hide();
			m_multiplerInfoActive.Hide();
			m_multiplerInfoDeactive.Show();
			return;
		}

        GameObject multiplierObject;
        Text multiplierText;

        // The badge is chosen by the raw multiplier and the other two are hidden. An unexpected
        // value logs an error and falls back to the 2x badge without hiding the 3x or 4x badges.
        switch (m_superCharger.RawMultiplierBonus)
        {
            case (2):
                multiplierObject = m_2xMultipler;
                multiplierText = m_2xMultiplerText;

                m_3xMultipler.Hide();
                m_4xMultipler.Hide();
                break;
            case (3):
                multiplierObject = m_3xMultipler;
                multiplierText = m_3xMultiplerText;

                m_2xMultipler.Hide();
                m_4xMultipler.Hide();
                break;
            case (4):
                multiplierObject = m_4xMultipler;
                multiplierText = m_4xMultiplerText;

                m_3xMultipler.Hide();
                m_2xMultipler.Hide();
                break;
            default:
                DKCLog.Error("Supercharger not set up for " + m_superCharger.RawMultiplierBonus);
                multiplierObject = m_2xMultipler;
                multiplierText = m_2xMultiplerText;
                break;
        }

        multiplierObject.Show();
        // The label prints MultiplierBonus, a separate property from the RawMultiplierBonus used
        // to choose the badge.
        multiplierText.text = string.Format("{0}x", m_superCharger.MultiplierBonus);

        // While the extended panel is showing (WatchVideoCoroutine shows it after an extend
        // reward), the active and inactive panels are left untouched.
        if (!m_multiplerInfoExtended.activeSelf)
        {
            m_multiplerInfoActive.Show();
            m_multiplerInfoDeactive.Hide();
        }

		m_multiplerTimerInfo.SetText(m_superCharger.MultiplierTimeRemaining.TimeToString(decimalplaces : 0));
		m_multiplerTimerExtendedInfo.SetText(m_superCharger.MultiplierTimeRemaining.TimeToString(decimalplaces : 0));

		// handle the various substate messaging options
		switch(m_currentChargerState)
        {
			case(State.PayToSpin):
			case(State.PayToRespin):
			{
				// The gem cost is written only in the two pay states; elsewhere the cost texts
				// keep their previous value.
				string cost = m_superCharger.GetGemCost().CurrencyToString(FormattingType.SimpleK, false, false);

				m_payToSpinCostText.SetText(cost);
				m_payToRespinCostText.SetText(cost);
			}
			break;
        }
	}

    //--------------------------------------------------------------------
    // Carrot text for subscribing to IVI
    private void RefreshCarrotText()
    {
        // nothing to update without a text
        if (m_investText == null)
        {
            return;
        }

        if (ManagerCollection.Get<InvestorManager>().IsInvestor)
        {
            m_investText.text = Singleton<MelriLor.Localisation.Localisation>.Instance.Translate("SUBSCRIPTION_CARROT_WHEEL_SUBSCRIBED");
        }
        else if (m_superCharger.IsMultiplierBonusActive)
        {
            // The parameter is twice the raw multiplier; for example, a raw multiplier of 3 passes
            // 6.
            m_investText.text = Singleton<MelriLor.Localisation.Localisation>.Instance.TranslateWithParameter("SUBSCRIPTION_CARROT_WHEEL_ACTIVE", m_superCharger.RawMultiplierBonus * 2);
        }
        else
        {
            m_investText.text = Singleton<MelriLor.Localisation.Localisation>.Instance.Translate("SUBSCRIPTION_CARROT_WHEEL");
        }
    }

	//--------------------------------------------------------------------
	// Watch a Video
    public void WatchGenericVideo(bool isExtend = false)
    {
        if(!ManagerCollection.Get<OnlineServiceManager>().IsInternetConnected(true) &&
            m_advertisingManager.Mode != AdvertisingManager.AdvertisingMode.ImmediateRewards)
        {
            // No video is attempted while offline outside ImmediateRewards mode. Passing NONE
            // makes OnVideoStateChanged run its own checks, which select SpinAvailable when a free
            // spin exists, or Offline while still disconnected.
            OnVideoStateChanged(AdvertisingManager.VideoAvailability.NONE);
            return;
        }

        Tracking track = Singleton<Tracking>.Instance;
        track.SendButtonActionEvent(FunnelData.FunnelType.IVI, Tracking.Button.PressesButton);

        // analytics
        CTAAnalyticGenerator.SendWheelIVIEvent(CTAAnalyticGenerator.CountType.Conversion);

        // Impressions are recorded before the outcome is known. The matching conversion events are
        // sent from WatchVideoCoroutine only when a reward is granted.
        CTAAnalyticGenerator.SendWheelCompletionEvent(CTAAnalyticGenerator.CountType.Impression);

        if(isExtend)
        {
            CTAAnalyticGenerator.SendWheelExtendCompletionEvent(CTAAnalyticGenerator.CountType.Impression);

            if(m_superCharger.NearMaxExtend())
            {
                CTAAnalyticGenerator.SendWheelExtendCompletionMaxedEvent(CTAAnalyticGenerator.CountType.Impression);
            }
        }

        // Remaining time above zero means a bonus is running, so the press counts as a respin
        // attempt.
        if(m_superCharger.MultiplierTimeRemaining > 0.0)
        {
            CTAAnalyticGenerator.SendWheelRespinCompletionEvent(CTAAnalyticGenerator.CountType.Impression);
        }

        // Only these two modes start anything; in any other mode the press only sends analytics.
        if(m_advertisingManager.Mode == AdvertisingManager.AdvertisingMode.RewardsRequireVideos)
        {
            StartCoroutine(WatchVideoCoroutine(isExtend));
        }
        else if(m_advertisingManager.Mode == AdvertisingManager.AdvertisingMode.ImmediateRewards)
        {
			int cost 			= m_superCharger.GetGemCost();
            Wallet playerWallet = SingletonInstance<Profile>.Instance.GetWallet(Currency.PremiumCurrency);
            
            // Gems are spent before the coroutine starts. If Spend fails, the not-enough-gems
            // popup opens and the panel is unchanged. In this mode the same coroutine still checks
            // entitlement before granting the reward.
            if(playerWallet.Spend(cost, EconomyTracking.Context.Gems_to_Wheel_Conversion, null))
            {
				StartCoroutine(WatchVideoCoroutine(isExtend));
            }
            else
            {
                StartCoroutine(NotEnoughGemsPopup.ShowCoroutine(
                    this,
                    "Wheel_Not_Enough_Gems",
                    CTAAnalyticGenerator.CTACategory.IAP,
                    null
                    ));
            }
        }
    }

	// Watch Super Charger Video
    public void WatchVideo()
    {
        WatchGenericVideo();
    }

    // Watch Extend Video
    public void WatchVideoExtend()
    {
        WatchGenericVideo(true);
    }

    //--------------------------------------------------------------------
    // Coroutine wrappers around the IVI animation states
    private IEnumerator WatchVideoCoroutine(bool isExtend)
    {
        // PoweringUp lies inside the range RefreshIVIUI protects, so a bonus expiring during the
        // video does not swap the panel.
        RefreshState(State.PoweringUp);
        ManagerCollection.Get<InputManager>().DisableSystem(InputBlockFlags.IVIWheelSpin);

        // The coroutine resumes only after the advertising routine finishes; IsEntitledToReward is
        // read after that.
        yield return StartCoroutine(m_advertisingManager.WatchVideoRoutine(AdvertisingManager.AdsTrigger.NONE));

        yield return new WaitForSeconds(kSpinDelay);

        DKCLog.Log("SuperChargerPopup | IsEntitledToReward: {0}", m_advertisingManager.IsEntitledToReward);

        if(m_advertisingManager.IsEntitledToReward)
        {
			Tracking track = Singleton<Tracking>.Instance;
			track.SendButtonActionEvent(FunnelData.FunnelType.IVI, Tracking.Button.ButtonActionSucceeds);
            CTAAnalyticGenerator.SendWheelCompletionEvent(CTAAnalyticGenerator.CountType.Conversion);

            if(isExtend)
            {
                CTAAnalyticGenerator.SendWheelExtendCompletionEvent(CTAAnalyticGenerator.CountType.Conversion);

                if(m_superCharger.NearMaxExtend())
                {
                    CTAAnalyticGenerator.SendWheelExtendCompletionMaxedEvent(CTAAnalyticGenerator.CountType.Conversion);
                }

                if(m_superCharger.MultiplierTimeRemaining > 0.0)
                {
                    CTAAnalyticGenerator.SendWheelRespinCompletionEvent(CTAAnalyticGenerator.CountType.Conversion);
                }

                // On the extend path the duration is extended, and the panel is chosen from the
                // raw multiplier: 4 is maxed and 2 or 3 is respin. With raw 1 or less neither
                // branch runs, and the panel stays on PoweringUp unless the video-ready call below
                // picks a new one.
                m_superCharger.ExtendDuration();
                
                if(m_superCharger.RawMultiplierBonus == 4)
                {
                    RefreshState(State.RespinMaxed);
                    RefreshExtend();
                }
                else if(m_superCharger.RawMultiplierBonus > 1)
                {
                    RefreshState(State.WatchToRespin);
                    RefreshExtend();
                }


                // Showing the extended panel here makes later RefreshInfo calls leave the active
                // and inactive panels alone.
                m_multiplerInfoExtended.Show();
                m_multiplerInfoDeactive.Hide();
                m_multiplerInfoActive.Hide();
                ManagerCollection.Get<InputManager>().EnableSystem(InputBlockFlags.IVIWheelSpin);

				// If another video is ready and cached, the panel is picked again from it;
				// otherwise caching is released.
				if(m_advertisingManager.CurrentVideoAvailability == AdvertisingManager.VideoAvailability.VideoReady &&
                    m_advertisingManager.CachedVideo != null)
                {
                    OnVideoStateChanged(AdvertisingManager.VideoAvailability.VideoReady);
                }
                else
                {
					m_advertisingManager.CacheVideo(false);
                }
            }
            else
            {
                // On the free-spin path, input stays blocked. SpinCoroutine blocks it again and
                // unblocks it once the bonus delay has passed.
                m_superCharger.AwardFreeSpin();
                StartCoroutine(SpinCoroutine());            
            }
        }
        else
        {
            // With no reward, the panel reverts to what the current multiplier offers, a new video
            // is cached and input is unblocked.
            if(m_superCharger.RawMultiplierBonus == 4)
            {
                RefreshState(State.RespinMaxed);
                RefreshExtend();
            }
            else if(m_superCharger.RawMultiplierBonus > 1)
            {
                RefreshState(State.WatchToRespin);
                RefreshExtend();
            }
            else
            {
                RefreshState(State.WatchToSpin);
            }

            m_advertisingManager.CacheVideo(true);

			// re-enable input
			ManagerCollection.Get<InputManager>().EnableSystem(InputBlockFlags.IVIWheelSpin);
        }
    }

	// User confirmation of spin
	public void Spin()
	{
		StartCoroutine(SpinCoroutine());
	}

    //--------------------------------------------------------------------
    // Spin the wheel and activate the rolled bonus
    private IEnumerator SpinCoroutine()
    {
        m_isFreshSpin = true;
        // The roll happens first, but the remaining time is read before ActivateMultiplerBonus.
        // wasRespinning therefore records whether a bonus was already running when the spin began.
        m_superCharger.RollNewMultiplierBonus();

        // Because of sequencing animation changes
        bool wasRespinning = m_superCharger.MultiplierTimeRemaining > 0.0;

        RefreshState(State.Spinning);
        // The extend buttons show their offline substate while the wheel turns.
        RefreshExtend(SubState.Offline);

        ManagerCollection.Get<InputManager>().DisableSystem(InputBlockFlags.IVIWheelSpin);
        SoundManager soundManager = ManagerCollection.Get<SoundManager>();
        // The looping wheel sound is stopped after the animation, and only if PlaySoundType
        // returned a source.
        AudioSource wheelSpinningSource = soundManager.PlaySoundType(SFXAudioKey.IVIWheel_SpinningWheelLoop, null, null, false, true, false);

        // The animation receives the rolled value, and the bonus is activated only once the
        // animation completes.
        yield return StartCoroutine(m_wheelAnimationController.SpinWheelSequence(m_superCharger.RolledMultiplierBonus));

        m_superCharger.ActivateMultiplerBonus();
        if(wasRespinning)
        {
            CTAAnalyticGenerator.SendWheelRespinCompletionMultiplierEvent(CTAAnalyticGenerator.CountType.Impression, m_superCharger.RawMultiplierBonus);
        }

        if(wheelSpinningSource != null)
        {
            wheelSpinningSource.Stop();
        }

        PlayBonusSound();

        yield return new WaitForSeconds(kBonusDelay);

        ManagerCollection.Get<InputManager>().EnableSystem(InputBlockFlags.IVIWheelSpin);

		// After the spin, the panel is picked again only when a cached video is ready; otherwise
		// caching is released and the panel is not changed here.
		if(m_advertisingManager.CurrentVideoAvailability == AdvertisingManager.VideoAvailability.VideoReady &&
            m_advertisingManager.CachedVideo != null)
        {
            OnVideoStateChanged(AdvertisingManager.VideoAvailability.VideoReady);
        }
        else
        {
			m_advertisingManager.CacheVideo(false);
        }

        // At the maximum bonus, the dedicated music starts after a further one-second delay.
        if (m_superCharger.RawMultiplierBonus == m_superCharger.MaximumBonus)
        {
            yield return new WaitForSeconds(kWaitFor4xBonusMusicDelay);

            ManagerCollection.Get<MusicManager>().PlayMusic(MusicKey.IVIWheelX4Song);
        }
    }

    private AudioSource PlayBonusSound()
    {
        // The sound is chosen by MultiplierBonus, which handles 2, 3, 4, 6 and 8. Any other value
        // logs an error and returns null.
        switch (m_superCharger.MultiplierBonus)
        {
            case (2):
                return ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.IVIWheel_Times2);
            case (3):
                return ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.IVIWheel_Times3);
            case (4):
                return ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.IVIWheel_Times4);
            case (6):
                return ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.IVIWheel_Times6);
            case (8):
                return ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.IVIWheel_Times8);
            default:
                DKCLog.Error("Supercharger not set up for " + m_superCharger.MultiplierBonus);
                break;
        }

        return null;
    }

	public void GoToStore()
	{
		Close();

		PurchaseManager purchaseManager = ManagerCollection.Get<PurchaseManager>();
		// Sets the store to open at the investment position before the store popup is shown.
		purchaseManager.SetQueueScoreState(PurchaseManager.StorePosition.Investment);

		// send the user to the in-game store
		SceneTransitionManager sceneManager = ManagerCollection.Get<SceneTransitionManager>();
		// The store coroutine runs on the scene transition manager, so it does not depend on this
		// popup staying active after Close.
		sceneManager.StartCoroutine(StorePopup.ShowCoroutine(CTAAnalyticGenerator.SubscriptionImpressionName, CTAAnalyticGenerator.CTACategory.Wheel, CTAAnalyticGenerator.SubscriptionSubCategory.ROW.ToString()));
	}
}
