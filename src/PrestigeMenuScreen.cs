/*
 * Runs the prestige popup as a small state machine, driven by button handlers (Prestige,
 * ConfirmPrestige, CancelPrestige, the conjure methods) and by public callbacks that report
 * animation progress (EntryAnimationFinished, OnScrollShown, PrestigeSequenceAnimationFinished,
 * NUFDefaultReached). Start loads the visual sequence, moves the static first-NUF flag into the
 * animator's "FirstNUF" bool and fills the relic list and reward texts. Populate runs again
 * whenever the prestige wallet changes while the screen is enabled. The main path is Entry, Start,
 * PrestigePending, Confirm, Running, Completed, and cancelling returns to Start. BackPressed,
 * OnClicked and OnPopupFocused all read the same state to choose between cancelling, skipping
 * ahead, closing a sub-panel or setting the bars.
 */
using System.Collections;
using System.Collections.Generic;
using MelriLor;
using MelriLor.Core;
using MelriLor.Localisation;
using MelriLor.UI;
using UnityEngine;
using UnityEngine.UI;

public class PrestigeMenuScreen : Popup
{
    /// <summary>
    /// Frame offset added to both the skip target and the total frame count when OnClicked maps an
    /// animation skip onto the sequence audio.
    /// </summary>
    private const float PRESTIGE02_MAXFRAMES = 203f;
    /// <summary>
    /// Used only for display, in the investor button text and the subscription row title, where it
    /// appears as "20%".
    /// </summary>
    private const float INVEST_BONUS_PERCENT = 20f;

    /// <summary>
    /// Entry is -1 so it sits before Start; Prestige() ignores every state except Start.
    /// </summary>
    public enum State
    {
        Entry = -1,
        Start = 0,
        PrestigePending,
        Confirm,
        Running,
        Completed,
        ConjureRelicOpening,
        ConjureRelicOpened,
    }

    /// <summary>
    /// One-shot handoff: NUFPrestigeStart sets it before showing the popup, and Start reads it and
    /// then resets it, so only the next opened screen sees true.
    /// </summary>
    public static bool NextPrestigeIsFirstNuf = false;

    [SerializeField]
    private Transform m_container;

    [SerializeField]
    private ArtifactSelectItem m_itemTemplate;
    [SerializeField]
    private ArtifactSelectItem m_blankTemplate;
    [SerializeField]
    private List<ArtifactSelectItem> m_items = new List<ArtifactSelectItem>();
    [SerializeField]
    private List<ArtifactSelectItem> m_blankItems = new List<ArtifactSelectItem>();

    [SerializeField]
    private DKCButton m_prestigeButton;
    [SerializeField]
    private UnityEngine.UI.Button m_cancelButton;

    [SerializeField, Header("Currency")]
    private Text m_currencyText;

    /// <summary>
    /// Name of the last NUF animation step reached. It is cleared when a prestige starts and set by
    /// NUFDefaultReached, and tutorials poll it through IsInNufAnimState.
    /// </summary>
    private string m_nufSequenceStep = string.Empty;

    [SerializeField, Header("Reward")]
    private Text m_RewardText;

    [SerializeField]
    private DKCButton m_investButton;

    [SerializeField]
    private Text m_investText;

    [SerializeField, Header("Artifact View")]
    private ArtifactItemView m_artifactView;

    [SerializeField]
    private Text m_conjureCost;
    [SerializeField]
    private SmartText[] m_conjureButtonCosts;
    [SerializeField]
    private Button m_conjureRelicButton;
    [SerializeField]
    private DKCButton m_conjureRelicDKCButton;
    [SerializeField]
    private GameObject m_conjureItem;

    [SerializeField, Header("New Conjureee")]
    private ArtifactItemView m_newConjureView;

    [SerializeField, Header("Animation")]
    private Animator m_prestigeAnimator;
    [SerializeField]
    private Text m_checkAmountText;
    [SerializeField]
    private SmartText m_checkDupeAmountText;
    [SerializeField]
    private SmartText m_contractReceiveAmountText;
    [SerializeField]
    private SmartText m_contractAuditAmountText;
    [SerializeField]
    private SmartText m_contractRaidsAmountText;
    [SerializeField]
    private SmartText m_contractUpgradesAmountText;
    [SerializeField]
    private LocaliseText m_contractTitleText;
    [SerializeField]
    private PrestigeSequenceLoader m_prestigeSequenceLoader;


