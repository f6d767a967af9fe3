/*
 * Keeps the defenders in play in a dictionary keyed by id plus two lists holding the same objects,
 * and all three are filled and emptied together. The lists are filled either from the manager's
 * own defenders (LoadData) or from a server user state (LoadRemoteDungeon). Both loaders call
 * Clear first, which stops effects on the current defenders before emptying the containers.
 * UpdateTime advances assigned defenders and also calls their UpdateTime when the dungeon is not
 * the player's own. The profile hooks do nothing.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharacterCollection : ICollectableManager, IProfileDelegate
{
    #region Member Variables

    /// <summary>
    /// Any code that writes to this public dictionary must also update both lists, or lookups and
    /// iteration will disagree.
    /// </summary>
    public Dictionary<string, Defender> m_defenderLookup = new Dictionary<string, Defender>();

    private List<ICollectable> m_collectables = new List<ICollectable>();
	private List<Defender>     m_defenders    = new List<Defender>();
	
	private CharacterManager m_manager;

	private bool m_ownDungeon;

    #endregion

	#region Constructors

	public CharacterCollection(CharacterManager manager, bool ownDungeon)
	{
		m_manager = manager;
		m_ownDungeon = ownDungeon;
	}

	#endregion

    #region Properties

    public List<ICollectable> Collectables
    {
        get { return m_collectables; }
    }

	public List<Defender> Defenders
	{
		get { return m_defenders; }
	}

    #endregion

    #region Collections Methods

    public Defender GetDefenderByStringId(string id)
    {
		Defender return_defender = null;
		if (!m_defenderLookup.TryGetValue(id, out return_defender))
		{
			// On a miss this logs an error and returns null, so callers must handle null.
			DKCLog.Error("Tried to get Defender with id {0} but it doesn't exist.", id);
		}
		
		return return_defender;
    }

    public ICollectable GetCollectableById(string id)
    {
        return GetDefenderByStringId(id);
    }

    private Defender AddDefender(string id)
    {
		Defender defender = null;
		// An existing id returns the stored defender, so the lists get no duplicates.
		if (!m_defenderLookup.TryGetValue(id, out defender))
		{
            // Create a new Defender object. 
            CharacterDefinition def = m_manager.CharacterDatabase.GetDefinitionByStringId(id, true);
            if (def != null)
            {
                defender = new Defender(m_manager, def);
            }

			// If no definition is found, null is still stored under the id, so later calls with
			// that id return null without another lookup.
			m_defenderLookup.Add(id, defender);
			m_collectables.Add(defender);
			m_defenders.Add(defender);
		}

		return defender;
    }

    public List<ICollectable> GetUnmaxedCollectables()
    {
        List<ICollectable> unmaxedCollectables = new List<ICollectable>();

        for (int i = 0; i < m_defenders.Count; ++i)
        {
            if (m_defenders[i].IsLevelMaxed() == false)
            {
                unmaxedCollectables.Add(m_defenders[i]);
            }
        }

        return unmaxedCollectables;
    }

    public bool Contains(string id)
    {
        return m_defenderLookup.ContainsKey(id);
    }

    public void Clear()
    {
        for (int i = 0; i < m_defenders.Count; ++i)
        {
            m_defenders[i].StopAllEffects();
        }

        m_defenderLookup.Clear();
        m_collectables.Clear();
        m_defenders.Clear();
    }

	public bool LoadRemoteDungeon(AppServer.UserState userState)
	{
		bool success = true;

        Clear();

        for (int i = 0; i < userState.mon.Count; i++)
        {
            AppServer.Monster def = userState.mon[i];
            int floor = def.loc;
            int room = def.rm;
            string id = def.id;

			Defender newDefender = null;
			// A user level of 0 loads every monster. Any other level loads only monsters whose
			// floor equals the user's dloc.
			if (userState.level != 0)
			{
				if (floor == userState.dloc)
				{
					newDefender = AddDefender(id);
				}
			}
			else
			{
				// in the tutorial, we always want to see the demon
				newDefender = AddDefender(id);
			}
			
            // A monster skipped by the floor filter also leaves this null, so loading stops at the
            // first such monster and returns false.
            if (newDefender != null)
            {
                newDefender.SetLevel(def.lvl);
            }
            else
            {
                success = false;
                break;
            }
        }

		return success;
	}


	#endregion

    #region IDataLoader

    public void LoadData(IDataLoader loader)
    {
        Clear();

		// This assigns the manager's list itself, not a copy, so Clear or AddDefender here also
		// changes the list the manager holds.
		m_defenders = m_manager.Defenders;
		for (int i = 0; i < m_defenders.Count; i++)
		{
			m_defenderLookup.Add(m_defenders[i].Id, m_defenders[i]);
			m_collectables.Add(m_defenders[i]);
		}
	}

	#endregion

	#region IProfileDelegate

	/// <summary>
	/// The id is the runtime type name, so every instance of this class reports the same id.
	/// </summary>
	public string Id { get { return this.GetType().Name; } }
	public void SaveProfile() {}
	public void LoadProfile() {}
	public void PostLoadProfile() {}

	#endregion

	public void UpdateTime(double deltaTime)
	{
		for (int i = 0; i < m_defenders.Count; ++i)
		{
			Defender defender = m_defenders[i];
			
			// Unassigned defenders get no time updates.
			if (defender.IsAssigned())
			{
				defender.AssignedUpdate(deltaTime);

				if (!m_ownDungeon)
				{
					m_defenders[i].UpdateTime(deltaTime);
				}
			}
		}
	}

	public void ClearOngoingEffect(ulong effectId)
	{
		for (int i = 0; i < m_defenders.Count; ++i)
		{
			Defender defender = m_defenders[i];
			// Every defender is told to clear the effect, whether or not it has it.
			defender.ClearOngoingEffect(effectId);
		}
	}
}
