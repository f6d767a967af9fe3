using Clicker.Core;
using System.Collections.Generic;
using UnityEngine;

public class TrophyCase
{
    private List<CurrencyGeneratorRarity> m_roomRarities; //what the rarity is of each generator in each room

	public TrophyCase()
    {
        
    }

    public void Initialise(int roomCount)
    {
        // Every room starts at Bronze. Initialise must run before any other call, or the list is
        // null.
        m_roomRarities = new List<CurrencyGeneratorRarity>(roomCount);

        for (int r = 0; r < roomCount; r++)
        {
            m_roomRarities.Add(CurrencyGeneratorRarity.Bronze);
        }
    }


    /// <returns>the new rarity of the room if the rarity was an improvement, else Count</returns>
    public CurrencyGeneratorRarity UpdateRoomProgress(int room, CurrencyGeneratorRarity rarity)
    {
        // Checked before the write below, so only an upgrade of this room that also changes the
        // lowest rarity is reported. A downgrade returns Count.
        bool raritySuperior = m_roomRarities[room] < rarity;

        //compare the lowest rarity of the generator rooms before and after this change
        CurrencyGeneratorRarity prevRarity = GetLowestRarity();

        m_roomRarities[room] = rarity;

        CurrencyGeneratorRarity newRarity = GetLowestRarity();

        if (raritySuperior && prevRarity != newRarity)
        {
            return newRarity;
        }

        return CurrencyGeneratorRarity.Count;
    }

    public void RemoveTrophies()
    {
        for(int r = 0; r < m_roomRarities.Count; r++)
        {
            m_roomRarities[r] = CurrencyGeneratorRarity.Bronze;
        }
    }

    public CurrencyGeneratorRarity GetLowestRarity()
    {
        // Starts from Platinum, so with no rooms Platinum is returned.
        CurrencyGeneratorRarity lowestRarity = CurrencyGeneratorRarity.Platinum;

        for (int r = 0; r < m_roomRarities.Count; r++)
        {
            if (m_roomRarities[r] < lowestRarity)
            {
                lowestRarity = m_roomRarities[r];
            }
        }

        return lowestRarity;
    }

    /// <summary>
    /// used to initialise rarity on load
    /// </summary>
    public void SetRarity(int room, CurrencyGeneratorRarity rarity)
    {
        m_roomRarities[room] = rarity;
    }
}
