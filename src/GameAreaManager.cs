/*
 * Tracks an availability, call-to-action and badge state for each GameAreas value and reports
 * changes through OnGameAreaUpdated. Initialise must run first, because it builds the dictionary
 * and the ordered list that every other method reads. Lock and unlock changes also queue a profile
 * save, while CTA and badge changes only notify. Events stay silent until PostLoadProfile marks
 * the profile as loaded, and at that point it announces every area once.
 */
using UnityEngine;
using System.Collections.Generic;

public sealed class GameAreaManager : MonoBehaviour, IProfileDelegate, IInitialised
{
    #region Game area delegate
    public System.Action<IGameAreaState> OnGameAreaUpdated;
    #endregion

    #region Serialised Variables
    [SerializeField]
    private GameAreas[] m_autoUnlock = new GameAreas[0];

    [SerializeField]
    private bool m_autoUnlockAll = false;
    #endregion

    #region Member Variables
    /// <summary>
    /// Keyed by the enum value cast to short, so every lookup repeats that cast. It holds the same
    /// state objects as m_gameAreaList.
    /// </summary>
    private Dictionary<short, GameAreaState> m_allGameAreas = null;

    private List<GameAreaState> m_gameAreaList = null;

    /// <summary>
    /// Gates Notify. It is false from Initialise until PostLoadProfile.
    /// </summary>
    private bool m_profileLoaded = false;
    #endregion

    #region Properties

    public List<GameAreaState> GameAreaStates
    {
        get { return m_gameAreaList; }
    }

    #endregion

    #region IInitialised

    public void Initialise()
    {
        var gameAreas = System.Enum.GetValues(typeof(GameAreas));

        m_allGameAreas = new Dictionary<short, GameAreaState>(gameAreas.Length);
        m_gameAreaList = new List<GameAreaState>(gameAreas.Length);

        for (int i = 0; i < gameAreas.Length; ++i) {
            GameAreas area = (GameAreas)gameAreas.GetValue(i);

            GameAreaState state = new GameAreaState(area);

            m_allGameAreas[(short)area] = state;
            m_gameAreaList.Add(state);

            // Auto-unlock calls SetAvailable directly, so no event fires and no save is queued.
            if (m_autoUnlockAll) {
                state.SetAvailable(true);
            }
        }

        for (int i = 0; i < m_autoUnlock.Length; ++i) {
            m_allGameAreas[(short)m_autoUnlock[i]].SetAvailable(true);
        }

        // Running Initialise again replaces every state and silences notifications until the next
        // PostLoadProfile.
        m_profileLoaded = false;
    }

    public void Shutdown()
    {
    }

    #endregion

	#region Public Methods
	public void UnlockAll()
	{
		for( int i = 0; i < m_gameAreaList.Count; i++ )
		{
			UnlockArea( m_gameAreaList[ i ].GameArea );
		}
	}
	#endregion

    #region Public Methods

    public IGameAreaState GetArea(GameAreas area)
    {
        return m_allGameAreas[(short)area];
    }

    public void UnlockArea( GameAreas gameArea )
    {
        GameAreaState state = m_allGameAreas[(short)gameArea];

        // Only a real change notifies and queues a save, so unlocking an area that is already
        // available does nothing.
        if (!state.IsAvailable)
        {
            state.SetAvailable(true);
            Notify(state);
            SingletonInstance<Profile>.Instance.QueueSave(state);
        }
    }

    public void LockArea(GameAreas gameArea)
    {
        GameAreaState state = m_allGameAreas[(short)gameArea];

        if (state.IsAvailable)
        {
            state.SetAvailable(false);
            Notify(state);
            SingletonInstance<Profile>.Instance.QueueSave(state);
        }
    }

    public void CTAArea(GameAreas gameArea , bool isCTA = true)
    {
        GameAreaState state = m_allGameAreas[(short)gameArea];

        if ( state.IsCTA != isCTA )
        {
            state.SetCTA( isCTA );
            Notify( state );
        }
    }

    public void BadgeArea(GameAreas gameArea, BadgeTypes type, int badgeCount = -1)
    {
        GameAreaState state = m_allGameAreas[(short)gameArea];

        // Either field differing counts as a change. For example, a count going from -1 to 3 with
        // the same type still notifies.
        if( state.BadgeType != type || state.BadgeCount != badgeCount )
        {
            state.SetBadge(type , badgeCount);
            Notify(state);
        }
    }
    #endregion

    #region Private Methods

    private void Notify(GameAreaState state)
    {
        // Changes made before the profile loads are kept in the state but raise no event.
        // PostLoadProfile reports them afterwards.
        if (m_profileLoaded && OnGameAreaUpdated != null)
        {
            OnGameAreaUpdated(state);
        }
    }

    #endregion

    #region IProfileDelegate

    public string Id
    {
        get
        {
            return GetType().Name;
        }
    }

    public void SaveProfile()
    {
        for (int i = 0; i < m_gameAreaList.Count; ++i)
        {
            m_gameAreaList[i].SaveProfile();
        }
    }

    public void LoadProfile()
    {
        for (int i = 0; i < m_gameAreaList.Count; ++i)
        {
            m_gameAreaList[i].LoadProfile();
        }
    }

    public void PostLoadProfile()
    {
        // Set before the loop so that each Notify below reaches listeners.
        m_profileLoaded = true;

        for (int i = 0; i < m_gameAreaList.Count; ++i)
        {
            m_gameAreaList[i].PostLoadProfile();
            Notify(m_gameAreaList[i]);
        }
    }

    #endregion
}
