/*
 * Immutable value holding a damage amount, its type and an optional faction, all set only through
 * the constructors.
 */
#region using

#endregion

public struct DamageInfo
{
    public DamageInfo(int amount, DamageType type)
    {
        m_amount = amount;
        m_type = type;
        // Without a faction argument, the affiliation is Faction.Null.
        m_factionAffiliation = Faction.Null;
    }

    public DamageInfo(int amount, DamageType type, Faction factionAffiliation)
    {
        m_amount = amount;
        m_type = type;
        m_factionAffiliation = factionAffiliation;
    }

    public int Amount
    {
        get { return m_amount; }
    }

    public DamageType Type
    {
        get { return m_type; }
    }

    public Faction FactionAffiliation
    {
        get { return m_factionAffiliation; }
    }

    private int m_amount;
    private DamageType m_type;
    private Faction m_factionAffiliation;
}
