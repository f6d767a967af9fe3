/*
 * A character picker list entry that shows a monster frame and, for Defender items, a rarity
 * display and a new badge. Refresh and OnEnable subscribe to the defender's new-status change and
 * to defender purchases. OnDisable and re-binding unsubscribe, and m_hasRegisteredEvents keeps
 * each pair of handlers attached at most once.
 */
using System;
using UnityEngine;

public class RaiderPickerItem : APickerItem<Character>
{
    public Action<Defender> Selected;

    public Action<Defender> Opened;

    [SerializeField]
    protected MonsterFrameDisplay m_monsterFrameDisplay;

    [SerializeField]
    private GameObject m_newBadge;

    private Defender m_defender;
    public Defender Defender
    {
        get { return m_defender; }
    }

    private bool m_hasRegisteredEvents;

    public override void Refresh()
    {
        if (m_item != null)
        {
            m_monsterFrameDisplay.SetDefender(m_item);
            // Handlers must come off the previous defender before m_defender is replaced, since
            // UnRegisterEvents only acts on the defender it currently holds.
            UnRegisterEvents();
            m_defender = null;

            // A Character that is not a Defender gets only the frame: m_defender stays null, so it
            // gets no events, badge update or rarity.
            if (m_item is Defender)
            {
                m_defender = m_item as Defender;
                RegisterEvents();
                UpdateNewBadge();

                m_rarity.Populate(m_defender);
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
        if (m_defender != null && !m_hasRegisteredEvents)
        {
            m_defender.NewStatusChanged += UpdateNewBadge;
            ManagerCollection.Get<CharacterManager>().OnDefenderPurchased += RefreshForLevelUp;
            m_hasRegisteredEvents = true;
        }
    }

    private void UnRegisterEvents()
    {
        if (m_defender != null && m_hasRegisteredEvents)
        {
            m_defender.NewStatusChanged -= UpdateNewBadge;
            ManagerCollection.Get<CharacterManager>().OnDefenderPurchased -= RefreshForLevelUp;
            m_hasRegisteredEvents = false;
        }
    }

    private void UpdateNewBadge()
    {
        if (m_defender != null && m_newBadge != null)
        {
            m_newBadge.SetActive(m_defender.IsNew);
        }
    }

    public void OnPortraitClicked()
    {
        if (Opened != null)
        {
            // Passes null when the item is not a Defender.
            Opened(m_item as Defender);
        }
    }

    public void OnCheckClicked()
    {
        if (Selected != null)
        {
            Selected(m_item as Defender);
        }
    }

    /// <summary>
    /// Both arguments are ignored; any defender purchase redraws this item's own defender at its
    /// current level.
    /// </summary>
    public void RefreshForLevelUp(Defender defender, int amount)
    {
        if (m_monsterFrameDisplay != null
            && m_defender != null)
        {
            m_monsterFrameDisplay.SetDefender(m_defender, m_defender.Level);
        }
    }
}
