using UnityEngine;

/// <summary>
/// The parts of a character's visual prefab that raid code drives: its animator, bounds,
/// locators and sprite sorting.
/// </summary>
public class CharacterVisualComponents : MonoBehaviour
{
    [SerializeField] protected CharacterAnimator m_animator;
    [SerializeField] protected CharacterBounds m_bounds;
    [SerializeField] protected CharacterLocators m_locators;
    [SerializeField] protected SpriteOffsetter m_offsetter;

    public CharacterAnimator Animator
    {
        get { return m_animator; }
    }

    public CharacterBounds Bounds
    {
        get { return m_bounds; }
    }

    /// <summary>
    /// May be null on visuals without locators.
    /// </summary>
    public CharacterLocators Locators
    {
        get { return m_locators; }
    }

    public SpriteOffsetter SpriteOffsetter
    {
        get { return m_offsetter; }
    }

    /// <summary>
    /// References not set on the prefab are looked up on this object or its children. A missing
    /// animator, bounds or sprite offsetter is added, so a placeholder visual made of a bare
    /// Animator still works; locators stay optional.
    /// </summary>
    protected virtual void Awake()
    {
        gameObject.GetReference(ref m_animator, false);
        if (m_animator == null)
        {
            m_animator = gameObject.AddComponent<CharacterAnimator>();
        }

        gameObject.GetReference(ref m_bounds, false);
        if (m_bounds == null)
        {
            m_bounds = gameObject.AddComponent<CharacterBounds>();
        }

        gameObject.GetReference(ref m_offsetter, false);
        if (m_offsetter == null)
        {
            m_offsetter = gameObject.AddComponent<CharacterSpriteOffsetter>();
        }

        gameObject.GetReference(ref m_locators, false);
    }
}
