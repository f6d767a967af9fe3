/*
 * Base for database entries that hold a collectable's visuals: an ID string, a prefab resource and
 * three sprites. Each getter logs a warning tagged with the ID when its asset is missing, but
 * still returns the value. Callers can therefore get null sprites, or whatever the resource load
 * yields, and must handle that themselves.
 */
using UnityEngine;
using UnityEngine.Serialization;

public abstract class ACollectableVisualDefinition : DatabaseDefinition
{
    /// <summary>
    /// FormerlySerializedAs lets assets saved under the old field name still load into this field
    /// after the rename.
    /// </summary>
    [SerializeField]
    [FormerlySerializedAs("m_monsterId")]
    protected string m_definitionId;

    [SerializeField]
    protected ResourcesObject m_prefabResource;

    #region Sprites
    [SerializeField]
    private Sprite m_roundPortraitSprite;
    [SerializeField]
    private Sprite m_portraitSprite;
    [SerializeField]
    private Sprite m_fullSizeSprite;
    #endregion

    public override string ID
    {
        get
        {
            return m_definitionId;
        }
    }

    /// <summary>
    /// Virtual so subclasses can pick a different resource; this base version always loads the
    /// shared prefab resource.
    /// </summary>
    public virtual GameObject Template
    {
        get
        {
            if (!m_prefabResource.IsValid())
            {
                DKCLog.Warning("Missing visual prefab for visual definition {0}", m_definitionId);
            }
            return m_prefabResource.LoadAs<GameObject>();
        }
    }

    public Sprite RoundPortraitSprite
    {
        get
        {
            if (m_roundPortraitSprite == null)
            {
                DKCLog.Warning("Missing portrait sprite for visual definition {0}", m_definitionId);
            }
            return m_roundPortraitSprite;
        }
    }

    public Sprite PortraitSprite
    {
        get
        {
            if (m_portraitSprite == null)
            {
                DKCLog.Warning("Missing portrait sprite for visual definition {0}", m_definitionId);
            }
            return m_portraitSprite;
        }
    }

    public Sprite FullSizeSprite
    {
        get
        {
            if (m_fullSizeSprite == null)
            {
                DKCLog.Warning("Missing full size sprite for visual definition {0}", m_definitionId);
            }
            return m_fullSizeSprite;
        }
    }
}
