/*
 * Shows a defender's attack damage range, attack type, attack cooldown and movement speed class.
 * SetDefender stores the defender and the dungeon location, and the public Refresh methods read
 * those stored values. It must therefore be called before any Refresh.
 */
using MelriLor.Localisation;
using UnityEngine;
using UnityEngine.UI;

public class MonsterStatsDisplay : MonoBehaviour
{
    [SerializeField]
    private Text m_attackDamage;
    [SerializeField]
    private Text m_attackRange;
    [SerializeField]
    private Text m_attackSpeed;
    [SerializeField]
    private Text m_moveSpeed;

    private Defender m_defender;
    private Character.DungeonOfInterest m_location;

    public void SetDefender(Defender defender, Character.DungeonOfInterest location)
    {
        m_defender = defender;
        m_location = location;

        m_attackRange.SetLocalisedText(LocalisationStrings.GetAttackType(defender.Definition.AttackRange.ToString()));
        RefreshAttackDamage();
        RefreshAttackSpeed();
        RefreshMovementSpeed();
    }

    public void RefreshAttackDamage()
    {
        float min = m_defender.DetermineMinDamage();
        float max = m_defender.DetermineMaxDamage();

        // The location-adjusted value is floored, so a modified damage of 12.7 is shown as 12. For
        // example, min 12.7 and max 18.2 display as "12-18".
        min = Mathf.FloorToInt(m_defender.ModifyAttackDamage(min, m_location));
        max = Mathf.FloorToInt(m_defender.ModifyAttackDamage(max, m_location));

        m_attackDamage.text = string.Format("{0}-{1}", min.ToStringStandard(), max.ToStringStandard());
    }

    public void RefreshAttackSpeed()
    {
        // Shows the cooldown time with the "N2" format string, which gives two decimal places.
        m_attackSpeed.text = m_defender.DetermineAttackCooldownTime().ToStringStandard("N2");
    }

    public void RefreshMovementSpeed()
    {
        m_moveSpeed.SetLocalisedText(LocalisationStrings.GetMovementSpeed(m_defender.Definition.MovementSpeedTypeID));
    }
}
