/*
 * Runs a two-option reward popup as one coroutine. Start fills both choices from the present
 * manager's IVI choice data, shows the spell menu, then waits until a button handler moves Result
 * away from None. Cancel, or no connection after choosing, ends the popup without a video.
 * Otherwise the content is hidden, an ad video plays through the advertising manager, and the
 * chosen spell or reward is given only if the manager reports the player entitled. Every exit path
 * of Start calls FinishAllIVICouriers before closing.
 */
using Clicker.Core;
using MelriLor;
using MelriLor.Core;
using MelriLor.Localisation;
using MelriLor.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class CourierPopup : Popup
{
    [SerializeField] private CourierErrorMenu m_errorMenu;
    [SerializeField] private CourierSpellMenu m_spellMenu;
    [SerializeField] private Transform m_content;
    /// <summary>
    /// None means no choice yet; the button handlers overwrite it and Start polls it through
    /// PlayerMakesChoice.
    /// </summary>
    private ResultType m_resultType;
    private AdvertisingManager m_advertisingManager = null;
    /// <summary>
    /// Slots 0 and 1 match the two buttons. For each slot GenerateRewards sets either the spell
    /// entry or the reward entry and leaves the other null, which GiveReward relies on.
    /// </summary>
    private SpellDefinition[] m_spellChoices;
    private RewardContent[] m_rewardChoices;
    /// <summary>
    /// Filled only for spell slots; a reward slot keeps the enum's default value, which is what the
    /// impression events then log for it.
    /// </summary>
    private PresentDefinition.IVISpellType[] m_spellTypeChoices;
    /// <summary>
    /// Read only by RefreshState, which treats Offline differently from every other value.
    /// </summary>
    public enum State
    {
        NONE = -1,
        Offline = 0,
        NoVideos = 1,
        WaitingForVideo = 2,
        WatchToSpin = 3,
        PoweringUp = 4,
        SpinAvailable = 5,
        Spinning = 6,
        MAX = 7
    }
    /// <summary>
    /// ChoseOne and ChoseTwo map to slot 0 and slot 1 of the choice arrays.
    /// </summary>
    public enum ResultType
    {
        None,
        ChoseOne,
        ChoseTwo,
        Cancel
    }

    public ResultType Result { get { return m_resultType; } set { m_resultType = value; } }

    private void OnEnable()
    {
        ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.UI_Generic_PopupOpen);
    }

    /// <summary>
    /// The advertising manager is cached here because WatchVideo and the end of Start use it.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        m_advertisingManager = ManagerCollection.Get<AdvertisingManager>();
        Singleton<Tracking>.Instance.SendButtonActionEvent(FunnelData.FunnelType.IVI, Tracking.Button.AccessedScreenWithButton);
    }

    /// <summary>
    /// Unity runs an IEnumerator Start as a coroutine, so the popup's whole flow lives here and can
    /// wait across frames.
    /// </summary>
    IEnumerator Start()
    {
        CTAAnalyticGenerator.SendIVIPopupEvent(CTAAnalyticGenerator.CountType.Impression);

        m_errorMenu.SetVisible(false);
        m_spellMenu.SetVisible(true);

        // This must run before Populate and the impression events, because both read the arrays it
        // creates.
        GenerateRewards();

        m_spellMenu.Populate(m_spellChoices, m_rewardChoices);

        CTAAnalyticGenerator.CourierPopupIVIEvent(CTAAnalyticGenerator.CountType.Impression, m_spellTypeChoices[0]);
        CTAAnalyticGenerator.CourierPopupIVIEvent(CTAAnalyticGenerator.CountType.Impression, m_spellTypeChoices[1]);

        // WaitWhile re-checks PlayerMakesChoice each frame and resumes once any handler sets
        // Result.
        yield return new WaitWhile(PlayerMakesChoice);

        if (Result == ResultType.Cancel)
        {
            ManagerCollection.Get<PresentManager>().FinishAllIVICouriers();
            Close();
            ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.UI_Generic_PopupOpen);
            yield break;
        }
        else if (ManagerCollection.Get<OnlineServiceManager>().IsInternetConnected(true) == false)
        {
            Result = ResultType.None;
            m_spellMenu.SetVisible(false);
            m_errorMenu.SetVisible(true);
            yield return new WaitWhile(PlayerMakesChoice);
            ManagerCollection.Get<PresentManager>().FinishAllIVICouriers();
            Close();
            ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.UI_Generic_PopupOpen);
            yield break;
        }
        m_content.Hide();
        CTAAnalyticGenerator.SendIVICompletionEvent(CTAAnalyticGenerator.CountType.Impression);
        // Cancel has already returned, so Result is ChoseOne or ChoseTwo here. For example,
        // ChoseTwo gives index 1.
        int spellTypeChoiceIndex = (Result == ResultType.ChoseOne) ? 0 : 1;
        CTAAnalyticGenerator.CourierPopupIVIEvent(CTAAnalyticGenerator.CountType.Conversion, m_spellTypeChoices[spellTypeChoiceIndex]);
        CTAAnalyticGenerator.CourierPopupIVIEvent(CTAAnalyticGenerator.CountType.Impression, m_spellTypeChoices[spellTypeChoiceIndex], true);
        // Yielding on StartCoroutine suspends Start until the ad routine finishes.
        yield return StartCoroutine(WatchVideo());
        m_advertisingManager.CacheVideo();
        // When the player isn't entitled, nothing is given and no success events are sent, but the
        // couriers are still finished below.
        if (m_advertisingManager.IsEntitledToReward)
        {
            if (Result == ResultType.ChoseOne)
            {
                GiveReward(0);
            }
            else if (Result == ResultType.ChoseTwo)
            {
                GiveReward(1);
            }
            ManagerCollection.Get<PresentManager>().UserWatchedIVI();

            Singleton<Tracking>.Instance.SendButtonActionEvent(FunnelData.FunnelType.IVI, Tracking.Button.ButtonActionSucceeds);
            CTAAnalyticGenerator.SendIVICompletionEvent(CTAAnalyticGenerator.CountType.Conversion);
            CTAAnalyticGenerator.CourierPopupIVIEvent(CTAAnalyticGenerator.CountType.Conversion, m_spellTypeChoices[spellTypeChoiceIndex], true);
        }
        ManagerCollection.Get<PresentManager>().FinishAllIVICouriers();
        CloseNow();
    }

    /// <summary>
    /// A non-null spell in the slot is started; otherwise the slot's reward content is applied in
    /// the Courier economy context.
    /// </summary>
    private void GiveReward(int index)
    {
        if (m_spellChoices[index] != null)
        {
            ManagerCollection.Get<PresentManager>().StartSpell(m_spellChoices[index]);
        }
        else
        {
            ManagerCollection.Get<RewardManager>().ApplyRewardContents(m_rewardChoices[index], EconomyTracking.Context.Courier);
        }
    }

    /// <summary>
    /// Each slot is read from IVIChoiceOne or IVIChoiceTwo. A non-empty IVISpellID makes it a spell
    /// slot, with its definition looked up in the spell database. An empty one makes a reward slot,
    /// built from RewardID with the multiplier flags below.
    /// </summary>
    private void GenerateRewards()
    {
        m_spellChoices = new SpellDefinition[2];
        m_spellTypeChoices = new PresentDefinition.IVISpellType[2];
        m_rewardChoices = new RewardContent[2];

        MultiplierTypes ivirewardMultipliers = MultiplierTypes.Spell | MultiplierTypes.Trophy | MultiplierTypes.Wheel | MultiplierTypes.OnlyOnline;

        if (ManagerCollection.Get<PresentManager>().IVIChoiceOne.IVISpellID != string.Empty)
        {
            m_spellTypeChoices[0] = ManagerCollection.Get<PresentManager>().IVIChoiceOne.SpellType;
            m_spellChoices[0] = ManagerCollection.Get<CharacterManager>().SpellDatabase.GetDefinitionByStringId(ManagerCollection.Get<PresentManager>().IVIChoiceOne.IVISpellID);
        }
        else
        {
            m_rewardChoices[0] = ManagerCollection.Get<RewardManager>().CreateRewardContents(ManagerCollection.Get<PresentManager>().IVIChoiceOne.RewardID, ivirewardMultipliers);
        }


        if (ManagerCollection.Get<PresentManager>().IVIChoiceTwo.IVISpellID != string.Empty)
        {
            m_spellTypeChoices[1] = ManagerCollection.Get<PresentManager>().IVIChoiceTwo.SpellType;
            m_spellChoices[1] = ManagerCollection.Get<CharacterManager>().SpellDatabase.GetDefinitionByStringId(ManagerCollection.Get<PresentManager>().IVIChoiceTwo.IVISpellID);
        }
        else
        {
            m_rewardChoices[1] = ManagerCollection.Get<RewardManager>().CreateRewardContents(ManagerCollection.Get<PresentManager>().IVIChoiceTwo.RewardID, ivirewardMultipliers);
        }
    }

    /// <summary>
    /// Wraps the advertising routine with the Courier trigger so Start can yield on it.
    /// </summary>
    IEnumerator WatchVideo()
    {
        yield return StartCoroutine(m_advertisingManager.WatchVideoRoutine(AdvertisingManager.AdsTrigger.Courier));
    }

    /// <summary>
    /// The connection check takes precedence over the reported video state. Availability values not
    /// listed here leave the menus as they are.
    /// </summary>
    private void OnVideoStateChanged(AdvertisingManager.VideoAvailability videoState)
    {
        if (ManagerCollection.Get<OnlineServiceManager>().IsInternetConnected(true) == false)
        {
            RefreshState(State.Offline);
        }
        else if (videoState == AdvertisingManager.VideoAvailability.VideoReady)
        {
            RefreshState(State.WatchToSpin);
        }
        else if (videoState == AdvertisingManager.VideoAvailability.NoVideos)
        {
            RefreshState(State.NoVideos);
        }
        else if (videoState == AdvertisingManager.VideoAvailability.FetchingVideo)
        {
            RefreshState(State.WaitingForVideo);
        }
    }

    /// <summary>
    /// Only Offline has a menu of its own, the error menu; every other state keeps the choices on
    /// screen.
    /// </summary>
    private void RefreshState(State state)
    {
        m_errorMenu.SetVisible(state == State.Offline);
        m_spellMenu.SetVisible(state != State.Offline);
    }

    /// <summary>
    /// Used as the WaitWhile predicate: true keeps Start waiting.
    /// </summary>
    public bool PlayerMakesChoice()
    {
        return m_resultType == ResultType.None;
    }

    /// <summary>
    /// Unlike the spell choices, cancelling sends no tracking events.
    /// </summary>
    public void ChooseCancelPopup()
    {
        m_resultType = ResultType.Cancel;
    }

    /// <summary>
    /// Analytics read m_spellChoices, which Start fills before the menu is shown.
    /// </summary>
    public void ChooseSpellOne()
    {
        m_resultType = ResultType.ChoseOne;
        Singleton<Tracking>.Instance.SendButtonActionEvent(FunnelData.FunnelType.IVI, Tracking.Button.PressesButton);
        CTAAnalyticGenerator.SendIVIPopupEvent(CTAAnalyticGenerator.CountType.Conversion);
        SendChoiceAnalytics(m_resultType);
    }

    public void ChooseSpellTwo()
    {
        m_resultType = ResultType.ChoseTwo;
        Singleton<Tracking>.Instance.SendButtonActionEvent(FunnelData.FunnelType.IVI, Tracking.Button.PressesButton);
        CTAAnalyticGenerator.SendIVIPopupEvent(CTAAnalyticGenerator.CountType.Conversion);
        SendChoiceAnalytics(m_resultType);
    }

    /// <summary>
    /// Only the two spell results are reported, as slot index 0 or 1.
    /// </summary>
    private void SendChoiceAnalytics(ResultType selection)
    {
        if (selection == ResultType.ChoseOne || selection == ResultType.ChoseTwo)
        {
            Tracking.TrackCourierChoice(m_spellChoices, (selection == ResultType.ChoseOne) ? 0 : 1);
        }
    }
}