    [SerializeField, Header("Unsubbed Value Texts")]
    private GameObject m_unsubbedTexts;
    [SerializeField]
    private SmartText m_upgradesAmountText;
    [SerializeField]
    private SmartText m_auditAmountText;

    [SerializeField]
    private SmartText m_raidsAmountText;

    [SerializeField, Header("Subbed Value Texts")]
    private GameObject m_subbedTexts;

    [SerializeField]
    private SmartText m_subbedUpgradesAmountText;

    [SerializeField]
    private SmartText m_subbedAuditAmountText;

    [SerializeField]
    private SmartText m_subbedRaidsAmountText;
    [SerializeField]
    private SmartText m_investmentAmountText;

    [SerializeField]
    private UnityEngine.UI.Text m_investmentTitle;

    [SerializeField]
    private Transform[] m_disableOnNUFConfirm;

    [SerializeField]
    private Transform m_scribbles;

    /// <summary>
    /// Starts at Entry, so prestige input is ignored until EntryAnimationFinished moves to Start.
    /// </summary>
    private State m_prestigeMenuState = State.Entry;
    private AudioSource m_sequenceAudioSource;

    public State CurrentState
    {
        get
        {
            return m_prestigeMenuState;
        }
    }

    private void OnEnable()
    {
        // Repaints the wallet, reward texts and conjure affordability whenever prestige currency
        // changes; OnDisable removes the handler so each enable adds exactly one.
        Profile.Instance.GetWallet(Currency.PrestigeCurrency).OnCurrencyChanged += Populate;
    }

    private void OnDisable()
    {
        Profile.Instance.GetWallet(Currency.PrestigeCurrency).OnCurrencyChanged -= Populate;
    }

    void Start()
    {
        // Must run before the flag is reset below, because it reads NextPrestigeIsFirstNuf to
        // choose the sequence to load.
        InitializePrestigeSetup();

        m_prestigeAnimator.SetBool("FirstNUF", NextPrestigeIsFirstNuf);
        NextPrestigeIsFirstNuf = false;

        m_prestigeAnimator.SetTrigger("SceneShown");
        SetState(State.Entry);
        // CloseArtifactInfo also calls Populate, so Populate runs twice on startup.
        CloseArtifactInfo();
        Populate();
    }

    private void InitializePrestigeSetup()
    {
        if (NextPrestigeIsFirstNuf == true)
        {
            // A first NUF always loads the Fire_1 sequence; any other prestige passes Unknown to
            // the loader.
            m_prestigeSequenceLoader.Load(PrestigeType.Fire_1);
        }
        else
        {
            m_prestigeSequenceLoader.Load(PrestigeType.Unknown);
        }

        m_prestigeAnimator.Rebind();
        // The loaded sequence supplies the animator controller override.
        m_prestigeAnimator.runtimeAnimatorController = m_prestigeSequenceLoader.CurrentPrestige.AnimationOverride;

        if (m_prestigeSequenceLoader.CurrentPrestige != null)
        {
            m_contractTitleText.SetKey(m_prestigeSequenceLoader.CurrentPrestige.ScrollTextID);
        }
    }

    private void SetState(State state)
    {
        m_prestigeMenuState = state;
    }

