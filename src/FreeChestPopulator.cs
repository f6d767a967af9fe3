/*
 * Drives a free-chest button from FreeChestManager's countdown, polling SecondsRemaining on Awake
 * and every frame. m_showingTimer remembers which mode was last applied. The button is therefore
 * disabled or re-enabled only when the countdown crosses zero, while the timer text is rewritten
 * every frame that time remains.
 */
using MelriLor.UI;
using System;
using UnityEngine;
using UnityEngine.UI;

public class FreeChestPopulator : MonoBehaviour
{
    [SerializeField] private Text m_timerText;
    [SerializeField] private DKCButton m_collectButton;
    /// <summary>
    /// Starts false. If the first Refresh finds no time left, the button state is never set and
    /// stays as authored.
    /// </summary>
    public bool m_showingTimer;

    private FreeChestManager m_freeChestManager;

    private void Awake()
    {
        m_freeChestManager = ManagerCollection.Get<FreeChestManager>();

        Refresh();
    }

    private void Update()
    {
        Refresh();
    }

    private void Refresh()
    {
        double secondsRemaining = m_freeChestManager.SecondsRemaining;

        // TimeSpan.Zero.TotalSeconds is 0, so any positive remainder counts as time left. For
        // example, 0.4 seconds still shows the timer and keeps the button disabled.
        if(secondsRemaining > TimeSpan.Zero.TotalSeconds)
        {
            if(m_showingTimer == false)
            {
                m_collectButton.SetState(DKCButton.ButtonStates.Disabled);
                m_showingTimer = true;
            }

            m_timerText.SetText(secondsRemaining.TimeToString(0));
        }
        else
        {
            // Re-enables the button once, on the frame the countdown reaches zero or below.
            if (m_showingTimer)
            {
                m_collectButton.SetState(DKCButton.ButtonStates.Normal);
                m_showingTimer = false;
            }
        }
    }

    public void _OpenInfo()
    {
        m_freeChestManager.OpenChestInfo();
    }

    public void _Open()
    {
        m_freeChestManager.OpenChest();
    }
}
