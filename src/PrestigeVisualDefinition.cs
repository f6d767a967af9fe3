/*
 * Holds the assets and timings for one prestige sequence: resources, sprites, an animator
 * override, a sound key and frame data. Most getters check their asset and log a warning naming
 * m_prestigeId when it is missing, but they still return the value. Callers therefore receive the
 * null sprite, empty string or invalid resource and must handle it themselves. The checks run on
 * every read, so a getter read every frame logs every frame while its asset is missing.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class PrestigeVisualDefinition : DatabaseDefinition
{
    [SerializeField] private string m_prestigeId;
    [SerializeField] private PrestigeType m_prestigeType;
    [SerializeField] private string m_scrollTextID;
    [SerializeField] private AnimatorOverrideController m_animationOverride;
    [SerializeField] private SFXAudioKey m_prestigeSound;
    [SerializeField] private Sprite m_scrollSprite;
    [SerializeField] private Sprite m_scrollStampedSprite;
    [SerializeField] private ResourcesObject m_templatePrefabResource;
    [SerializeField] private ResourcesObject m_barbPrefabResource;
    [SerializeField] private ResourcesObject m_scrollTopResource;
    [SerializeField] private int m_maxFrames;
    /// <summary>
    /// SkipTimeFrames returns this list itself, so edits through the property change the
    /// definition.
    /// </summary>
    [SerializeField] private List<float> m_skipTimeFrames;

    override public string ID
    {
        get { return m_prestigeId; }
    }

    public PrestigeType PrestigeType
    {
        get { return m_prestigeType; }
    }

    /// <summary>
    /// This getter and the two around it return their fields with no check or warning.
    /// </summary>
    public int MaxFrames
    {
        get { return m_maxFrames; }
    }

    public List<float> SkipTimeFrames
    {
        get { return m_skipTimeFrames; }
    }

    /// <summary>
    /// Unlike OfferVisualDefinition.Template, this returns the resource without loading it, leaving
    /// the loading to the caller.
    /// </summary>
    public ResourcesObject SequenceResource
    {
        get
        {
            if (!m_templatePrefabResource.IsValid())
            {
                DKCLog.Warning("Missing scroll animation visual prefab for visual definition {0}", m_prestigeId);
            }
            return m_templatePrefabResource;
        }
    }
    
    public ResourcesObject BarbResource
    {
        get
        {
            if (!m_barbPrefabResource.IsValid())
            {
                DKCLog.Warning("Missing barb visual prefab for visual definition {0}", m_prestigeId);
            }
            return m_barbPrefabResource;
        }
    }

    /// <summary>
    /// The null test uses Unity's object equality, so a sprite reference to a missing or destroyed
    /// asset also counts as missing.
    /// </summary>
    public Sprite ScrollSprite
    {
        get
        {
            if (m_scrollSprite == null)
            {
                DKCLog.Warning("Missing scroll sprite visual prefab for visual definition {0}", m_prestigeId);
            }
            return m_scrollSprite;
        }
    }

    public Sprite ScrollStampedSprite
    {
        get
        {
            if (m_scrollStampedSprite == null)
            {
                DKCLog.Warning("Missing scroll stamped sprite visual prefab for visual definition {0}", m_prestigeId);
            }
            return m_scrollStampedSprite;
        }
    }

    /// <summary>
    /// This getter checks the resource the same way as SequenceResource and returns it unloaded.
    /// </summary>
    public ResourcesObject ScrollTopResource
    {
        get
        {
            if (!m_scrollTopResource.IsValid())
            {
                DKCLog.Warning("Missing scroll top visual prefab for visual definition {0}", m_prestigeId);
            }
            return m_scrollTopResource;
        }
    }

    public string ScrollTextID
    {
        get
        {
            // Both a null and an empty ID count as missing.
            if (string.IsNullOrEmpty(m_scrollTextID))
            {
                DKCLog.Warning("Missing scrollText visual prefab for visual definition {0}", m_prestigeId);
            }
            return m_scrollTextID;
        }
    }

    /// <summary>
    /// Here too, Unity's object equality treats a destroyed controller as null.
    /// </summary>
    public AnimatorOverrideController AnimationOverride
    {
        get
        {
            if (m_animationOverride == null)
            {
                DKCLog.Warning("Missing animation override visual prefab for visual definition {0}", m_prestigeId);
            }
            return m_animationOverride;
        }
    }

    public SFXAudioKey PrestigeSound
    {
        get
        {
            // SFXAudioKey.None stands for no sound set, and it is still returned after the
            // warning.
            if (m_prestigeSound == SFXAudioKey.None)
            {
                DKCLog.Warning("Missing sound clip visual prefab for visual definition {0}", m_prestigeId);
            }
            return m_prestigeSound;
        }
    }
}