    public void HideBackButton()
    {
        m_cancelButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Compares against the step name recorded by NUFDefaultReached; until then the field is empty
    /// and only an empty string matches.
    /// </summary>
    public bool IsInNufAnimState(string state)
    {
        return state == m_nufSequenceStep;
    }

    /// <summary>
    /// Refreshes the texts and conjure section, then lays out one item per owned artifact, pads to
    /// two slots with blanks and styles the invest button by subscription status.
    /// </summary>
    private void Populate()
    {
        RefreshPrestigeTexts();
        RefreshConjureState();

        List<Artifact> displayArtifacts = ManagerCollection.Get<ArtifactManager>().OwnedArtifacts;

        // Instantiates from the template until the pool is at least as large as the owned list;
        // existing items are reused.
        while (displayArtifacts.Count > m_items.Count)
        {
            var item = Instantiate<ArtifactSelectItem>(m_itemTemplate);
            item.transform.SetParent(m_container);
            item.transform.localPosition = Vector3.zero;
            item.transform.localScale = Vector3.one;
            m_items.Add(item);
        }

        // Only the first Count pooled items are reinitialised with the current artifacts.
        for (int i = 0; i < displayArtifacts.Count; i++)
        {
            var item = m_items[i];
            item.Initialise(this, displayArtifacts[i]);
            item.Refresh();
        }

        // Pads the layout to two slots. With 1 owned artifact this makes 1 blank; with 2 or more
        // the count is 0 or negative, so no blank is made.
        int blankCount = 2 - displayArtifacts.Count;

        foreach (var item in m_blankItems)
        {
            Destroy(item.gameObject);
        }
        m_blankItems.Clear();

        for (int i = 0; i < blankCount; i++)
        {
            var item = Instantiate<ArtifactSelectItem>(m_blankTemplate);
            item.transform.SetParent(m_container);
            item.transform.localPosition = Vector3.zero;
            item.transform.localScale = Vector3.one;
            m_blankItems.Add(item);
        }

        // The invest button and its text are visible only when the IAP store area is available.
        bool investAvailable = ManagerCollection.Get<GameAreaManager>().GetArea(GameAreas.IAPStore).IsAvailable;
        m_investButton.SetVisible(investAvailable);
        if (m_investText != null)
        {
            m_investText.SetVisible(investAvailable);
        }

        InvestorManager investorManager = ManagerCollection.Get<InvestorManager>();

        // Investors get a normal button with the "subscribed" text, and others get the CTA style
        // with the sales text; both insert the bonus as "20%".
        if (investorManager.IsInvestor)
        {
            m_investButton.SetState(DKCButton.ButtonStates.Normal);
            if (m_investText != null)
            {
                m_investText.text = Localisation.Instance.TranslateWithParameter("SUBSCRIPTION_CARROT_PRESTIGE_SUBSCRIBED", INVEST_BONUS_PERCENT + "%");
            }
        }
        else
        {
            m_investButton.SetState(DKCButton.ButtonStates.CTA);
            if (m_investText != null)
            {
                m_investText.text = Localisation.Instance.TranslateWithParameter("SUBSCRIPTION_CARROT_PRESTIGE", INVEST_BONUS_PERCENT + "%");
            }
        }
    }

    /// <summary>
    /// Hides the conjure section once no artifact is left to own. Otherwise it shows
    /// NextArtifactCost on the label and every button cost text, and enables the button only if the
    /// wallet can afford that cost.
    /// </summary>
    public void RefreshConjureState()
    {
        List<Artifact> unownedArtefacts = ManagerCollection.Get<ArtifactManager>().NotOwnedArtifacts;
        bool hasRemainingArtifacts = (unownedArtefacts.Count > 0);

        if (hasRemainingArtifacts)
        {
            int currencyAmount = ManagerCollection.Get<ArtifactManager>().NextArtifactCost;

            string costString = currencyAmount.CurrencyToString();
            m_conjureCost.SetText(costString);

            for (int i = 0; i < m_conjureButtonCosts.Length; i++)
            {
                m_conjureButtonCosts[i].SetLocalisedTextParams(costString);
            }

            if (m_conjureRelicDKCButton != null)
            {
                if (Profile.Instance.GetWallet(Currency.PrestigeCurrency).CanAfford(currencyAmount) == true)
                {
                    m_conjureRelicDKCButton.SetState(DKCButton.ButtonStates.Normal);
                }
                else
                {
                    m_conjureRelicDKCButton.SetState(DKCButton.ButtonStates.Disabled);
                }
            }

            m_conjureItem.SetActive(true);
        }
        else
        {
            m_conjureItem.SetActive(false);
        }
    }

    /// <summary>
    /// Performs the prestige through PrestigeManager, then repaints so the wallet and check amounts
    /// show the result.
    /// </summary>
    public void AnimUpdateText()
    {
        ManagerCollection.Get<PrestigeManager>().Prestige();
        RefreshPrestigeTexts();
    }

    public void RefreshPrestigeTexts()
    {
        double checkAmount = Profile.Instance.GetWallet(Currency.PrestigeCurrency).Value;

        // Two decimals. The third argument is true only for exact multiples of 1e6; for example
        // 3,000,000 gives true and 3,500,000 gives false.
        m_currencyText.SetText(checkAmount.GetNumberComponents(2, true, checkAmount % 1e+06 == 0d).Full);

        PrestigeManager prestigeManager = ManagerCollection.Get<PrestigeManager>();

        PrestigeManager.PrestigeReward reward = prestigeManager.GetCurrentPrestigeReward();

        // Every reward component is formatted with zero decimals.
        string prestigeRewardString = reward.Total.GetNumberComponents(0).Full;
        string prestigeAuditString = reward.Audits.GetNumberComponents(0).Full;
        string prestigeUpgradesString = reward.Upgrades.GetNumberComponents(0).Full;
        string prestigeRaidsString = reward.Raids.GetNumberComponents(0).Full;
        string prestigeSpellBonusString = reward.SpellBonus.GetNumberComponents(0).Full;

        m_RewardText.SetText(prestigeRewardString);
        m_checkAmountText.SetText(prestigeRewardString);
        m_checkDupeAmountText.SetText(prestigeRewardString);
        // Prefixes the amount with the inline prestige icon tag.
        m_contractReceiveAmountText.SetText(string.Format("{0} {1}", "<img=prestige/>", prestigeRewardString));

        // Reads NUF from the animator bool because the static flag has already been cleared in
        // Start.
        bool isNuf = m_prestigeAnimator.GetBool("FirstNUF");
        m_scribbles.SetVisible(isNuf);

        InvestorManager investorManager = ManagerCollection.Get<InvestorManager>();
        // Both breakdown panels are hidden during NUF, where the scribbles show instead. Outside
        // NUF, exactly one panel shows: subscribed or unsubscribed.
        m_subbedTexts.SetActive(investorManager.IsInvestor && isNuf == false);
        m_unsubbedTexts.SetActive(investorManager.IsInvestor == false && isNuf == false);

        if (investorManager.IsInvestor == true)
        {
            m_subbedUpgradesAmountText.SetText("+ {0}", prestigeUpgradesString);
            m_subbedAuditAmountText.SetText("+ {0}", prestigeAuditString);
            m_subbedRaidsAmountText.SetText("+ {0}", prestigeRaidsString);

            // The spell bonus row and its "(+20%)" title are filled only for investors.
            m_investmentAmountText.SetText("+ {0}", prestigeSpellBonusString);
            m_investmentTitle.SetText(Localisation.Instance.TranslateWithParameter("STORE_IAP_NAME_SUBSCRIPTION") + " (+" + INVEST_BONUS_PERCENT + "%)");
        }
        else
        {
            m_upgradesAmountText.SetText("+ {0}", prestigeUpgradesString);
            m_auditAmountText.SetText("+ {0}", prestigeAuditString);
            m_raidsAmountText.SetText("+ {0}", prestigeRaidsString);
        }

        // The button is enabled only when the total reward is at least 1 (0.6, for example,
        // disables it), or when the debug override is set.
        if (reward.Total >= 1 || prestigeManager.DEBUG_AlwaysAllowPrestige == true)
        {
            m_prestigeButton.SetState(DKCButton.ButtonStates.Normal);
        }
        else
        {
            m_prestigeButton.SetState(DKCButton.ButtonStates.Disabled);
        }
    }

    public void PlayRelicLevelUp()
    {
        m_prestigeAnimator.SetTrigger("RelicLevelUp");
    }

    public void Prestige()
    {
        // Ignores repeated taps once a prestige is pending or running.
        if (m_prestigeMenuState != State.Start)
            return;

        StartCoroutine(PrestigeCoroutine());
    }

    private IEnumerator PrestigeCoroutine()
    {
        // Shows the cancel button so the player can back out; CancelPrestige accepts
        // PrestigePending.
        m_cancelButton.gameObject.SetActive(true);
        m_nufSequenceStep = string.Empty;
        m_prestigeAnimator.SetBool("PrestigeStart", true);
        ManagerCollection.Get<SceneTransitionManager>().ToggleUI(SceneTransitionManager.UIState.ShowNoBars);
        ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.Prestige_ScrollPopUp);
        // The state is set before the single-frame yield, so handlers see PrestigePending straight
        // away.
        SetState(State.PrestigePending);
        yield return null;
    }

