/*
 * Shows a defender's spell cooldown as a fill ring and reveals the spell icon once the spell is
 * fully charged and the defender is alive. SetDefender chooses between the spell ring and the
 * no-spell ring and copies the spell icon to every icon image. Update then tracks the cooldown
 * each frame.
 */
using Clicker.Core;
using MelriLor;
using UnityEngine;
using UnityEngine.UI;

public class SpellButton : MonoBehaviour
{
    [SerializeField]
    private Image m_spellProgress;

    [SerializeField]
    private GameObject m_spellIconContainer;

    [SerializeField]
    private GameObject m_noSpellRing;

    [SerializeField]
    private GameObject m_spellRing;

    [SerializeField]
    private Image m_spellIcon;

    [SerializeField]
    private float m_minFillAmount;

    [SerializeField]
    private float m_maxFillAmount;

    [SerializeField]
    private Image[] m_spellRingIcons;

    private Defender m_defender;
    private bool m_hasActiveSkill = false;
    private bool m_isCharged = false;

    public void SetDefender(Defender defender)
    {
        m_defender = defender;

        // A null defender hides the icon and keeps Update from touching the ring.
        if (defender == null)
        {
            m_hasActiveSkill = false;
            m_spellIconContainer.Hide();
            return;
        }

        m_defender = defender;
        // An empty or null SpellID means the defender has no active skill.
        m_hasActiveSkill = string.IsNullOrEmpty(defender.Definition.SpellID) == false;

        m_spellRing.SetActive(m_hasActiveSkill);
        m_noSpellRing.SetActive(!m_hasActiveSkill);

        if (m_hasActiveSkill)
        {
            Sprite icon = ManagerCollection.Get<CharacterManager>().FindVisualsFromDefinition(defender.Definition).SpellIcon;
            m_spellIcon.sprite = icon;

            for (int i = 0; i < m_spellRingIcons.Length; i++)
            {
                m_spellRingIcons[i].sprite = icon;
            }
        }
        else
        {
            m_spellIconContainer.Hide();
        }
    }

    public void OnCastSpell()
    {
        m_defender.CastSpell();
    }

    // Update is called once per frame
    void Update()
    {
        if (m_defender!=null && m_hasActiveSkill)
        {
            // Charge is the fraction of the cooldown already elapsed, mapped into the min-to-max
            // fill range: 3 remaining of 12 gives charge 0.75, and with min 0.1 and max 0.9 the
            // fill is 0.7.
            var fillAmount = m_defender.ActiveSpell.RemainingCooldown / m_defender.ActiveSpell.TotalCooldown;
            float charge = Mathf.Clamp01(1 - (float)fillAmount);
            m_spellProgress.fillAmount = charge * (m_maxFillAmount - m_minFillAmount) + m_minFillAmount;

            if (charge < 1f)
            {
                m_spellIconContainer.Hide();
                m_spellRing.Show();
                m_noSpellRing.Hide();
            }
            else
            {
                // At full charge the ring swaps to the no-spell ring, and the icon shows only
                // while the defender is alive.
                if (m_defender.IsAlive())
                {
                    m_spellIconContainer.Show();
                }
                else
                {
                    m_spellIconContainer.Hide();
                }
                m_spellRing.Hide();
                m_noSpellRing.Show();
            }
        }
    }
}
