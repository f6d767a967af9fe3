/*
 * Shifts the sorting order of a projectile's sprite renderers by the parent's z position, always
 * relative to the orders recorded in Awake, so repeated updates do not accumulate.
 */
using System.Collections.Generic;
using UnityEngine;

public class ProjectileSpriteOffsetter : SpriteOffsetter
{
    private List<SpriteRenderer> m_renderers;
    private int[] m_startinSortingOrder;

    private void Awake()
    {
        m_parentTransform = transform.parent;
        m_previousZ = m_parentTransform.position.z;
        m_renderers = new List<SpriteRenderer>();
        GetComponentsInChildren<SpriteRenderer>(true, m_renderers);
        SpriteRenderer r = GetComponent<SpriteRenderer>();
        if (r != null)
        {
            m_renderers.Add(r);
        }
        m_startinSortingOrder = new int[m_renderers.Count];
        for (int i = 0; i < m_renderers.Count; i++)
        {
            m_startinSortingOrder[i] = m_renderers[i].sortingOrder;
        }
        UpdateSortOrder();
    }

    protected override void UpdateSortOrder()
    {
        // The cast truncates z before scaling: z 2.7 gives 2 and an offset of -20, and z -1.5
        // gives -1 and an offset of +10.
        int offset = (int)m_parentTransform.position.z * -10;
        for (int i = 0; i < m_renderers.Count; i++)
        {
            m_renderers[i].sortingOrder = m_startinSortingOrder[i] + offset;
        }
    }
}
