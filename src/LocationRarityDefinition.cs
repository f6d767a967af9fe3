/*
 * Maps each MineType rarity to a multiplier. The ID is the enum value's name, so ordering follows
 * the names, not the enum values.
 */
using UnityEngine;

[System.Serializable]
public class LocationRarityDefinition : DatabaseDefinition, System.IComparable<LocationRarityDefinition>
{
    [SerializeField] private MineType m_locationRarity;
    [SerializeField] private double m_locationMultiplier;

    override public string ID
    {
        get { return m_locationRarity.ToString(); }
    }
    
    public MineType Rarity
    {
        get { return m_locationRarity; }
    }
    
    public double Multiplier
    {
        get { return m_locationMultiplier; }
    }

    /// <summary>
    /// string.CompareTo orders by the current culture, and a null other throws
    /// NullReferenceException.
    /// </summary>
    public int CompareTo(LocationRarityDefinition other)
    {
        return ID.CompareTo(other.ID);
    }
}