    public void OnScrollShown()
    {
        SetState(State.Confirm);
    }

    public void ConfirmPrestige()
    {
        // Accepts PrestigePending as well as Confirm, so confirming works before the scroll has
        // finished showing.
        if (m_prestigeMenuState != State.PrestigePending && m_prestigeMenuState != State.Confirm)
            return;

        SingletonInstance<EnvironmentManager>.Instance.JumpToRoom(EnvironmentFocusRoom.InitialReception);

        // Clears any pending On_Clicked trigger before the confirm bool is set.
        m_prestigeAnimator.ResetTrigger("On_Clicked");

        m_prestigeAnimator.SetBool("PrestigeConfirm", true);
        // In the first NUF the prestige is applied right away here, the listed transforms are
        // hidden and the scribbles are shown.
        if (m_prestigeAnimator.GetBool("FirstNUF") == true)
        {
            ManagerCollection.Get<PrestigeManager>().Prestige();

            for (int i = 0; i < m_disableOnNUFConfirm.Length; i++)
            {
                m_disableOnNUFConfirm[i].SetVisible(false);
            }
            m_scribbles.SetVisible(true);
        }
        ManagerCollection.Get<SceneTransitionManager>().ToggleUI(SceneTransitionManager.UIState.ShowNoBars);

        // Keeps the sequence audio source so OnClicked can seek it when skipping.
        m_sequenceAudioSource = ManagerCollection.Get<SoundManager>().PlaySoundType(m_prestigeSequenceLoader.CurrentPrestige.PrestigeSound);

        // Music stays paused until PrestigeSequenceAnimationFinished or NUFDefaultReached unpauses
        // it.
        ManagerCollection.Get<MusicManager>().Pause(MusicManager.PauseType.Prestige);
        SetState(State.Running);
    }

