/*
 * Singleton that holds two shared data assets, the tap damage table and the PvP raid values, and
 * reads both from the Data folder when LoadData is called.
 */
using UnityEngine;

public class DatabaseManager : SingletonInstance<DatabaseManager>, IDataLoadable
{
    private TapDamageDatabase m_tapDamageDatabase;
    private PVPRaidValues m_pvpRaidValues;

    #region Accessors
    public TapDamageDatabase TapDamageDatabase { get { return m_tapDamageDatabase; } }
    public PVPRaidValues PVPRaidValues { get { return m_pvpRaidValues; } }

    #endregion

    //-------------------------------------------------------------------------
    public void LoadData(IDataLoader loader)
    {
        loader.Load("Data/TapDamageDatabase", ref m_tapDamageDatabase);
        // The property exposing this asset is named PVPRaidValues, while the asset is read from
        // "PVPRaidValuesDatabase".
        loader.Load("Data/PVPRaidValuesDatabase", ref m_pvpRaidValues);
    }
}
