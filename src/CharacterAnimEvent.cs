using UnityEngine;

/// <summary>
/// Links animation events up with character actions.
/// </summary>
public class CharacterAnimEvent : MonoBehaviour
{
    private RaidCharacter m_raidCharacter;
    private IAnimatedUnit m_character;
    
	/// <summary>
	/// The parent lookup repeats on every call until a RaidCharacter is found, then the result is
	/// cached.
	/// </summary>
	private RaidCharacter GetCachedRaidCharacter()
    {
        if (m_raidCharacter == null)
        {
            RaidCharacter c = GetComponentInParent<RaidCharacter>();
            if (c != null)
            {
                m_raidCharacter = c;
            }
        }
        return m_raidCharacter;
    }

	/// <summary>
	/// Gets the animated unit of the parent RaidCharacter
	/// </summary>
	/// <returns>The animated unit of the parent RaidCharacter</returns>
    private IAnimatedUnit GetCachedCharacter()
    {
        // A character that is still null is retried next time, so events fired before the parent
        // is set up are dropped rather than cached as missing.
        if (m_character == null)
        {
            RaidCharacter c = GetCachedRaidCharacter();
            if (c != null)
            {
                m_character = c.Character;
            }
        }
        return m_character;
    }

    /// <summary>
    /// Deals a character's damage on animation event.
    /// </summary>
    public void DealDamage()
    {
        // Animation events can fire before the character is set up, so a missing character does
        // nothing instead of throwing.
        if (GetCachedCharacter() != null)
        {
            GetCachedCharacter().HandleAnimDealDamage();
        }
    }

    /// <summary>
    /// Reports death animation completion
    /// </summary>
    public void Death()
    {
       if ( GetCachedCharacter() != null)
        {
            GetCachedCharacter().HandleAnimDeathComplete();
        } 
    }

    /// <summary>
    /// Used for playing footstep sounds.
    /// </summary>
    public void PlayFootStep()
    {
        // Footsteps need the RaidCharacter itself, not just its animated unit, because the sound
        // controller lives there.
        RaidCharacter raidCharacter = GetCachedRaidCharacter();
        if (raidCharacter != null && raidCharacter.SoundController != null)
            raidCharacter.SoundController.PlayFootStepSound();
    }
}
