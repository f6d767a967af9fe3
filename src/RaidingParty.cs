/*
 * Runs the raiders of one raid. BeginRaid or BeginPvPRaid creates every raider up front in the
 * alive list and a spawn queue. Each Update advances the timed queue, ticks projectiles, sorts and
 * ticks alive raiders, turns their queued shots into projectiles, ticks dead raiders, and, when
 * canDie is set, moves raiders with no health to the dead list. PvP queues are untimed and spawn
 * only through SpawnNext or Spawn.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Clicker.Core;

public sealed class RaidingParty
{
    /// <summary>
    /// A queued raider with its delay in seconds, counted from the previous spawn or queue refresh;
    /// a negative delay disables the automatic timer.
    /// </summary>
    private struct SpawnDelay
    {
        public Raider Raider;
        public float DelaySeconds;

        public SpawnDelay(Raider raider, float delaySeconds)
        {
            Raider = raider;
            DelaySeconds = delaySeconds;
        }
    }

    /// <summary>
    /// Delay of the queue head and the time accumulated toward it; a negative m_nextSpawnTime stops
    /// automatic spawning.
    /// </summary>
    private float m_nextSpawnTime;
    private float m_spawnTimeElapsed;

    private List<Raider> m_aliveRaiders = new List<Raider>();
    private List<Raider> m_deadRaiders = new List<Raider>();
    private ProjectileManager m_projectiles = new ProjectileManager();
    private List<SpawnDelay> m_spawner = new List<SpawnDelay>();

    public RaidingParty()
    {
    }

    public List<Raider> AliveRaiders
    {
        get
        {
            return m_aliveRaiders;
        }
    }

    public List<Raider> DeadRaiders
    {
        get
        {
            return m_deadRaiders;    
        }
    }

    public int TotalRaiderCount
    {
        get
        {
            return m_deadRaiders.Count + m_aliveRaiders.Count;
        }
    }

    public void BeginRaid(RaidDefinition raidDefinition, int levelOffset, CurrencyGeneratorGroup environment)
    {
        List<RaidDefinition.RaidCharacterDefinition> defs = raidDefinition.RaiderDefinitions;
        for (int i = 0; i < defs.Count; i++)
        {
            CharacterDefinition def = ManagerCollection.Get<CharacterManager>().CharacterDatabase.GetDefinitionByStringId(defs[i].Id);
            // The level is capped at the definition's maximum, and non-positive results skip the
            // raider: base level 3 with offset -5 gives -2, so none is created.
            int level = Mathf.Min(defs[i].Level + levelOffset, def.MaxLevel);
            if (level > 0)
            {
                Raider character = new Raider(ManagerCollection.Get<CharacterManager>(), def, level, i, environment);
                m_aliveRaiders.Add(character);
                float delay = defs[i].DelaySeconds;

                // A raider entering an empty queue gets no delay, so the first spawn happens on
                // the next update.
                if (m_spawner.Count == 0)
                {
                    delay = 0f;
                }

                m_spawner.Add(new SpawnDelay(character, delay));
            }
        }

        RefreshAutoSpawnTimer();
    }

    public void BeginPvPRaid(List<Character> raiders, PvPRaidSetup environment)
    {
        for (int i = 0; i < raiders.Count; i++)
        {
            CharacterDefinition def = raiders[i].Definition;
            Raider character = new Raider(ManagerCollection.Get<CharacterManager>(), def, raiders[i].Level, i, environment);
            m_aliveRaiders.Add(character);
            m_spawner.Add(new SpawnDelay(character, -1f));
        }

        // With a negative timer UpdateSpawnQueue never fires, and RefreshAutoSpawnTimer later
        // copies the head's -1 back.
        m_nextSpawnTime = -1f;
    }

    public int SpawnQueueCount()
    {
        return m_spawner.Count;
    }

    public Character GetCharacterInSpawnQueue(int index)
    {
        Character character = null;
        if (index >= 0 && index < m_spawner.Count)
        {
            character = m_spawner[index].Raider;
        }

        return character;
    }

    public Raider SpawnNext()
    {
        // Requires a non-empty queue; UpdateSpawnQueue checks the count before calling.
        SpawnDelay sd = m_spawner[0];
        m_spawner.RemoveAt(0);
        Raider raider = sd.Raider;
        raider.Spawn();
        RefreshAutoSpawnTimer();   
        return raider;     
    }

    public Raider Spawn(Character character)
    {
        Raider raider = null;
        int queueIndex = -1;
        if (null != character)
        {
            for (int i = 0; i < m_spawner.Count; i++)
            {
                // Matches on definition, so among several queued raiders with the same definition
                // the earliest is spawned; returns null when nothing matches.
                if ( m_spawner[i].Raider.Definition == character.Definition )
                {
                    queueIndex = i;
                    break;
                }
            }
        }
        if (queueIndex != -1)
        {
            SpawnDelay sd = m_spawner[queueIndex];
            m_spawner.RemoveAt(queueIndex);
            raider = sd.Raider;
            raider.Spawn();
            RefreshAutoSpawnTimer();
        }
        return raider;
    }

    public void CleanUp()
    {
        for (int i = 0; i < AliveRaiders.Count; i++)
        {
            Raider raider = AliveRaiders[i];
            raider.StopAllEffects();
            raider.LeaveAttackSlot();
        }
        for (int i = 0; i < DeadRaiders.Count; i++)
        {
            Raider raider = DeadRaiders[i];
            raider.StopAllEffects();
        }   
        m_projectiles.Clear();
        m_aliveRaiders.Clear();
        m_deadRaiders.Clear();
	    m_spawner.Clear();
    }

    public void Update(double deltaTime, bool canDie)
    {
        UpdateSpawnQueue(deltaTime);
        m_projectiles.Update(deltaTime);
        // Sorts by position, highest first, using differences scaled by 1000 and truncated:
        // positions 2.5 and 2.0 give -500, so the raider at 2.5 goes first, and raiders under
        // 0.001 apart compare equal.
        m_aliveRaiders.Sort(delegate(Raider a, Raider b)
            {
                return (int)(1000 * (b.RoomPosition - a.RoomPosition));
            }
        );
        for (int i = 0; i < m_aliveRaiders.Count; i++)
        {
            Raider raider = m_aliveRaiders[i];
            raider.Update(deltaTime);
            raider.UpdateTime(deltaTime);
            // Shots queued this tick become projectiles at once; since projectiles update before
            // raiders, they first move on the next Update.
            while (raider.HasProjectilesQueued())
            {
                Character.ProjectileSpawn spawn = raider.DequeueProjectile();
                m_projectiles.Spawn(raider, spawn.Target);
            }
        }

        for (int i = 0; i < m_deadRaiders.Count; i++)
        {
            m_deadRaiders[i].Update(deltaTime);
            m_deadRaiders[i].UpdateTime(deltaTime);
        }

        // remove dead raiders
        if (canDie == true)
        {
            // Raiders killed during this tick stay in the alive list until this pass; iterating
            // backwards keeps the remaining indices valid.
            for (int i = m_aliveRaiders.Count - 1; i >= 0; i--)
            {
                if (m_aliveRaiders[i].Health <= 0)
                {
                    m_aliveRaiders[i].LeaveAttackSlot();
                    m_deadRaiders.Add(m_aliveRaiders[i]);
                    m_aliveRaiders.RemoveAt(i);
                }
            }
        }
    }

    private void RefreshAutoSpawnTimer()
    {
        if (m_spawner.Count > 0)
        {
            m_spawnTimeElapsed = 0;
            m_nextSpawnTime = m_spawner[0].DelaySeconds;
        }
    }

    private void UpdateSpawnQueue(double deltaTime)
    {
        if (m_spawner.Count > 0 && m_nextSpawnTime >= 0)
        {
            m_spawnTimeElapsed += (float)deltaTime;
            // At most one raider spawns per update, even when the elapsed time covers several
            // delays.
            if (m_spawnTimeElapsed >= m_nextSpawnTime)
            {
                SpawnNext();
            }
        }
    }
}
