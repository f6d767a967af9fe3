/*
 * Exposes the CreditsDatabase asset, read from "Data/CreditsDatabase" during LoadData, through the
 * Credits property.
 */
using UnityEngine;

public class CreditsManager : MonoBehaviour, IDataLoadable
{
    /// <summary>
    /// Stays null until LoadData has run, so Credits returns null before then.
    /// </summary>
    private CreditsDatabase m_credits;


    #region Accessors
    public CreditsDatabase Credits { get { return m_credits; } }
    #endregion

    //-------------------------------------------------------------------------
    public void LoadData(IDataLoader loader)
    {
        // The ref argument lets the loader assign the asset straight into the field.
        loader.Load("Data/CreditsDatabase", ref m_credits);
    }

    //-------------------------------------------------------------------------
    public void UpdateTime(double deltaTime)
    {

    }

    //-------------------------------------------------------------------------
    public void AddTime(double deltaTime)
    {

    }
}
