/*
 * Base for components whose render sort order follows a parent's z position. Update checks that z
 * every frame. Like the OrderOverride setter, it calls the subclass's UpdateSortOrder only when
 * the value actually changes.
 */
using UnityEngine;

public abstract class SpriteOffsetter : MonoBehaviour
{   
    /// <summary>
    /// One unit of z or override moves orders by 10, so default orders from 0 to 9 on neighbouring
    /// steps don't overlap.
    /// </summary>
    protected const int OFFSET_MULTIPLIER = 10;

    protected Transform     m_parentTransform   = null;
    protected float         m_previousZ         = 0;
    protected int           m_orderOverride     = 0;

    public int OrderOverride
    {
        get { return m_orderOverride; }
        set
        {
            if (m_orderOverride != value)
            {
                m_orderOverride = value;
                UpdateSortOrder();
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (m_previousZ != m_parentTransform.position.z)
        {
            m_previousZ = m_parentTransform.position.z;
            UpdateSortOrder();
        }
    }

    protected abstract void UpdateSortOrder();
}
