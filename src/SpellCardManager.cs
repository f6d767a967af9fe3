/*
 * Builds a SpellCard for each ownable definition in the loaded spell-card database and keeps it in
 * a list, an id lookup and a collectable list, then answers count and filter queries over them.
 * LoadData must run before the profile calls, since those only walk the cards it builds. Each
 * card's NewStatusChanged is routed to OnNewStatusChanged, and LoadData unsubscribes the old cards
 * before rebuilding so discarded cards stop raising it. UnlockStartingSpellCards unlocks the
 * locked cards whose unlock definition names the location of an environment's currency-generator
 * group. Time advances only owned cards.
 */
using System.Collections.Generic;
using UnityEngine;
using Clicker.Core;
using Clicker.Data;

public class SpellCardManager : MonoBehaviour, IProfileDelegate, IDataLoadable, ICollectableManager, IUpdatable
{
    /// <summary>
    /// Both events default to empty delegates, so they can be invoked without a null check when
    /// nothing has subscribed.
    /// </summary>
    public System.Action OnNewStatusChanged = () => {};
    public System.Action<SpellCard, int> OnSpellCardPurchased = (spellCard, upgradeAmount) => {};

    public List<SpellCard> SpellCards { get { return m_spellCards; } }
    public List<ICollectable> Collectables { get { return m_collectables; } }
    public SpellCardDatabase SpellCardDatabase { get { return m_spellCardDatabase; } }
    public SpellCardLevelDatabase SpellCardLevelDatabase { get { return m_levelDatabase; } }
    public SpellCardUnlockDatabase SpellCardUnlockDatabase { get { return m_unlockDatabase; } }

    private List<SpellCard> m_spellCards = new List<SpellCard>();
    private List<ICollectable> m_collectables = new List<ICollectable>();
    private SpellCardDatabase m_spellCardDatabase;
    private SpellCardLevelDatabase m_levelDatabase;
    private SpellCardUnlockDatabase m_unlockDatabase;
    private SpellCardVisualDatabase m_visualsDatabase;
    /// <summary>
    /// Filled in LoadData with one entry per ownable definition ID.
    /// </summary>
    private Dictionary<string, SpellCard> m_spellCardLookup = new Dictionary<string, SpellCard>();

    public string Id { get { return this.GetType().Name; } }

#region IProfileDelegate implementation

    public void SaveProfile()
    {
        for (int i = 0; i < m_spellCards.Count; i++)
        {
            m_spellCards[i].SaveProfile();
        }
    }

    public void LoadProfile()
    {        
        for (int i = 0; i < m_spellCards.Count; i++)
        {
            var spellCard = m_spellCards[i];
            spellCard.LoadProfile();        
        }
    }

    /// <summary>
    /// Only owned cards receive time; unowned cards are skipped.
    /// </summary>
    public void UpdateTime(double deltaTime)
    {
        for (int i = m_spellCards.Count - 1; i >= 0 ; i--)
        {
            var spellCard = m_spellCards[i];
            if (spellCard.IsOwned)
            {
                spellCard.UpdateTime(deltaTime);    
            }
        }
    }

    public void AddTime(double deltaTime)
    {

    }

#endregion

    public void UnlockStartingSpellCards(int environmentIndex)
    {
        // Stays empty when the environment has no group definition or the group has no ID.
        string locationId = string.Empty;

        CurrencyGeneratorGroupDefinition groupDefinition = ManagerCollection.Get<CurrencyGeneratorManager>().CurrencyGeneratorGroupDatabase[environmentIndex];
        if (groupDefinition != null && !string.IsNullOrEmpty(groupDefinition.ID))
        {
            locationId = groupDefinition.ID;
        }

        for (int i = 0; i < m_spellCards.Count; i++)
        {
            if (m_spellCards[i].IsUnlocked == false)
            {
                // A card with no unlock definition, or one for another location, stays locked.
                SpellCardUnlockDefinition unlockDef = m_unlockDatabase.GetDefinitionByStringId(m_spellCards[i].Definition.ID, false);            
                if (unlockDef != null && unlockDef.LocationUnlockID == locationId)
                {
                    m_spellCards[i].Unlock();
                }
            }
        }
    }

    public void OnSpellCardPurchasedEvent(SpellCard spellCard, int upgradeAmount)
    {
        if (OnSpellCardPurchased != null)
        {
            OnSpellCardPurchased(spellCard, upgradeAmount);
        }
    }

    /// <summary>
    /// Raised once after all cards have loaded, so listeners refresh from their final state.
    /// </summary>
    public void PostLoadProfile()
    {
        OnNewStatusChanged();
    }

#region IDataLoadable implementation

