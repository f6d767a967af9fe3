/*
 * Visual definition for a spell card that adds an effect prefab and an attack sound to the shared
 * ID, prefab and sprites. The effect getter warns when its resource is invalid yet still loads it;
 * the attack sound is returned without any check.
 */
using System;
using UnityEngine;

[Serializable]
public class SpellCardVisualDefinition : ACollectableVisualDefinition
{
    [SerializeField]
    private ResourcesObject m_effectTemplate;

    [SerializeField]
    private SFXAudioKey m_attackSound;

    public GameObject EffectTemplate
    {
        get
        {
            if (!m_effectTemplate.IsValid())
            {
                DKCLog.Warning("Missing visual prefab for visual definition {0}", ID);
            }
            return m_effectTemplate.LoadAs<GameObject>();
        }
    }

    public SFXAudioKey AttackSound
    {
        get
        {
            return m_attackSound;
        }
    }
}
