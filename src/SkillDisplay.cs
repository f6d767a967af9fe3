/*
 * Holds one serialized description box and one ICollectable. SetDefender stores the collectable
 * and then calls RefreshSpell.
 */
using UnityEngine;

public class SkillDisplay : MonoBehaviour
{
    [SerializeField]
    private SkillDescriptionBox m_skillField;

    private ICollectable m_collectable;

    public void SetDefender(ICollectable defender)
    {
        m_collectable = defender;
        RefreshSpell();
    }

    public void RefreshSpell()
    {
    }
}
