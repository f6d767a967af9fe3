/*
 * Advances a location rarity mission by watching generator purchases for one location list. When
 * the list's lowest generator rarity reaches the current stage's value, the mission upgrades to
 * that rarity.
 */
using System;
using Clicker.Core;

public sealed class UpgradeLocationRarityMission : Mission
{
    private int     m_locationIndex;
    
    public UpgradeLocationRarityMission(MissionDefinition definition) : base(definition) 
    {
        // int.Parse throws if the parameter is not a whole number.
        m_locationIndex = int.Parse(definition.MissionTypeParameter);

        ManagerCollection.Get<CurrencyGeneratorManager>().OnGeneratorPurchased += OnGeneratorPurchased;
    }

    private void OnGeneratorPurchased(CurrencyGenerator generator, int count)
    {
        if (IsCompleted)
        {
            // After completion, the handler removes itself on the next purchase.
            ManagerCollection.Get<CurrencyGeneratorManager>().OnGeneratorPurchased -= OnGeneratorPurchased;
            return;
        }

        if(generator.List.Index == m_locationIndex)
        {
            CurrencyGeneratorRarity generatorRarity = generator.List.LowestGeneratorRarity();
            int missionRarity = (int)Definition.Values[CurrentStageIndex];

            // Example: a stage value of 2 and a lowest rarity of 3 upgrade straight to 3.
            if((int)generatorRarity >= missionRarity)
            {
                UpgradeTo((int)generatorRarity);
            }
        }
    }
}
