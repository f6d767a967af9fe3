/*
 * Spawns pooled health-bar UIs for raid characters and traps and returns them to the matching pool
 * when detached. Initialise must run before any attach call, since it creates the pools. Attacker
 * bars are also kept in a tracking list that Update walks each frame, making each follow its
 * target and then reordering siblings by depth; defender and trap bars are not tracked.
 */
using System.Collections.Generic;
using UnityEngine;

public class RaiderUIManager : MonoBehaviour, IInitialised
{
    [Header("Characters")]
    [SerializeField] private RaiderUI m_raiderUITemplate;
    [SerializeField] private RaiderHealthUI m_attackerHealthTemplate;
    [SerializeField] private RaiderHealthUI m_defenderHealthTemplate;

    [Header("Traps")]
    [SerializeField] private TrapUI m_trapUITemplate;
    [SerializeField] private TrapHealthUI m_trapHealthTemplate;

    public class RaiderUIPool : PrefabPool<RaiderUI> { }
    public class TrapUIPool : PrefabPool<TrapUI> { }

    private PrefabPool<RaiderUI> m_attackerPool;
    private PrefabPool<RaiderUI> m_defenderPool;
    private PrefabPool<TrapUI> m_trapPool;

    private List<RaiderUI> m_trackingUis;

    private bool m_initialised = false;

    public void Initialise()
    {
        // Two separate components of the same pool type keep attacker and defender bars from being
        // mixed when reused.
        m_attackerPool = gameObject.AddComponent<RaiderUIPool>();
        m_defenderPool = gameObject.AddComponent<RaiderUIPool>();
        m_trapPool = gameObject.AddComponent<TrapUIPool>();

        m_trackingUis = new List<RaiderUI>();
        
        m_initialised = true;
    }

    public void Shutdown()
    {
    }

    void Update()
    {
        if (!m_initialised) return;

        for (int i = 0; i < m_trackingUis.Count; i++)
        {
            m_trackingUis[i].TrackTarget();
        }

        SortTransformsByDepth();
    }

    public RaiderUI AttachUI(RaidCharacter raider)
    {
        RaiderUI ui = null;
        if(raider is RaidDefender)
        {
            // Both character kinds use the same prefab and differ only in the health template they
            // are given.
            ui = m_defenderPool.Spawn(m_raiderUITemplate);
            ui.Initialise(m_defenderHealthTemplate);
            ui.SetTarget(raider);
        }
        else if(raider is RaidAttacker)
        {
            ui = m_attackerPool.Spawn(m_raiderUITemplate);
            ui.Initialise(m_attackerHealthTemplate);
            ui.SetTarget(raider);
            m_trackingUis.Add(ui);
        }
        else
        {
            // Other character types get no UI and null is returned.
            DKCLog.Error($"RaiderUIManager: Unsupported raid character type{raider.GetType()}");
        }

        return ui;
    }


    public TrapUI AttachUI(RaidTrap trap)
    {
        TrapUI ui = null;

        ui = m_trapPool.Spawn(m_trapUITemplate);
        ui.Initialise(m_trapHealthTemplate);
        ui.SetTarget(trap);

        return ui;
    }

    public void DetachUI(RaidCharacter raider)
    {
        // Walking backwards keeps indices valid across RemoveAt; entries whose target is gone are
        // swept out along with the matching one.
        for(int i = m_trackingUis.Count - 1; i >= 0; i--)
        {
            if(m_trackingUis[i].Target == null || m_trackingUis[i].Target == raider)
            {
                RaiderUI ui = m_trackingUis[i];
                m_trackingUis.RemoveAt(i);

                // The pool is picked from the entry being removed; entries with no target are attacker bars.
                if(ui.Target != null && ui.Target is RaidDefender)
                {
                    m_defenderPool.Despawn(ui);
                }
                else if(ui.Target == null || ui.Target is RaidAttacker)
                {
                    m_attackerPool.Despawn(ui);
                }
                else
                {
                    DKCLog.Error($"RaiderUIManager: Unsupported raid character type{raider.GetType()}");
                }
            }
        }
    }

    public void DetachUI(RaiderUI ui, RaidCharacter raider)
    {
        // Also double check there are no references to this one in our list.
        for (int i = m_trackingUis.Count - 1; i >= 0; i--)
        {
            if (m_trackingUis[i].Target == null || m_trackingUis[i].Target == raider)
            {
                m_trackingUis.RemoveAt(i);
            }
        }

        // Despawns only if the bar still belongs to this raider or has no target; the pool follows
        // the raider's type, not the bar's current target.
        if (ui.Target == null || ui.Target == raider)
        {
            if(raider is RaidDefender)
            {
                m_defenderPool.Despawn(ui);
            }
            else if(raider is RaidAttacker)
            {
                m_attackerPool.Despawn(ui);
            }
            else
            {
                DKCLog.Error($"RaiderUIManager: Unsupported raid character type{raider.GetType()}");
            }
        }
    }
    public void DetachUI(TrapUI ui, RaidTrap raider)
    {
        if (ui.Target == null || ui.Target == raider)
        {
            m_trapPool.Despawn(ui);
        }
    }

    void SortTransformsByDepth()
    {
        // Example: tracked bars at z 1, 3 and 5 sort into that order; moving each to first sibling
        // in turn leaves 5, 3, 1, so the bar at z 1 is last and draws on top.
        m_trackingUis.Sort(Compare);

        for (int i = 0; i < m_trackingUis.Count; i++)
        {
            m_trackingUis[i].transform.SetAsFirstSibling();
        }
    }

    static int Compare(RaiderUI a, RaiderUI b)
    {
        int result = a.transform.position.z.CompareTo(b.transform.position.z);
        // Equal depth falls back to the targets' x positions; if either target is missing the tie
        // stays 0.
        if (result == 0 && a.Target != null && b.Target != null)
        {
            result = a.Target.transform.position.x.CompareTo(b.Target.transform.position.x);
        }

        return result;
    }
}
