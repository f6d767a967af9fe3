/*
 * Drives a room's animator from its generator's current level. ForceCurrentState snaps the
 * animator to the current rarity and records rarity and star count. CheckUpgrade compares against
 * those records to fire the Upgrade or 2xSpeed trigger. Initialise must run first; OnEnable
 * re-syncs only once a generator is set.
 */
using Clicker.Core;
using MelriLor;
using UnityEngine;

public class RoomUpgradeAnim : MonoBehaviour
{
    [SerializeField]
    private Animator m_animator;

    private CurrencyGenerator m_generator;
    private CurrencyGeneratorRarity m_roomRarity;
    private int m_lastStars = -1;

    public void Initialise ( CurrencyGenerator generator )
    {	
		m_generator = generator;
        ForceCurrentState();
	}

    private void OnEnable()
    {
        if (m_generator != null)
        {
            ForceCurrentState();
        }
    }

    private void ForceCurrentState()
    {
        // When the animator isn't initialised nothing is recorded, so the next CheckUpgrade
        // compares against old values, which start at -1 stars.
        if (m_animator.isInitialized)
        {
            // Pending triggers are cleared so a queued transition doesn't play over the forced
            // state.
            m_animator.ResetTrigger("2xSpeed");
            m_animator.ResetTrigger("Upgrade");

            m_animator.SetBool("ForceState", true);
            m_animator.SetInteger("Rarity", (int)m_generator.CurrentLevel.Rarity);
            m_roomRarity = m_generator.CurrentLevel.Rarity;
            m_lastStars = m_generator.CurrentLevel.StarCount;
        }
    }

    public void CheckUpgrade()
    {
        if (m_animator.isInitialized)
        {
            //Send the generator rarity anim into upgrade state.
            if (m_roomRarity != m_generator.CurrentLevel.Rarity)
            {
                m_animator.SetTrigger("Upgrade");
                m_animator.SetBool("ForceState", false);
                m_animator.SetInteger("Rarity", (int)m_generator.CurrentLevel.Rarity);
            
                m_roomRarity = m_generator.CurrentLevel.Rarity;
            }

            //Star count changed - switch speed
            if (m_lastStars != m_generator.CurrentLevel.StarCount)
            {
                m_animator.SetTrigger("2xSpeed");
                m_animator.SetBool("ForceState", false);
                m_lastStars = m_generator.CurrentLevel.StarCount;
            }
        }
    }
}
