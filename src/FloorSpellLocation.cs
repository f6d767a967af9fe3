/*
 * Fixed spell location at the middle of one room, named by its room and environment indexes. It
 * never dies and ignores Hurt subscriptions, so visuals attached to it never hear of damage.
 */
using System;
using UnityEngine;

public class FloorSpellLocation : ISpellLocation
{
    public FloorSpellLocation(int roomIndex, int environmentIndex)
    {
        m_roomIndex                                    =  roomIndex;
        m_environmentIndex                             =  environmentIndex;
    }
    
    #region ISpellLocation Implementation
    /// <summary>
    /// 0.5 puts spell visuals halfway between a floor's start and end locators.
    /// </summary>
    public float    RoomPosition                    { get { return 0.5f; } }
    public int      RoomIndex                       { get { return m_roomIndex; } }
    public int      EnvironmentIndex                { get { return m_environmentIndex; } }
    #endregion

    #region ISpellLocation Implementation
    public event Action<DamageInfo>
                    Hurt                            { add { } remove { } }

    public bool     IsAlive()                       { return true; }
    #endregion

    #region Private Fields
    private int     m_roomIndex;
    private int     m_environmentIndex;
    #endregion
}
