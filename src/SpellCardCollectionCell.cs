/*
 * Displays one spell card in a collection grid and keeps it current while enabled. It subscribes
 * to the card's new-status and duplicate events and to the manager's purchase event. A flag guards
 * against subscribing twice. Initialise unsubscribes from the previous card before switching to
 * the new one and resubscribing. Refresh shows the full frame, rarity, duplicates and new badge
 * for an owned card, or an unknown placeholder otherwise.
 */
using System;
using UnityEngine;

public class SpellCardCollectionCell : MonoBehaviour
{
    /// <summary>
    /// OnClicked invokes this directly, so it must be set before the cell can be clicked.
    /// </summary>
    public Action<ICollectable> OnCardSelected;

    [SerializeField]
    private SpellCardFrameDisplay m_frameDisplay;
    [SerializeField]
    private GameObject m_newBadge;
    [SerializeField]
    private CollectableDuplicateDisplay m_duplicateDisplay;
    [SerializeField]
    public CollectableFramePopulator m_rarity;

    private SpellCard m_spellCard;
    /// <summary>
    /// Ensures each handler is added once and removed only if it was added, whatever order the
    /// enable, disable and Initialise calls come in.
    /// </summary>
    private bool m_hasRegisteredEvents;

    public SpellCard SpellCard
    {
        get
        {
            return m_spellCard;
        }
    }

    /// <summary>
    /// If the cell is enabled before Initialise, no card is set yet, so registration is skipped and
    /// Refresh shows the unknown placeholder.
    /// </summary>
    private void OnEnable()
    {
        RegisterEvents();
        Refresh();
    }

    private void OnDisable()
    {
        UnRegisterEvents();
    }

    private void RegisterEvents()
    {
        if (m_spellCard != null && !m_hasRegisteredEvents)
        {
            m_spellCard.NewStatusChanged += Refresh;
            m_spellCard.DuplicatesChanged += Refresh;
            ManagerCollection.Get<SpellCardManager>().OnSpellCardPurchased += RefreshForLevelUp;
            m_hasRegisteredEvents = true;
        }
    }

    private void UnRegisterEvents()
    {
        // Unsubscribes from whatever m_spellCard holds now. This is why Initialise calls it before
        // replacing the card.
        if (m_spellCard != null && m_hasRegisteredEvents)
        {
            m_spellCard.NewStatusChanged -= Refresh;
            m_spellCard.DuplicatesChanged -= Refresh;
            ManagerCollection.Get<SpellCardManager>().OnSpellCardPurchased -= RefreshForLevelUp;
            m_hasRegisteredEvents = false;
        }
    }

    private void OnRaidStatus(Raid raid)
    {
        Refresh();
    }

    private void Refresh()
    {
        // A null card and an unowned card both take the placeholder branch.
        if (m_spellCard != null && m_spellCard.IsOwned)
        {
            m_frameDisplay.SetSpellCard(m_spellCard);
            m_rarity.Populate(m_spellCard);
            m_duplicateDisplay.gameObject.SetActive(true);
            m_duplicateDisplay.Initialise(m_spellCard);
            m_newBadge.SetActive(m_spellCard.IsNew);
        }
        else
        {
            m_frameDisplay.DisplayUnknownSpellCard();
            // Passes Rarity.None together with the card, which may be null here.
            m_rarity.Populate(Rarity.None, m_spellCard);
            m_duplicateDisplay.gameObject.SetActive(false);
            m_newBadge.SetActive(false);
        }
    }

    public void Initialise(SpellCard spell)
    {
        // Unsubscribe, swap, subscribe, refresh: this order leaves no handlers attached to the old
        // card.
        UnRegisterEvents();
        m_spellCard = spell;
        RegisterEvents();
        Refresh();
    }

    public void OnClicked()
    {
        OnCardSelected(m_spellCard);
    }

    public void RefreshForLevelUp(SpellCard spellCard, int amount)
    {
        // This is a bit of a hack but it prevents the constantly refreshing the level for every catalogue of everything
        if (m_frameDisplay != null && (m_spellCard != null && m_spellCard == spellCard))
        {
            // The purchased amount is not used. The frame is redrawn with the card's current
            // Level.
            m_frameDisplay.SetSpellCard(m_spellCard, m_spellCard.Level);
        }
    }
}
