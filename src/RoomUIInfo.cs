/*
 * Shows a currency generator's count, its progress towards the next level and its star pips.
 * Initialise must come before any refresh, because the refresh methods read m_generator without a
 * null check.
 */
using Clicker.Core;

using UnityEngine;
using UnityEngine.UI;

public class RoomUIInfo : MonoBehaviour
{
#region Fields
    [SerializeField]
    private GameObject      m_contentParent;

    [SerializeField]
    private GameObject      m_levelGroup;

    [SerializeField]
    private Text            m_count;

    [SerializeField]
    private Image           m_countSlider;

    [SerializeField]
    private Pip[]           m_pips;

    // Privates
    private CurrencyGenerator m_generator;
#endregion

#region Methods
    public void Initialise(CurrencyGenerator generator)
    {
        m_generator = generator;
    }

    public void EnableUI(bool enable)
    {
        m_contentParent.SetActive(enable);
    }

    public void SetLevelVisibility(bool visible)
    {
        m_levelGroup.SetActive(visible);
    }

    public void Refresh()
    {
        RefreshLevel();
        RefreshRarity();
    }

    public void RefreshLevel()
    {
        CurrencyGeneratorLevelDefinition levelDefinitions = m_generator.CurrentLevel;

        m_count.text = m_generator.Count.ToString();
        // InverseLerp clamps to 0 to 1. For example, level Count 10, NextCount 25 and a generator
        // count of 16 give a fill of 0.4.
        m_countSlider.fillAmount = Mathf.InverseLerp(levelDefinitions.Count, levelDefinitions.NextCount, m_generator.Count);
    }

    public void RefreshRarity()
    {
        for (int i = 0; i < m_pips.Length; i++)
        {
            // Pips below StarCount are lit. For example, 2 stars with 5 pips lights pips 0 and 1.
            bool isStar = i < m_generator.CurrentLevel.StarCount;
            m_pips[i].Top.SetActive(isStar);
        }
    }
#endregion

#region Accessors
#endregion

#region Nested Types
    [System.Serializable]
    public class Pip
    {
        [SerializeField]
        private GameObject m_top;

        public GameObject Top { get { return m_top; } }
    }
#endregion
}
