/*
 * Forwards trap animation events to the trap logic, which is found through a parent RaidTrap and
 * cached lazily.
 */
using UnityEngine;

/// <summary>
/// Attached to Trap visuals to receive animation events
/// </summary>
public class TrapAnimEvent : MonoBehaviour
{
    private RaidTrap m_raidTrap;
    private IAnimatedUnit m_trap;

    private RaidTrap GetCachedRaidTrap()
    {
        // The parent is searched on each call until found; after that, the cached reference is
        // reused.
        if (m_raidTrap == null)
        {
            var raidTrap = GetComponentInParent<RaidTrap>();
            if (raidTrap != null)
            {
                m_raidTrap = raidTrap;
            }
        }
        return m_raidTrap;
    }

    private IAnimatedUnit GetCachedTrap()
    {
        if (m_trap == null)
        {
            var raidTrap = GetCachedRaidTrap();
            if (raidTrap != null)
            {
                // Taken from the RaidTrap's Trap property once and then kept.
                m_trap = raidTrap.Trap;
            }
        }
        return m_trap;
    }

    public void DealDamage()
    {
        // Does nothing while no parent RaidTrap or trap has been found.
        if (GetCachedTrap() != null)
        {
            GetCachedTrap().HandleAnimDealDamage();
        }
    }

    public void Death()
    {
        if (GetCachedTrap() != null)
        {
            GetCachedTrap().HandleAnimDeathComplete();
        }
    }

    public void PlayFootStep()
    {
        GetCachedRaidTrap().SoundController.PlayFootStepSound();
    }
}
