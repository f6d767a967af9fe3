/*
 * Drives one limited-time offer icon. Populate stores the offer and its product ID. Update, called
 * by Populate and by Unity each frame, looks the offer up again when needed, then shows or hides
 * the timer and button and refreshes the countdown. Assigning Visuals swaps in the parts of a
 * spawned visuals prefab and hooks its button to the offer popup.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Querys the LimitedTipeOfferManager for an ID and will update the display to match
/// Will hide itself when the offer has expired
/// </summary>
public class LimitedTimeOfferDisplay : MonoBehaviour
{
    [SerializeField]
    private Text m_timerText;

    [SerializeField]
    private GameObject m_timerParent;

    [SerializeField]
    private GameObject m_buttonParent;

    private LimitedTimeOfferManager m_offerManager;
    private string m_productId;
    private LimitedTimeOffer m_offer;

    private LimitedTimeOfferDisplayVisuals m_visuals;
    public LimitedTimeOfferDisplayVisuals Visuals
    {
        get
        {
            return m_visuals;
        }
        set
        {
            m_visuals = value;

            // Replaces the serialized references with the prefab's, and each assignment adds
            // another click listener to the new button.
            m_timerText = m_visuals.m_timerText;
            m_timerParent = m_visuals.m_timerParent;

            m_buttonParent = m_visuals.gameObject;
            m_visuals.m_button.OnClick.AddListener(_Pressed);
        }
    }


    /// <summary>
    /// -1 makes the first non-negative whole-second reading differ from it, so the text is written
    /// on the first pass.
    /// </summary>
    private int m_lastSeconds = -1;

    void Start()
    {
        m_offerManager = ManagerCollection.Get<LimitedTimeOfferManager>();
    }

    /// <summary>
    /// Give me an offer and I will do the rest
    /// </summary>
    public void Populate(LimitedTimeOffer offer)
    {
        m_offer = offer;
        m_productId = offer.ProductId;
        Update();
    }

    /// <summary>
    /// Update the display with information about the products. Will hide or show its self
    /// </summary>
    private void Update()
    {
        // If Populate runs before Start has fetched the manager, this clears the offer; once Start
        // has run, a later frame fetches it again by product ID.
        if (m_offerManager == null || m_productId == null)
        {
            m_offer = null;
            return;
        }

        if (m_offer == null || m_offer.IsExpired)
        {
            m_offer = m_offerManager.GetOfferByProductID(m_productId);
        }
        
        if (ShouldShow())
        {
            // DateTime.MaxValue marks an offer with no end, so its timer is hidden.
            if (m_offer.EndTime != DateTime.MaxValue)
            {
                m_timerParent.Show();
            }
            else
            {
                m_timerParent.Hide();
            }

            m_buttonParent.Show();

            int seconds = Mathf.FloorToInt((float)m_offer.SecondsRemaining);
            // The text is rewritten once per whole second: 59.7 and 59.2 both floor to 59, so only
            // the first of them writes.
            if (seconds != m_lastSeconds)
            {
                m_timerText.SetText(TimeFormatterExtensions.TimeToString(m_offer.SecondsRemaining));
                m_lastSeconds = seconds;
            }

        }
        else
        {
            m_timerParent.Hide();
            m_buttonParent.Hide();
        }
    }

    private bool ShouldShow()
    {
        // A purchased offer stays visible only when it is consumable.
        return m_offer != null && m_offerManager.ShouldShowIcon(m_offer) && !m_offer.IsExpired && (!m_offer.HasBeenPurchased || m_offer.Consumable);
    }

    public void _Pressed(Vector3 unused)
    {
        m_offerManager.ShowOfferPopupForProductID(m_productId, LimitedTimeOfferPopup.Origin.icon);
    }
}
