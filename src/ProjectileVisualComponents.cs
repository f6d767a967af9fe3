/*
 * Inspector-set settings for a projectile's visuals (movement type, wind-up, range visibility,
 * play type and impact sound), exposed through read-only properties; Awake makes sure bounds and a
 * sprite offsetter exist.
 */
using UnityEngine;

public class ProjectileVisualComponents : CharacterVisualComponents
{
    public enum MovementType
    {
        Horizontal,
        Static,
        Other,
    }

    public enum PlayAnimType
    {
        DestroyOnHit,
        PlayFull,
    }

    [SerializeField]
    private MovementType m_movementType;

    [SerializeField]
    private bool m_hasWindUpAnimation;

    [SerializeField]
    private bool m_playInMeleeRange;

    [SerializeField]
    private bool m_hideInMidRange;

    [SerializeField]
    private PlayAnimType m_playType;

    [SerializeField]
    private SFXAudioKey m_impactSound;
    
    public MovementType MoveType
    {
        get { return m_movementType; }
    }

    public PlayAnimType PlayType
    {
        get { return m_playType; }
    }

    public bool HasWindUpAnimation
    {
        get { return m_hasWindUpAnimation; }
    }

    public bool PlayInMeleeRange
    {
        get { return m_playInMeleeRange; }
    }

    public bool HideInMidRange
    {
        get { return m_hideInMidRange; }
    }

    public SFXAudioKey ImpactSound
    {
        get { return m_impactSound; }
    }

    protected override void Awake()
    {
        // Reuses a CharacterBounds or offsetter already found on the object and adds one only when
        // the field is still null; the added offsetter is a ProjectileSpriteOffsetter, which sorts
        // by the parent's z.
        gameObject.GetReference(ref m_bounds, false);
        if (m_bounds == null)
        {
            m_bounds = gameObject.AddComponent<CharacterBounds>();
        }

        gameObject.GetReference(ref m_offsetter, false);
        if (m_offsetter == null)
        {
            m_offsetter = gameObject.AddComponent<ProjectileSpriteOffsetter>();
        }
    }
}
