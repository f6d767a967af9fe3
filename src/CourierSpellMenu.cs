using System;
using System.Collections.Generic;
using MelriLor.UI;
using UnityEngine;

/// <summary>
/// The two choices of the courier popup. A choice is either a spell, shown by its name, or a
/// reward, shown as its currency amounts.
/// </summary>
public class CourierSpellMenu : MonoBehaviour
{
    [Serializable]
    public class Choice
    {
        public GameObject SpellRoot;
        public SmartText SpellName;
        public GameObject RewardRoot;
        public SmartText RewardText;
    }

    /// <summary>
    /// In the order of the choices handed to Populate.
    /// </summary>
    [SerializeField]
    private Choice[] m_choices;

    /// <summary>
    /// For each choice, the spell when there is one, otherwise the reward at the same index.
    /// </summary>
    public void Populate(SpellDefinition[] spells, RewardContent[] rewards)
    {
        for (int i = 0; i < m_choices.Length; i++)
        {
            Choice choice = m_choices[i];
            bool isSpell = spells[i] != null;

            choice.SpellRoot.SetActive(isSpell);
            choice.RewardRoot.SetActive(!isSpell);

            if (isSpell)
            {
                choice.SpellName.SetLocalisedText(LocalisationStrings.GetSpellName(spells[i].ID));
            }
            else
            {
                choice.RewardText.text = DescribeReward(rewards[i]);
            }
        }
    }

    /// <summary>
    /// Each currency with a positive amount, as its icon and amount, separated by spaces.
    /// </summary>
    private static string DescribeReward(RewardContent reward)
    {
        List<string> parts = new List<string>();

        if (reward.SoftCurrency > 0)
        {
            parts.Add("<img=soft/>" + reward.SoftCurrency.CurrencyToString());
        }
        if (reward.PremiumCurrency > 0)
        {
            parts.Add("<img=premium/>" + reward.PremiumCurrency.CurrencyToString());
        }
        if (reward.PrestigeCurrency > 0)
        {
            parts.Add("<img=prestige/>" + reward.PrestigeCurrency.CurrencyToString());
        }
        if (reward.RaidKeysCurrency > 0)
        {
            parts.Add("<img=attack_key/>" + reward.RaidKeysCurrency.CurrencyToString());
        }
        if (reward.PoisonCurrency > 0)
        {
            parts.Add("<img=poison/>" + reward.PoisonCurrency.CurrencyToString());
        }

        return string.Join(" ", parts.ToArray());
    }
}
