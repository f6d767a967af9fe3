/*
 * Shows the player's away earnings and offers to double them through a video ad. Awake plays the
 * open sound and starts a coroutine that sets the buttons. The offline button shows when there is
 * no connection, the loading button shows until a video is ready, and the normal button then shows
 * only if the connection was up. Populate must run before any double claim: it fills the texts
 * from the AwayEarnings, keeps them for the reward, and sends an impression event. DoubleEarnings
 * sends a conversion event and starts IVIDoubleEarnings. That coroutine stops if offline;
 * otherwise it plays the video, caches the next one and, if the player is entitled, adds the
 * earnings once more to the soft currency wallet.
 */
using System.Collections;
using MelriLor;
using MelriLor.UI;
using UnityEngine;

public class WelcomeBackMessagePopup : Popup
{
    [SerializeField] SmartText m_messageText;
    [SerializeField] SmartText m_rewardText;
    [SerializeField] SmartText m_rewardOverlayText;
    [SerializeField] SmartText m_iviRewardOverlayText;
    [SerializeField] SmartText m_oldAmountText;
    [SerializeField] SmartText m_curAmountText;
    [SerializeField] SmartText m_realAmountText;
    [SerializeField] SmartText m_earnRateText;
    [SerializeField] GameObject m_debugPanel;
    [SerializeField] GameObject offlineBtn;
    [SerializeField] GameObject videoLoadingBtn;
    [SerializeField] GameObject normalBtn;

    /// <summary>
    /// Filled by Populate and read by IVIDoubleEarnings when granting the reward.
    /// </summary>
    Profile.AwayEarnings m_earnings;
    AdvertisingManager m_advertisingManager;

    protected override void Awake()
    {       
        
        base.Awake();

        m_advertisingManager = ManagerCollection.Get<AdvertisingManager>();

       ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.UI_Generic_PopupOpen);

        StartCoroutine(CheckConnectionState());
    }

    IEnumerator CheckConnectionState()
    {
        // Connection is sampled once; the normal button later uses this value even if the
        // connection changes while waiting.
        bool isConnected = ManagerCollection.Get<OnlineServiceManager>().IsInternetConnected();

        offlineBtn.SetActive(!isConnected);

        videoLoadingBtn.SetActive(true);
        normalBtn.SetActive(false);

        // Polls once per frame with no time limit until the advertising manager reports a ready
        // video.
        while (!m_advertisingManager.IsVideoReady())
        {
            yield return null;
        }

        videoLoadingBtn.SetActive(false);
        normalBtn.SetActive(isConnected);

        yield return null;
    }

    public override void Close()
    {
        base.Close();

        ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.UI_Generic_PopupOpen);
    }

    public void Populate(Profile.AwayEarnings awayEarnings)
    {
        m_earnings = awayEarnings;

        m_messageText.SetLocalisedTextParams(
            awayEarnings.timeAway.TimeToString(),
            awayEarnings.earnings.CurrencyToString
            (
                NumberFormatter.CurrencyOptions.Limit, false)
                );

       m_rewardText.SetText("<img=soft/>" + awayEarnings.earnings.CurrencyToString( NumberFormatter.CurrencyOptions.Round));

       m_rewardOverlayText.SetText("<img=soft/>" + awayEarnings.earnings.CurrencyToString( NumberFormatter.CurrencyOptions.Round));

       // The overlay shows twice the earnings, so 150 displays as 300, while IVIDoubleEarnings
       // adds the earnings a single time.
       m_iviRewardOverlayText.SetText("<img=soft/>" + (awayEarnings.earnings * 2).CurrencyToString( NumberFormatter.CurrencyOptions.Round));

       m_oldAmountText.SetText("<img=soft/>" + awayEarnings.beforeCurrency.CurrencyToString( NumberFormatter.CurrencyOptions.Round, true, false));

        m_curAmountText.SetText("<img=soft/>" + awayEarnings.curCurrency.CurrencyToString( NumberFormatter.CurrencyOptions.Round, true, false));

        // Reads the live wallet balance, unlike the before and current amounts stored in the
        // earnings record.
        m_realAmountText.SetText
            (
                "<img=soft/>" + SingletonInstance<Profile>.Instance.GetWallet( Currency.SoftCurrency).Value.CurrencyToString( NumberFormatter.CurrencyOptions.Round, true, false)
                );

        m_earnRateText.SetText
            (
                "<img=soft/>" + awayEarnings.offlineCurrencyPerSecond.CurrencyToString( NumberFormatter.CurrencyOptions.Round, true, false) + "/s"
                );

        // Constant false, so the debug panel is always hidden when present.
        bool showDebugInfo = false;

        if (m_debugPanel != null)
        {
            m_debugPanel.gameObject.SetActive( showDebugInfo);
        }
        
        // This is shown before we know that the player has double claimed. If we don't have the connection, it's all void anyway.
        CTAAnalyticGenerator.SendDoublerGoldIVIEvent(CTAAnalyticGenerator.CountType.Impression);
    }

    public void DoubleEarnings()
    {
        // This event goes when they start trying to watch a video, so we know that they've attempted to accept the offer.
        // We could do it only when starting the video has succeeded, which would prevent resonances, but that's a big and more intricate change for the
        // little gain given we could always clean this up offline given the two events are separate and identifiable.
        CTAAnalyticGenerator.SendDoublerGoldIVIEvent(CTAAnalyticGenerator.CountType.Conversion);


        StartCoroutine(IVIDoubleEarnings());
    }

    public IEnumerator IVIDoubleEarnings()
    {
        var onlineServiceManager = ManagerCollection.Get<OnlineServiceManager>();
        if( ! onlineServiceManager.IsInternetConnected())
        {
            yield break;
        }

        // Sent only after the connection check passes, unlike the conversion event already sent by
        // DoubleEarnings.
        CTAAnalyticGenerator.SendDoublerGoldIVICompletionEvent(CTAAnalyticGenerator.CountType.Impression);

        // Waits for the video routine to finish before entitlement is read below.
        yield return StartCoroutine( m_advertisingManager.WatchVideoRoutine( AdvertisingManager.AdsTrigger.NONE));

        // Requests the next video once this one has been watched.
        m_advertisingManager.CacheVideo();
            
        // Nothing is granted unless the advertising manager reports the player entitled, so a
        // video that fails or is skipped adds no currency.
        if (m_advertisingManager.IsEntitledToReward)
        {
            SingletonInstance<Profile>.Instance.GetWallet( Currency.SoftCurrency).Add(
                	m_earnings.earnings,
				EconomyTracking.Context.Room);
                
            ManagerCollection.Get<PresentManager>().UserWatchedIVI();

            // When the player actually get the reward and walk away, this goes.
            CTAAnalyticGenerator.SendDoublerGoldIVICompletionEvent(CTAAnalyticGenerator.CountType.Conversion);

            Tracking.Instance.SendButtonActionEvent(FunnelData.FunnelType.IVI, Tracking.Button.ButtonActionSucceeds);
            m_popAnimator.SetBool("IVI", true);

            ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.UI_Generic_PopupOpen);
        }

        yield return null;
    }  
}
