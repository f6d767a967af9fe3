using System;
using UnityEngine;

/// <summary>
/// Pet visuals add sounds and an optional prefab for each faction on top of the shared definition.
/// </summary>
[Serializable]
public class PetVisualDefinition : ACollectableVisualDefinition
{
    /// <summary>
    /// Indexed by faction value minus one, so the entries must follow the Faction enum order after
    /// Null.
    /// </summary>
    [SerializeField]
    private ResourcesObject[] m_factionSpecificTemplates;

    [SerializeField]
    private SFXAudioKey m_attackSound;

    [SerializeField]
    private SFXAudioKey m_pokeSound;

    [SerializeField]
    private SFXAudioKey m_spellSound;

    [SerializeField]
    private SFXAudioKey m_attackFinishedSound;

    /// <summary>
    /// Sound getters warn on None but still return it, so playback code must cope with None.
    /// </summary>
    public SFXAudioKey AttackSound
    {
        get
        {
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

    /// <summary>
    /// A Null faction falls back to the shared prefab; any other faction reads the faction
    /// array, which must be long enough for every faction.
    /// </summary>
    public override GameObject Template
    {
        get
        {
            Faction faction = ManagerCollection.Get<FactionsManager>().GetFaction();
            ResourcesObject resourcesObject;
            if (faction != Faction.Null)
            {
                resourcesObject = m_factionSpecificTemplates[(int)(faction - 1)];
            }
            else
            {
                resourcesObject = m_prefabResource;
            }

            if (!resourcesObject.IsValid())
            {
                DKCLog.Warning("Missing visual prefab for visual definition {0}", m_definitionId);
            }
            return resourcesObject.LoadAs<GameObject>();
        }
    }

    public SFXAudioKey SpellSound
    {
        get
        {
            if (m_spellSound == SFXAudioKey.None)
            {
                DKCLog.Warning("Missing Spell sound for visual definition {0}", ID);
            }
            return m_spellSound;
        }
    }

    public SFXAudioKey AttackFinishSound
    {
        get
        {
            if (m_attackFinishedSound == SFXAudioKey.None)
            {
                DKCLog.Warning("Missing Attack Finished sound for visual definition {0}", ID);
            }
            return m_attackFinishedSound;
        }
    }
}
