/*
 * Location at the middle of whatever room another location is in. It reads the followed location's
 * room, environment and alive state on every access, so it moves and dies with it. Hurt
 * subscriptions are ignored rather than passed on to the followed location.
 */
using System;
using UnityEngine;

public class FollowFloorSpellLocation : ISpellLocation
{
    public FollowFloorSpellLocation(ISpellLocation followTarget)
    {
        m_followTarget                                 =  followTarget;
    }
    
    #region ISpellLocation Implementation
    public float    RoomPosition                    { get { return 0.5f; } }
    public int      RoomIndex                       { get { return m_followTarget.RoomIndex; } }
    public int      EnvironmentIndex                { get { return m_followTarget.EnvironmentIndex; } }
    #endregion

    #region Public Properties
    public ISpellLocation FollowTarget              { get { return m_followTarget; } }
    #endregion

    #region ISpellLocation Implementation
    public event Action<DamageInfo>
                    Hurt                            { add { } remove { } }

    /// <summary>
    /// Alive exactly as long as the followed location is.
    /// </summary>
    public bool     IsAlive()                       { return m_followTarget.IsAlive(); }
    #endregion

    #region Private Fields
    private ISpellLocation m_followTarget;
    #endregion
}
