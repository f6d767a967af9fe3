/*
 * Picks a weighted random collectable from a list and resolves a collectable from an offer type
 * and id. The three manager references are fetched from ManagerCollection on first use and kept in
 * static fields, so later calls reuse them.
 */
using System.Collections.Generic;
using UnityEngine;

public static class ICollectableUtils
{

    private static CharacterManager m_characterManager;
    private static TrapManager m_trapManager;
    private static SpellCardManager m_spellCardManager;

    private static TrapManager TrapManager
    {
        get
        {
            // The cache is keyed on null, so a lookup that returns null is simply tried again on
            // the next access.
            if (m_trapManager == null)
            {
                m_trapManager = ManagerCollection.Get<TrapManager>();
            }

            return m_trapManager;
        }
    }

    private static CharacterManager CharacterManager
    {
        get
        {
            if (m_characterManager == null)
            {
                m_characterManager = ManagerCollection.Get<CharacterManager>();
            }

            return m_characterManager;
        }
    }

    private static SpellCardManager SpellCardManager
    {
        get
        {
            if (m_spellCardManager == null)
            {
                m_spellCardManager = ManagerCollection.Get<SpellCardManager>();
            }

            return m_spellCardManager;
        }
    }

    /// <summary>
    /// Get Random collectable based off the weight values.
    /// Be careful of modifying list as Index 0 matters. (sporadically ItemsRewarded first item is used. in UI)
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="items"></param>
    /// <returns></returns>
    public static T GetRandom<T>(List<T> items) where T : ICollectable
    {
        // An empty list gives default(T), which is null for reference types, so callers must
        // handle a null result.
        if (items.Count == 0)
        {
            return default(T);
        }

        // A single item is returned without reading its weight, so even a zero-weight item is
        // picked.
        if (items.Count == 1)
        {
            return items[0];
        }

        // GetWeight uses Weight for owned items and FirstTimeWeight otherwise, so the same list
        // can give different odds as ownership changes.
        int totalWeight = 0;
        for (int i = 0; i < items.Count; i++)
        {
            totalWeight += GetWeight(items[i]);
        }

        int weight = 0;
        // Range(int, int) excludes its upper bound, so random lies in [0, totalWeight). With
        // weights 3 and 1 the total is 4: values 0 to 2 pick item 0 and 3 picks item 1.
        int random = UnityEngine.Random.Range(0, totalWeight);

        for (int i = 0, length = items.Count; i < length; i++)
        {
            weight += GetWeight(items[i]);

            if (random < weight)
            {
                return items[i];
            }
        }

        // This is reached when no running total exceeds random, for example when every weight is
        // zero (Range(0, 0) returns 0).
        return default(T);
    }

    private static int GetWeight<T>(T item) where T : ICollectable
    {
        return (item.IsOwned) ? item.Weight : item.FirstTimeWeight;
    }

    /// <summary>
    /// Unhandled types give null. Pet gives a new DummyPet whatever the id, so a Pet lookup is
    /// never null.
    /// </summary>
    public static ICollectable GetCollectable(LimitedTimeOfferDefinition.LimitedTimeOfferType type, string id)
    {
        ICollectable collectable = null;
        switch (type)
        {
            case LimitedTimeOfferDefinition.LimitedTimeOfferType.Monster:
                collectable = CharacterManager.GetCollectableById(id);
                break;
            case LimitedTimeOfferDefinition.LimitedTimeOfferType.Trap:
                collectable = TrapManager.GetCollectableById(id);
                break;
            case LimitedTimeOfferDefinition.LimitedTimeOfferType.SpellCard:
                collectable = SpellCardManager.GetCollectableById(id);
                break;
            case LimitedTimeOfferDefinition.LimitedTimeOfferType.Pet:
                collectable = new DummyPet();
                break;
            default:
                break;
        }

        return collectable;
    }
}