    public void LoadData(IDataLoader loader)
    {
        loader.Load<SpellCardDatabase>("Data/SpellCardDatabase", ref m_spellCardDatabase);
        loader.Load<SpellCardLevelDatabase>("Data/SpellCardLevelDatabase", ref m_levelDatabase);
        loader.Load<SpellCardUnlockDatabase>("Data/SpellCardUnlockDatabase", ref m_unlockDatabase);
        loader.Load<SpellCardVisualDatabase>("Data/SpellCardVisualDatabase", ref m_visualsDatabase);

        for (int i = 0; i < m_spellCards.Count; i++)
        {
            SpellCard spellCard = m_spellCards[i];
            // Handlers are removed before the list is cleared, so discarded cards no longer raise
            // OnNewStatusChanged.
            spellCard.NewStatusChanged -= OnSpellCardNewStatus;
        }
        m_spellCards.Clear();
        m_spellCardLookup.Clear();
        m_collectables.Clear();

        for (int i = 0; i < m_spellCardDatabase.Count; i++)
        {
            SpellCardDefinition spellCardDefinition = m_spellCardDatabase[i];
            // Skipped definitions get no card or lookup entry, so asking for their id later logs
            // an error and yields null.
            if (spellCardDefinition.CanBeOwned == false)
            {
                continue;
            }

            SpellCard spellCard = CreateSpellCard(spellCardDefinition);
            // Dictionary.Add throws if two ownable definitions share an ID.
            m_spellCardLookup.Add(spellCardDefinition.ID, spellCard);
            m_spellCards.Add(spellCard);
            m_collectables.Add(spellCard);
            spellCard.NewStatusChanged += OnSpellCardNewStatus;
        }
    }

    #endregion
    private void OnSpellCardNewStatus()
    {
        OnNewStatusChanged();
    }

    /// <summary>
    /// Walks backwards, so the returned list holds the owned cards in reverse order.
    /// </summary>
    public List<SpellCard> OwnedSpellCards()
    {
        List<SpellCard> ownedSpellCards = new List<SpellCard>();
        for (int i = m_spellCards.Count -1; i >= 0 ; i--)
        {
            if (m_spellCards[i].IsOwned)
            {
                ownedSpellCards.Add(m_spellCards[i]);
            }
        }
        return ownedSpellCards;
    }

    public int OwnedSpellCardCount()
    {
        int count = 0;
        for (int i = 0; i < m_spellCards.Count; i++)
        {
            if (m_spellCards[i].IsOwned)
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// New cards start at level 1 unless a level is given; the unlock and visual definitions are
    /// looked up by the card's definition ID.
    /// </summary>
    private SpellCard CreateSpellCard(SpellCardDefinition definition, int level = 1)
    {
        SpellCardUnlockDefinition unlockDefinition = m_unlockDatabase.GetDefinitionByStringId(definition.ID, true);
        var visualsDefinition = m_visualsDatabase.GetDefinitionByStringId(definition.ID, true);
        var spellCard = new SpellCard(this, definition, visualsDefinition, unlockDefinition, level);
        return spellCard;
    }

    /// <summary>
    /// Logs an error and returns null when the id has no card.
    /// </summary>
    public SpellCard GetSpellCardByStringId(string id)
    {
        SpellCard spellCard = null;
        if (!m_spellCardLookup.TryGetValue(id, out spellCard))
        {
            DKCLog.Error("Tried to get SpellCard with id {0} but it doesn't exist.", id);
        } 
        return spellCard;
    }

    public ICollectable GetCollectableById(string id)
    {
        return GetSpellCardByStringId(id);
    }

    public int GetUnmaxedCollectablesCount()
    {
        int count = 0;
        for (int i = 0; i < m_spellCards.Count; i++)
        {
            if (!m_spellCards[i].IsLevelMaxed())
            {
                count++;
            }
        }
        return count;
    }

    public List<ICollectable> GetUnmaxedCollectables()
    {
        List<ICollectable> collectables = new List<ICollectable>();
        for (int i = 0; i < m_spellCards.Count; i++)
        {
            if (!m_spellCards[i].IsLevelMaxed())
            {
                collectables.Add(m_spellCards[i]);
            }
        } 
        return collectables;
    }

    /// <summary>
    /// Despite the name, cards that are unlocked but already maxed are left out as well.
    /// </summary>
    public List<ICollectable> GetUnlockedCollectables()
    {
        List<ICollectable> collectables = new List<ICollectable>();
        for (int i = 0; i < m_spellCards.Count; i++)
        {
            if (m_spellCards[i].IsUnlocked && !m_spellCards[i].IsLevelMaxed())
            {
                collectables.Add(m_spellCards[i]);
            }
        } 
        return collectables;
    }

    /// <summary>
    /// Counts cards flagged new; when ignoreSeenInCollection is true, cards already seen in the
    /// collection are not counted.
    /// </summary>
    public int NewSpellCardCount(bool ignoreSeenInCollection)
    {
        int count = 0;
        for (int i = 0; i < m_spellCards.Count; i++)
        {
            if (!m_spellCards[i].IsNew)
            {
                continue;
            }

            if (ignoreSeenInCollection && m_spellCards[i].HasSeenInCollection)
            {
                continue;
            }

            count++;
        }
        return count;
    }

    /// <summary>
    /// Every card is marked first and the change event is raised once at the end rather than once
    /// per card.
    /// </summary>
    public void MarkAllSeenInCollection()
    {
        for (int i = 0; i < m_spellCards.Count; i++)
        {
            m_spellCards[i].MarkSeenInCollection();
        }

        OnSpellCardNewStatus();
    }

    public int ReadyToLevelSpellCardCount()
    {
        int count = 0;
        for (int i = 0; i < m_spellCards.Count; i++)
        {
            var spellCard = m_spellCards[i];
            if (spellCard.CanLevelUp())
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Stops the active-spell effects of every card, owned or not.
    /// </summary>
    public void ResetSpellEffects()
    {
        for (int i = 0; i < m_spellCards.Count; i++)
        {
            m_spellCards[i].ActiveSpell.StopAllEffects();
        }
    }
}
