/*
 * Holds the presentation assets for a collectable character: projectile and impact prefabs, a
 * spell icon, and sound keys for attack, poke, footsteps, hit, death and entry. Most getters log a
 * warning naming the definition's ID when their asset is missing, yet still return the empty
 * value, so callers must handle null or SFXAudioKey.None themselves.
 */
using UnityEngine;
using System.Xml.Serialization;

[System.Serializable]
public class CharacterVisualDefinition : ACollectableVisualDefinition
{
    [SerializeField] private GameObject m_projectileTemplate;
    [SerializeField] private GameObject m_projectileImpactTemplate;
    [SerializeField] private Sprite m_spellIcon;
    [SerializeField] private SFXAudioKey m_attackSound;
    [SerializeField] private SFXAudioKey m_pokeSound;
    [SerializeField] private SFXAudioKey m_footStepSound;
    [SerializeField] private SFXAudioKey m_hitSound;
    [SerializeField] private SFXAudioKey m_deathSound;
    [SerializeField] private SFXAudioKey m_enteringSound;

    public GameObject ProjectileTemplate
    {
        get
        {
            if (m_projectileTemplate == null)
            {
                DKCLog.Warning("Missing visual prefab for visual definition {0}", ID);
            }

            return m_projectileTemplate;
        }
    }

    /// <summary>
    /// No warning here, so a missing impact template passes silently as null and callers need their
    /// own null check.
    /// </summary>
    public GameObject ProjectileImpactTemplate
    {
        get { return m_projectileImpactTemplate; }
    }

    public Sprite SpellIcon
    {
        get
        {
            if(m_spellIcon == null)
            {
                DKCLog.Warning("Missing sprite for spell {0}", ID);
            }

            return m_spellIcon;
        }
    }

    public SFXAudioKey AttackSound
    {
        get
        {
            // The warning fires on each read while the key is None, not once per definition; the
            // same holds for the other checked sound getters.
            if (m_attackSound == SFXAudioKey.None)
            {
                DKCLog.Warning("Missing Attack sound for visual definition {0}", ID);
            }
                
            return m_attackSound;
        }
    }

    public SFXAudioKey PokeSound
    {
        get
        {
            if (m_pokeSound == SFXAudioKey.None)
            {
                DKCLog.Warning("Missing Poke sound for visual definition {0}", ID);
            }

            return m_pokeSound;
        }
    }

    public SFXAudioKey FootStepSound
    {
        get
        {
            if (m_footStepSound == SFXAudioKey.None)
            {
                DKCLog.Warning("Missing FootStep sound for visual definition {0}", ID);
            }

            return m_footStepSound;
        }
    }

    public SFXAudioKey HitSound
    {
        get
        {
            if (m_hitSound == SFXAudioKey.None)
            {
                DKCLog.Warning("Missing Hit sound for visual definition {0}", ID);
            }

            return m_hitSound;
        }
    }

    public SFXAudioKey DeathSound
    {
        get
        {
            if (m_deathSound == SFXAudioKey.None)
            {
                DKCLog.Warning("Missing Death sound for visual definition {0}", ID);
            }

            return m_deathSound;
        }
    }

    /// <summary>
    /// EnteringSound is the only sound getter without a None check, so an unset key is returned
    /// without logging anything.
    /// </summary>
    public SFXAudioKey EnteringSound
    {
        get
        {
            return m_enteringSound;
        }
    }
}
