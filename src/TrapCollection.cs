/*
 * Holds one dungeon's traps in three parallel stores: a lookup by ID, a list of ICollectable and a
 * list of traps, filled and emptied together. LoadData fills them from TrapManager's traps.
 * LoadRemoteDungeon rebuilds them from a UserState's trap records through AddTrap, which creates
 * each trap through TrapManager. UpdateTime ticks every trap and restores charges only when the
 * collection was constructed with ownDungeon true.
 */
using AppServer;
using Clicker.Core;
using System.Collections.Generic;
using UnityEngine;

public class TrapCollection : ICollectableManager
{ 
    private TrapManager m_manager;
    private bool m_ownDungeon;

    public Dictionary<string, Trap> m_trapLookup = new Dictionary<string, Trap>();
    private List<ICollectable> m_collectables = new List<ICollectable>();
    private List<Trap> m_traps = new List<Trap>();

    public TrapCollection(TrapManager manager, bool ownDungeon)
    {
        m_manager = manager;
        m_ownDungeon = ownDungeon;
    }

    public List<ICollectable> Collectables
    {
        get
        {
            return m_collectables;
        }
    }

    public List<Trap> Traps
    {
        get
        {
            return m_traps;
        }
    }

    public Trap GetTrapByStringId(string id)
    {
        Trap trap = null;
        // A missing ID logs an error and returns null rather than throwing.
        if (!m_trapLookup.TryGetValue(id, out trap))
        {
            DKCLog.Error("Tried to get Trap with id {0} but it doesn't exist.", id);
        }
        return trap;
    }

    public ICollectable GetCollectableById(string id)
    {
        return GetTrapByStringId(id);
    }

    public Trap AddTrap(string id, int level)
    {
        Trap trapItem = null;

        // An ID already present returns the existing trap unchanged, so a duplicate record neither
        // fails nor changes the stored level.
        if (!m_trapLookup.TryGetValue(id, out trapItem))
        {
            TrapDefinition definition = m_manager.TrapDatabase.GetDefinitionByStringId(id, true);
            if (definition != null)
            {
                // Created at level 1, then set to the requested level and unlocked; an unknown
                // definition leaves the result null.
                trapItem = m_manager.CreateTrap(id, 1);
                trapItem.SetLevel(level);
                trapItem.Unlock();

                m_trapLookup.Add(id, trapItem);
                m_collectables.Add(trapItem);
                m_traps.Add(trapItem);
            }
        }
        return trapItem;
    }

    public List<ICollectable> GetUnmaxedCollectables()
    {
        List<ICollectable> unLeveledBuildings = new List<ICollectable>();
        for (int j = 0; j < m_traps.Count; j++)
        {
            if (!m_traps[j].IsLevelMaxed())
            {
                unLeveledBuildings.Add(m_traps[j]);
            }
        }
        return unLeveledBuildings;
    }

    public bool Contains(string id)
    {
        return m_trapLookup.ContainsKey(id);
    }

    public void Clear()
    {
        for (int i = 0; i < m_traps.Count; i++)
        {
            m_traps[i].StopAllEffects();
        }
        m_trapLookup.Clear();
        m_collectables.Clear();
        m_traps.Clear();        
    }

    public bool LoadRemoteDungeon(UserState userState)
    {
        bool valid = true;

        Clear();

        for (int i = 0; i < userState.tra.Count; i++)
        {
            AppServer.Trap trap = userState.tra[i];
            int cloc = trap.loc;
            string id = trap.id;

            Trap newTrap = null;
            // At a non-zero user level only traps placed at dloc are loaded, and at level 0 all of
            // them are: with dloc 2, a trap at loc 1 is skipped and one at loc 2 is added.
            if (userState.level != 0)
            {
                if (cloc == userState.dloc)
                {
                    newTrap = AddTrap(id, trap.lvl);
                }
            }
            else
            {
                newTrap = AddTrap(id, trap.lvl);
            }

            // The load stops at the first trap it tries to add that fails. Traps
            // added before that point stay in the collection.
            if (newTrap == null && (userState.level == 0 || cloc == userState.dloc))
            {
                valid = false;
                break;
            }
        }

        return valid;
    }

    public void LoadData(IDataLoader loader)
    {
        Clear();

        // The collection takes TrapManager's list itself, not a copy, and indexes each trap in it;
        // duplicate IDs would make Dictionary.Add throw.
        m_traps = m_manager.Traps;

        for (int i = 0; i < m_traps.Count; i++)
        {
            m_trapLookup.Add(m_traps[i].Id, m_traps[i]);
            m_collectables.Add(m_traps[i]);
        }
    }

    public void SaveProfile()
    {
    }

    public void LoadProfile()
    {
    }

    public void UpdateTime(double deltaTime)
    {
        for (int i = 0; i < m_traps.Count; i++)
        {
            // Charges are restored only for the own dungeon; every trap is still updated.
            if (m_ownDungeon)
                m_traps[i].UpdateAndRestoreCharges();

            m_traps[i].Update(deltaTime);
        }
    }
}
