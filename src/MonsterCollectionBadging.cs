/*
 * Sets the monster-collection badge from three managers covering defenders, traps and spell cards.
 * OnEnable subscribes to each manager's new-status and purchase events and refreshes at once, and
 * OnDisable removes the same handlers. Every event leads to Refresh, which reads the current
 * counts rather than the event arguments.
 */
using UnityEngine;

/// <summary>
/// RequireComponent guarantees that the BadgeUI fetched in Awake exists.
/// </summary>
[RequireComponent(typeof(BadgeUI))]
public class MonsterCollectionBadging : MonoBehaviour 
{
    BadgeUI m_monstersBadge;
    CharacterManager m_characterManager;
    TrapManager m_trapManager;
    SpellCardManager m_spellCardManager;

    private void Awake()
    {
        m_monstersBadge = GetComponent<BadgeUI>();

        // Managers are cached in Awake so that OnEnable, which runs after Awake, can subscribe to
        // them.
        m_characterManager = ManagerCollection.Get<CharacterManager>();
        m_trapManager = ManagerCollection.Get<TrapManager>();
        m_spellCardManager = ManagerCollection.Get<SpellCardManager>();
    }

    void OnEnable()
    {
        m_characterManager.OnNewStatusChanged += Refresh;
        m_characterManager.OnDefenderPurchased += OnDefenderPurchased;

        m_trapManager.OnNewStatusChanged += Refresh;
        m_trapManager.OnTrapPurchased += OnTrapPurchased;

        m_spellCardManager.OnNewStatusChanged += Refresh;
        m_spellCardManager.OnSpellCardPurchased += OnSpellCardPurchased;

        Refresh();
    }

    void OnDisable()
    {
        m_characterManager.OnNewStatusChanged -= Refresh;
        m_characterManager.OnDefenderPurchased -= OnDefenderPurchased;

        m_trapManager.OnNewStatusChanged -= Refresh;
        m_trapManager.OnTrapPurchased -= OnTrapPurchased;

        m_spellCardManager.OnNewStatusChanged -= Refresh;
        m_spellCardManager.OnSpellCardPurchased -= OnSpellCardPurchased;
    }

    /// <summary>
    /// Purchase arguments are ignored, and the counts are recomputed from the managers.
    /// </summary>
    void OnDefenderPurchased(Defender d, int i)
    {
        Refresh();
    }

    void OnTrapPurchased(Trap d, int i)
    {
        Refresh();
    }

    void OnSpellCardPurchased(SpellCard d, int i)
    {
        Refresh();
    }

    void Refresh()
    {
        var gameAreaManager = ManagerCollection.Get<GameAreaManager>();
        bool gameAreaAvailable = gameAreaManager.GetArea(GameAreas.MonsterCollection).IsAvailable;

        int newCount = m_characterManager.NewDefenderCount(true) + m_trapManager.NewTrapCount(true) + m_spellCardManager.NewSpellCardCount(true);

        int levelableCount = m_characterManager.ReadyToLevelDefenderCount() + m_trapManager.ReadyToLevelTrapCount() + m_spellCardManager.ReadyToLevelSpellCardCount();
        // Ready-to-level items take priority over new ones: 2 defenders and 1 trap ready give a
        // Count badge of 3 even if new items exist. Both badges need the area to be available;
        // otherwise the badge is cleared.
        if (levelableCount != 0 && gameAreaAvailable)
        {
            m_monstersBadge.SetBadge(BadgeTypes.Count, levelableCount);
        }
        else if (newCount != 0 && gameAreaAvailable)
        {
            m_monstersBadge.SetBadge(BadgeTypes.New, levelableCount);
        }
        else
        {
            m_monstersBadge.SetBadge(BadgeTypes.None, 0);
        }
    }
}
