/*
 * Keeps a character's sprite, particle and sorting-group draw orders in step with the z position
 * of its grandparent transform. Awake records each component's authored sorting order and applies
 * the first pass. After that, the base class calls UpdateSortOrder when that z changes or when
 * OrderOverride is set to a new value. Each pass rewrites every order as its stored default, minus
 * the truncated z times OFFSET_MULTIPLIER, plus the override times OFFSET_MULTIPLIER.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class CharacterSpriteOffsetter : SpriteOffsetter
{   
    private SpriteRenderer[]        m_renderers             = null;
    private int[]                   m_defaultSortingOrders  = null;

    private ParticleSystem[]        m_particles                 = null;
    private int[]                   m_defaultParticleSortingOrders = null;

    private SortingGroup[]          m_sortingGroups         = null;
    private int[]                   m_defaultGroupSortingOrders = null;

    void Awake()
    {
        // Depth comes from the grandparent rather than from this object. If that is null, setup
        // stops here, so no arrays are filled and no orders are set.
        m_parentTransform = transform.parent.parent;
        if (m_parentTransform == null)
            return;

        m_previousZ = m_parentTransform.position.z;

        // Grab all the sprite renderers on the character
        m_renderers = GetComponentsInChildren<SpriteRenderer>(true);
        // The authored orders are kept apart so each pass adds its offsets to the original values;
        // writing onto the live values would let offsets pile up across passes.
        int rendererCount = m_renderers.Length;
        m_defaultSortingOrders = new int[rendererCount];

        for (int i = 0; i < rendererCount; ++i)
        {
            m_defaultSortingOrders[i] = m_renderers[i].sortingOrder;
        }

        m_particles = GetComponentsInChildren<ParticleSystem>(true);
        rendererCount = m_particles.Length;
        m_defaultParticleSortingOrders = new int[rendererCount];

        for (int i = 0; i < rendererCount; ++i)
        {
            // A particle system's sorting order lives on its Renderer component, so that is what
            // is read here and written later.
            m_defaultParticleSortingOrders[i] = m_particles[i].GetComponent<Renderer>().sortingOrder;
        }

        // This uses GetComponents, not GetComponentsInChildren, so only sorting groups on this
        // object itself are adjusted.
        m_sortingGroups = GetComponents<SortingGroup>();
        rendererCount = m_sortingGroups.Length;
        m_defaultGroupSortingOrders = new int[rendererCount];

        for (int i = 0; i < rendererCount; ++i)
        {
            m_defaultGroupSortingOrders[i] = m_sortingGroups[i].sortingOrder;
        }

        // Applies the current z and override once, so orders are correct before any change is
        // seen.
        UpdateSortOrder();
    }

    protected override void UpdateSortOrder()
    {
        int rendererCount = m_renderers.Length;
        for (int i = 0; i < rendererCount; ++i)
        {
            // The cast truncates z before the multiply. For example, z 2.7 becomes 2 and gives
            // -20; with override 1 (+10) and default 5, the result is 5 - 20 + 10 = -5. Because of
            // the truncation, z 0.5 and -0.5 both give 0, and fractional moves don't change the
            // order.
            int zOrdering = (int)(m_parentTransform.position.z) * -OFFSET_MULTIPLIER;
            int overrideOrdering = m_orderOverride * OFFSET_MULTIPLIER;

            m_renderers[i].sortingOrder = m_defaultSortingOrders[i] + zOrdering + overrideOrdering;
        }

        rendererCount = m_particles.Length;
        for (int i = 0; i < rendererCount; ++i)
        {
            int zOrdering = (int)(m_parentTransform.position.z) * -OFFSET_MULTIPLIER;
            int overrideOrdering = m_orderOverride * OFFSET_MULTIPLIER;

            m_particles[i].GetComponent<Renderer>().sortingOrder = m_defaultParticleSortingOrders[i] + zOrdering + overrideOrdering;
        }
        
        rendererCount = m_sortingGroups.Length;
        for (int i = 0; i < rendererCount; ++i)
        {
            int zOrdering = (int)(m_parentTransform.position.z) * -OFFSET_MULTIPLIER;
            int overrideOrdering = m_orderOverride * OFFSET_MULTIPLIER;

            m_sortingGroups[i].sortingOrder = m_defaultGroupSortingOrders[i] + zOrdering + overrideOrdering;
        }
    }
}
