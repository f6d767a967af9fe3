/*
 * Shows progress toward a star chest. A spinner shows while loading; then it shows the chest
 * sprite and the wallet's stars against the rounded-up chest cost. A countdown to the wallet's
 * unlock date, measured against server time, refreshes once per second.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class StarChestPopulator : MonoBehaviour
{
    [SerializeField] private Text m_countText;
    [SerializeField] private GameObject m_spinner;
    [SerializeField]
    [FormerlySerializedAs("m_chestGraphics")]
    private GameObject m_populatedState;
    [SerializeField] private Image m_chestImage;
    [SerializeField] private Text m_timerText;

    private Chest m_chest;
    private StarWallet m_wallet;

    /// <summary>
    /// Handle to the running countdown; while it is non-null, Populate does not start a second one.
    /// </summary>
    private Coroutine m_updateLockTimerCoroutine = null;

    void OnEnable()
    {
        // Unity stops a behaviour's coroutines when its GameObject is deactivated, so the stale
        // handle is cleared here to let the next Populate restart the countdown.
        m_updateLockTimerCoroutine = null;
    }

    public void ShowSpinner()
    {
        m_spinner.SetActive(true);
        m_populatedState.SetActive(false);
    }

    public void Populate(StarWallet wallet, Chest chest)
    {

        m_spinner.SetActive(false);
        m_populatedState.SetActive(true);

        m_wallet = wallet;
        if(chest != null)
        {
            m_chestImage.sprite = ManagerCollection.Get<ChestManager>().Visuals.GetClosedSpriteForChestType(chest.Definition.Type);
            // The cost is rounded up for display, e.g. 12.3 shows as 13.
            double cost = System.Math.Ceiling(chest.Definition.PurchaseCost);
            m_countText.SetText(string.Format("{0}/{1}", m_wallet?.Value, cost.CurrencyToString(0)));
        }
        else
        {
            m_chestImage.sprite = ManagerCollection.Get<ChestManager>().Visuals.GetClosedSpriteForChestType(ChestType.None);
            // With no chest, the cost shows as "???" with the empty chest sprite; a null wallet
            // leaves the count blank before the slash.
            m_countText.SetText(string.Format("{0}/???", m_wallet?.Value));
        }

        // Begin countdown to unlock, if we're not already
        if (m_updateLockTimerCoroutine == null && m_wallet != null)
        {
            m_updateLockTimerCoroutine = StartCoroutine(UpdateLockTimerCoroutine());
        }
    }

    IEnumerator UpdateLockTimerCoroutine()
    {
        long lastUpdateSeconds = 0;
        bool active = false;
        while(true)
        {
            if(m_wallet != null)
            {
                System.DateTime unlockDate = m_wallet.UnlockDate;
                System.DateTime time = ManagerCollection.Get<OnlineServiceManager>().GetPCubedService<MelriLor.PCubed.Services.TimeService>().ComputedCurrentServerTime;
                System.TimeSpan timeUntil = unlockDate - time;
                // The timer counts down only while the unlock date is still ahead of server time.
                if (timeUntil.Ticks > 0)
                {
                    // The text is rebuilt only when the whole-second value changes or the timer
                    // has just reactivated, e.g. 90.7 seconds left floors to 90.
                    long totalSeconds = Mathf.FloorToInt((float)timeUntil.TotalSeconds);
                    if (!active || lastUpdateSeconds != totalSeconds)
                    {
                        active = true;
                        lastUpdateSeconds = totalSeconds;
                        string timeString = TimeFormatter.TimeToString(timeUntil);
                        m_timerText.SetText(timeString);
                    }
                }
                else
                {
                    active = false;
                }
            }
            // Runs on every tick, so the timer hides once the unlock time passes or while the
            // wallet is null.
            m_timerText.gameObject.SetActive(active);

            yield return new WaitForSeconds(1);
        }
    }
}
