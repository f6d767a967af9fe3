/*
 * Shows a trap's maximum charges and its retrigger time. SetTrap stores the trap, and the Refresh
 * methods read it, so SetTrap must be called first.
 */
using MelriLor.Localisation;
using UnityEngine;
using UnityEngine.UI;

public class TrapStatsDisplay : MonoBehaviour
{
    [SerializeField]
    private Text m_maxCharges;
    [SerializeField]
    private Text m_attackSpeed;

    private Trap m_trap;
    private Character.DungeonOfInterest m_location;

    public void SetTrap(Trap trap, Character.DungeonOfInterest location)
    {
        m_trap = trap;
        m_location = location;

        // A trap with zero maximum charges hides every direct child of this object, so no stats
        // are shown and neither Refresh method runs.
        if (m_trap.MaxCharges == 0)
        {
            foreach (Transform child in this.transform)
            {
                child.Hide();
            }
        }
        else
        {
            foreach (Transform child in this.transform)
            {
                child.Show();
            }

            RefreshCharges();
            RefreshAttackSpeed();
        }
    }

    public void RefreshCharges()
    {
        if (m_maxCharges != null)
        {
            m_maxCharges.text = m_trap.MaxCharges.ToString();
        }
    }

    public void RefreshAttackSpeed()
    {
        if (m_attackSpeed != null)
        {
            // Shows the retrigger time with the "N2" format string, which gives two decimal
            // places.
            m_attackSpeed.text = m_trap.GetRetriggerTime().ToStringStandard("N2");
        }
    }
}