    public void CancelPrestige()
    {
        if (m_prestigeMenuState != State.PrestigePending && m_prestigeMenuState != State.Confirm)
            return;

        // Sets the animator's Back bool and restores the prestige popup's own UI state before
        // returning to Start.
        m_prestigeAnimator.SetBool("Back", true);
        ManagerCollection.Get<SceneTransitionManager>().SetUIState(PopupType.Prestige);
        SetState(State.Start);
    }

    public void PrestigeAnimationFinished()
    {
        // Restores the prestige popup's bar layout after the no-bars sequence, then allows a new
        // prestige.
        ManagerCollection.Get<SceneTransitionManager>().ToggleUI(ManagerCollection.Get<SceneTransitionManager>().PopupUIState(PopupType.Prestige));
        SetState(State.Start);
    }

    public void EntryAnimationFinished()
    {
        ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.UI_Generic_PopupOpen);

        SetState(State.Start);
    }

    public void PrestigeSequenceAnimationFinished()
    {
        SetState(State.Completed);
        ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.Prestige_CheckSlam);
        ManagerCollection.Get<MusicManager>().UnPause(MusicManager.PauseType.Prestige);
        ManagerCollection.Get<MusicManager>().PlayMusic(MusicKey.PrestigeEndSong);
    }

    /// <summary>
    /// No state check here; it repeats the affordability logic of RefreshConjureState so the button
    /// is current when the panel opens.
    /// </summary>
    public void OpenConjure()
    {
        SetState(State.ConjureRelicOpening);
        m_prestigeAnimator.SetBool("ConjurePopup", true);

        if (m_conjureRelicDKCButton != null)
        {
            int currencyAmount = ManagerCollection.Get<ArtifactManager>().NextArtifactCost;
            if (Profile.Instance.GetWallet(Currency.PrestigeCurrency).CanAfford(currencyAmount) == true)
            {
                m_conjureRelicDKCButton.SetState(DKCButton.ButtonStates.Normal);
            }
            else
            {
                m_conjureRelicDKCButton.SetState(DKCButton.ButtonStates.Disabled);
            }
        }
    }

    public void CloseConjure()
    {
        SetState(State.Start);
        m_prestigeAnimator.SetBool("ConjurePopup", false);
    }

    public void OnConjureShown()
    {
        SetState(State.ConjureRelicOpened);
    }

    /// <summary>
    /// Only a successful purchase closes the panel, returns to Start and shows the ArtifactConjured
    /// popup; on failure the state stays as it was.
    /// </summary>
    public void OpenConjureNewArtifact()
    {
        bool purchased = BuyArtifact();

        if (purchased == true)
        {
            ManagerCollection.Get<SceneTransitionManager>().ShowPopup(PopupType.ArtifactConjured);
            m_prestigeAnimator.SetBool("ConjurePopup", false);
            SetState(State.Start);
            ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.UI_Button_Conjure);
        }
    }

    public void CloseArtifactInfo()
    {
        m_prestigeAnimator.SetBool("RelicInfo", false);
        Populate();
    }

    public void OpenArtifactInfo(Artifact artifact)
    {
        m_artifactView.Initialize(artifact);
        m_prestigeAnimator.SetBool("RelicInfo", true);
    }

    public void StartPayout()
    {
        ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.Prestige_InsurancePayout);
    }

    private bool BuyArtifact()
    {
        Artifact boughtArtifact = ManagerCollection.Get<ArtifactManager>().PurchaseNewArtifact();
        // Repaints whether or not the purchase returned an artifact; a null result means nothing
        // was bought.
        Populate();
        return boughtArtifact != null;
    }

    /// <summary>
    /// Records the step for IsInNufAnimState and unpauses the music. A Confirm state is left alone;
    /// any other state returns to Start.
    /// </summary>
    public void NUFDefaultReached()
    {
        m_nufSequenceStep = "NUFDefault";
        if (m_prestigeMenuState != PrestigeMenuScreen.State.Confirm)
        {
            SetState(PrestigeMenuScreen.State.Start);
        }
        ManagerCollection.Get<MusicManager>().UnPause(MusicManager.PauseType.Prestige);
    }

    public override bool BackPressed()
    {
        // While the sequence runs, back acts as a skip; in PrestigePending the press is swallowed;
        // in Confirm it cancels. Then the conjure panel and relic info close in that order, and
        // false lets the base popup handle the press.
        if (m_prestigeMenuState == State.Running)
        {
            OnClicked();
            return true;
        }
        else if (m_prestigeMenuState == State.PrestigePending)
        {
            return true;
        }
        else if (m_prestigeMenuState == State.Confirm)
        {
            CancelPrestige();
            return true;
        }
        else if (m_prestigeAnimator.GetBool("ConjurePopup") == true)
        {
            CloseConjure();
            return true;
        }
        else if (m_prestigeAnimator.GetBool("RelicInfo") == true)
        {
            CloseArtifactInfo();
            return true;
        }

        return false;
    }

    public override void OnPopupFocused()
    {
        // Tutorial rules take priority; when they set the bars, the normal handling below is
        // skipped.
        bool overrided = OnPopupFocusedNufOverride();
        if (overrided == true)
            return;

        // No bars while a prestige is pending or running; otherwise the popup's default layout
        // applies.
        if (m_prestigeMenuState == State.PrestigePending ||
            m_prestigeMenuState == State.Running)
        {
            ManagerCollection.Get<SceneTransitionManager>().ToggleUI(SceneTransitionManager.UIState.ShowNoBars);
        }
        else
        {
            ManagerCollection.Get<SceneTransitionManager>().ToggleUI(ManagerCollection.Get<SceneTransitionManager>().PopupUIState(PopupType.Prestige));
        }
    }

    /// <summary>
    /// The APP_START tutorial forces no bars in every state, and BOSSROOM_ENTER forces them only
    /// during PrestigePending, Confirm or Running; it returns whether either rule applied.
    /// </summary>
    private bool OnPopupFocusedNufOverride()
    {
        bool overrided = false;
        Tutorial activeTutorial = ManagerCollection.Get<TutorialManager>().ActiveTutorial;
        if (activeTutorial != null)
        {
            var NUF_ID = "APP_START";
            bool firstNuf = activeTutorial.TutorialId == NUF_ID;
            if (firstNuf == true)
            {
                ManagerCollection.Get<SceneTransitionManager>().ToggleUI(SceneTransitionManager.UIState.ShowNoBars);
                overrided = true;
            }

            var BossArrival_ID = "BOSSROOM_ENTER";

            bool secondNuf = activeTutorial.TutorialId == BossArrival_ID;
            if (secondNuf == true)
            {
                if (m_prestigeMenuState == PrestigeMenuScreen.State.PrestigePending ||
                    m_prestigeMenuState == PrestigeMenuScreen.State.Confirm ||
                    m_prestigeMenuState == PrestigeMenuScreen.State.Running)
                {
                    ManagerCollection.Get<SceneTransitionManager>().ToggleUI(SceneTransitionManager.UIState.ShowNoBars);
                    overrided = true;
                }
            }
        }
        return overrided;
    }

    /// <summary>
    /// Skips only while Running and outside the first NUF. It jumps the animation to the first skip
    /// frame ahead of the current frame and leaves it alone once all skip frames are passed.
    /// </summary>
    public void OnClicked()
    {
        if (m_prestigeMenuState == State.Running && m_prestigeAnimator.GetBool("FirstNUF") == false)
        {
            PrestigeVisualDefinition prestige = m_prestigeSequenceLoader.CurrentPrestige;
            float maxFrame = prestige.MaxFrames;

            // MaxFrames is the divisor below, so it must be positive whenever skip frames exist.
            if (maxFrame <= 0f && prestige.SkipTimeFrames.Count > 0)
            {
                UnityEngine.Debug.LogError("MaxFrames needs to be positive");
                return;
            }

            var stateInfo = m_prestigeAnimator.GetCurrentAnimatorStateInfo(0);
            float currentNormalised = stateInfo.normalizedTime;
            // Converts normalised time to frames. For example, 0.1 × 400 frames is frame 40.
            float currentFramesTime = currentNormalised * maxFrame;
            for (int i = 0; i < prestige.SkipTimeFrames.Count; i++)
            {
                float skipTarget = prestige.SkipTimeFrames[i];

                if (currentFramesTime < skipTarget)
                {
                    // With MaxFrames 400 and a skip target of 100, the animation jumps to 0.25.
                    var terminalSkipNormalised = skipTarget / prestige.MaxFrames;
                    m_prestigeAnimator.Play(stateInfo.fullPathHash, 0, terminalSkipNormalised);

                    if (m_sequenceAudioSource != null)
                    {
                        // The audio spans the offset plus the sequence. Using the numbers above,
                        // (100 + 203) / (400 + 203) gives about 0.502 of the clip length.
                        var targetsoundFrame = skipTarget + PRESTIGE02_MAXFRAMES;
                        var totalFrames = prestige.MaxFrames + PRESTIGE02_MAXFRAMES;
                        var terminalSoundNormalised = targetsoundFrame / totalFrames;
                        var soundLength = m_sequenceAudioSource.clip.length;
                        m_sequenceAudioSource.Stop();
                        // Clamped so the seek never passes the clip's end.
                        m_sequenceAudioSource.time = Mathf.Min(soundLength, terminalSoundNormalised * soundLength);
                        m_sequenceAudioSource.Play();
                    }
                    break;
                }
            }
        }
    }

    public void GoToStore()
    {
        // The popup closes first, and the store coroutine runs on SceneTransitionManager rather
        // than on this closed popup.
        Close();
        ManagerCollection.Get<PurchaseManager>().SetQueueScoreState(PurchaseManager.StorePosition.Investment);
        ManagerCollection.Get<SceneTransitionManager>().StartCoroutine(StorePopup.ShowCoroutine(CTAAnalyticGenerator.SubscriptionImpressionName,
                                                            CTAAnalyticGenerator.CTACategory.Prestige,
                                                            CTAAnalyticGenerator.SubscriptionSubCategory.ROW.ToString()));
    }
}
