/*
 * One gem-to-gold conversion offer: an id, a gem price and the minutes of gold output it grants.
 */
using UnityEngine;
using System;

[Serializable]
public class GemToGoldDefinition : DatabaseDefinition
{
    [SerializeField] private string m_gemToGoldConversionId; 
    [SerializeField] private int m_conversionGemCost;              // Cost in gems
    [SerializeField] private float m_conversionGoldOutputMinutes;  // Minutes of gold output

    public override string ID
    {
        get { return m_gemToGoldConversionId; }
    }

    public int PremiumCost
    {
        get { return m_conversionGemCost; }
    }
    public float GoldOutputMinutes
    {
        get { return m_conversionGoldOutputMinutes; }
    }
    /// <summary>
    /// The cast truncates toward zero, so 7.9 minutes gives 7.
    /// </summary>
    public int Keys
    {
        get { return (int)m_conversionGoldOutputMinutes; }
    }
}
