/*
 * Describes one day's offer slots: a cycle id that names a weekday, plus common, rare and epic
 * slot strings for traps, spell cards and characters. DayId turns the id into a DayOfWeek, so
 * FomoCycleDatabase can pick a row by day.
 */
using UnityEngine;
using System;


/// <summary>
/// Fomo Cycle definition
/// </summary>
[Serializable]
public class FomoCycleDefinition : DatabaseDefinition
{
    [SerializeField] private string m_fomoCycleId;
    [SerializeField] private string m_trapCommonSlot;
    [SerializeField] private string m_trapRareSlot;
    [SerializeField] private string m_trapEpicSlot;
    [SerializeField] private string m_spellCardCommonSlot;
    [SerializeField] private string m_spellCardRareSlot;
    [SerializeField] private string m_spellCardEpicSlot;
    [SerializeField] private string m_monsterCommonSlot;
    [SerializeField] private string m_monsterRareSlot;
    [SerializeField] private string m_monsterEpicSlot;

    public override string ID
    {
        // The id must be set, since calling ToString on a null string throws.
        get { return m_fomoCycleId.ToString(); }
    }

    public System.DayOfWeek DayId
    {
        get {
            // Enum.Parse runs with ignoreCase true, so "monday" and "FRIDAY" both parse; a numeric
            // string such as "3" maps to that enum value, and any other non-day name throws
            // ArgumentException.
            if (string.IsNullOrEmpty(m_fomoCycleId))
                return System.DayOfWeek.Monday;
            else
                return (System.DayOfWeek)Enum.Parse(typeof(System.DayOfWeek), m_fomoCycleId, true);
        }
    }
    public string TrapCommonSlot
    {
        get { return m_trapCommonSlot; }
    }
    public string TrapRareSlot
    {
        get { return m_trapRareSlot; }
    }
    public string TrapEpicSlot
    {
        get { return m_trapEpicSlot; }
    }
    public string SpellCardCommonSlot
    {
        get { return m_spellCardCommonSlot; }
    }
    public string SpellCardRareSlot
    {
        get { return m_spellCardRareSlot; }
    }
    public string SpellCardEpicSlot
    {
        get { return m_spellCardEpicSlot; }
    }
    /// <summary>
    /// The character slots read the monster fields.
    /// </summary>
    public string CharacterCommonSlot
    {
        get { return m_monsterCommonSlot; }
    }
    public string CharacterRareSlot
    {
        get { return m_monsterRareSlot; }
    }
    public string CharacterEpicSlot
    {
        get { return m_monsterEpicSlot; }
    }
}
