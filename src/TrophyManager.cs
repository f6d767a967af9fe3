using Clicker.Core;

using System;

using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Keeps track of the trophies the player has earned from upgrading rooms, and environments
/// based on the trophy levels per room in each environment. Trophy levels are tied to rarity levels.
/// </summary>
public class TrophyManager : MonoBehaviour, IInitialised, IDataLoadable, IProfileDelegate
{
    /// <summary>
    /// Called when the trophy rarity level of a room, that caused the environment trophy level to increase, changes.
    /// </summary>
    public event Action<CurrencyGeneratorGroup, CurrencyGeneratorRarity, CurrencyGeneratorRarity> OnTrophyEarned;

    //List because each group has a trophy case, in a reasonable order for iteration
    List<TrophyCase> m_trophyCases;
    LocationRarityDatabase m_database;

    //=============================================================================================
    public void Initialise()
    {
        ManagerCollection.Get<PrestigeManager>().OnPrestigeDataPass += OnPrestige;
        ManagerCollection.Get<CurrencyGeneratorManager>().OnRoomRarityChanged += OnRoomRarityChanged;
    }

    //=============================================================================================
    public void Shutdown()
    {
        ManagerCollection.Get<PrestigeManager>().OnPrestigeDataPass -= OnPrestige;
        ManagerCollection.Get<CurrencyGeneratorManager>().OnRoomRarityChanged -= OnRoomRarityChanged;

    }

    //=============================================================================================
    public double GetEnvironmentMultiplier(int environmentIndex)
    {
        // An environment's trophy is the lowest rarity among its rooms. It indexes the rarity
        // database by its enum value, with no bounds check, unlike the getter below.
        CurrencyGeneratorRarity currentRarityIndex = m_trophyCases[environmentIndex].GetLowestRarity();
        return m_database[(int)currentRarityIndex].Multiplier;
    }

    //=============================================================================================
    public CurrencyGeneratorRarity GetCurrentTrophyForEnvironment(int environmentIndex)
    {
        if (m_trophyCases != null && environmentIndex >= 0 && environmentIndex < m_trophyCases.Count)
        {
            CurrencyGeneratorRarity currentRarityIndex = m_trophyCases[environmentIndex].GetLowestRarity();
            return currentRarityIndex;
        }

        // Bronze is returned when the data is not loaded or the index is out of range.
        return CurrencyGeneratorRarity.Bronze;
    }

    //=============================================================================================
    private void OnRoomRarityChanged(CurrencyGenerator generator, CurrencyGeneratorRarity oldRarity, CurrencyGeneratorRarity newRarity)
    {
        int generatorIndex = generator.Index;
        int groupIndex = generator.List.Index;
        CurrencyGeneratorRarity trophyLevel = m_trophyCases[groupIndex].UpdateRoomProgress(generatorIndex, newRarity);

        // UpdateRoomProgress returns Count when the environment trophy did not change.
        if (trophyLevel != CurrencyGeneratorRarity.Count)
        {
            //There was a change, call trophy event
            if (OnTrophyEarned != null)
            {
                OnTrophyEarned(generator.List, trophyLevel, oldRarity);
            }
        }
    }

    //=============================================================================================
    private void OnPrestige()
    {
        for (int i = 0; i < m_trophyCases.Count; i++)
        {
            m_trophyCases[i].RemoveTrophies();
        }
    }

    //=============================================================================================
    public void LoadData(IDataLoader loader)
    {
        loader.Load("Data/LocationRarityDatabase", ref m_database);

        CurrencyGeneratorManager cgm = ManagerCollection.Get<CurrencyGeneratorManager>();
        // Cases must exist before LoadProfile, which writes into them by group and room index.
        m_trophyCases = new List<TrophyCase>(cgm.MaxGeneratorGroups);
        for (int i = 0; i < cgm.MaxGeneratorGroups; i++)
        {
            m_trophyCases.Add(new TrophyCase());
            m_trophyCases[i].Initialise(cgm.MaxGeneratorsPerGroup);
        }
    }

    //=============================================================================================
    public string Id => GetType().Name;

    //=============================================================================================
    public void SaveProfile()
    {
        //No save because the data persists through prestige, and it's determined by the data we
        //also save for the rooms. If we do make it through prestige, we require remember trophy level changes
        //and save it anyway, because that should be odd circumstance anyway.
    }

    //=============================================================================================
    public void LoadProfile()
    {
        // Trophies are rebuilt from the saved room rarities rather than stored separately.
        CurrencyGeneratorManager cgm = ManagerCollection.Get<CurrencyGeneratorManager>();
        for (int i = 0; i < cgm.MaxGeneratorGroups; i++)
        {
            CurrencyGeneratorGroup group = ManagerCollection.Get<CurrencyGeneratorManager>().GetCurrencyGeneratorGroup(i);
            for (int j = 0; j < cgm.MaxGeneratorsPerGroup; j++)
            {
                CurrencyGenerator generator = group.GetGenerator(j);
                m_trophyCases[i].SetRarity(j, generator.CurrentLevel.Rarity);
            }
        }
    }

    //=============================================================================================
    public void PostLoadProfile()
    {

    }
}
