/*
 * A picker list entry for a spell card, showing its frame, rarity and new badge. Refresh binds the
 * card and subscribes to its new-status change and to spell card purchases. OnEnable and OnDisable
 * re-attach and detach those handlers, and m_hasRegisteredEvents keeps each pair attached at most
 * once.
 */
using System;
using UnityEngine;

public class SpellCardPickerItem : APickerItem<SpellCard>
{
    public Action<SpellCard> Selected;

    public Action<SpellCard> Opened;

    [SerializeField]
    protected SpellCardFrameDisplay m_spellCardFrameDisplay;

    [SerializeField]
    private GameObject m_newBadge;

    private SpellCard m_spellCard;
    public SpellCard SpellCard
    {
        get { return m_spellCard; }
    }

    private bool m_hasRegisteredEvents;

    public override void Refresh()
    {
        if (m_item != null)
        {
            m_spellCardFrameDisplay.SetSpellCard(m_item);

            if (m_item != null)
            {
                // Unsubscribe from the previous card before m_spellCard changes, because
                // UnRegisterEvents only detaches from the card it currently holds.
                UnRegisterEvents();
                m_spellCard = m_item;
                m_rarity.Populate(m_spellCard);
                RegisterEvents();
                UpdateNewBadge();
            }
        }
    }

    private void OnEnable()
    {
        RegisterEvents();
        UpdateNewBadge();
    }

    private void OnDisable()
    {
        UnRegisterEvents();
    }

    private void RegisterEvents()
    {
        if (m_spellCard != null && !m_hasRegisteredEvents)
        {
            m_spellCard.NewStatusChanged += UpdateNewBadge;
            ManagerCollection.Get<SpellCardManager>().OnSpellCardPurchased += RefreshForLevelUp;
            m_hasRegisteredEvents = true;
        }
    }

    private void UnRegisterEvents()
    {
        if (m_spellCard != null && m_hasRegisteredEvents)
        {
            m_spellCard.NewStatusChanged -= UpdateNewBadge;
            ManagerCollection.Get<SpellCardManager>().OnSpellCardPurchased -= RefreshForLevelUp;
            m_hasRegisteredEvents = false;
        }
    }

    private void UpdateNewBadge()
    {
        if (m_spellCard != null && m_newBadge != null)
        {
            m_newBadge.SetActive(m_spellCard.IsNew);
        }
    }

    /// <summary>
    /// Both arguments are ignored; any spell card purchase redraws this item's own card at its
    /// current level. This needs m_spellCard to have been bound by Refresh.
    /// </summary>
    public void RefreshForLevelUp(SpellCard spellCard, int amount)
    {
        if (m_spellCardFrameDisplay != null)
        {
            m_spellCardFrameDisplay.SetSpellCard(m_spellCard, m_spellCard.Level);
        }
    }

    public void OnPortraitClicked()
    {
        if (Opened != null)
        {
            // Raised with the bound item; nothing happens when no listener is set.
            Opened(m_item);
        }
    }

    public void OnCheckClicked()
    {
        if (Selected != null)
        {
            Selected(m_item);
        }
    }
}
