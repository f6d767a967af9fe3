/*
 * One row in the perk list. SetPerk stores the perk, its index and its unlocked flag, then
 * redraws. Populate shows either the unlocked or the locked layout and fills in the name and full
 * description, plus the spell icon when unlocked or the required level when locked. SetViewed
 * toggles the new badge on its own.
 */
using MelriLor.UI;
using UnityEngine;
using UnityEngine.UI;

public class PlayerLevelPerkListItem : MonoBehaviour
{
    [System.Serializable]
    struct Layout
    {
        [SerializeField] public GameObject m_root;
        [SerializeField] public Text m_nameText;
        [SerializeField] public SmartText m_descriptionText;
        [SerializeField] public Text m_unlockInfoText;
        [SerializeField] public Image m_perkIcon;
    }

    [SerializeField] Layout m_unlockedLayout;
    [SerializeField] Layout m_lockedLayout;
    [SerializeField] GameObject m_newBadge;

    int m_perkIndex;
    PlayerLevelInfo m_perk;
    bool m_unlocked;

    public PlayerLevelInfo Perk => m_perk;

    public void SetPerk(int perkIndex, PlayerLevelInfo perk, bool unlocked)
    {
        m_perkIndex = perkIndex;
        m_perk = perk;
        m_unlocked = unlocked;
        Populate();
    }

    public void SetViewed(bool viewed)
    {
        // The badge shows only when the perk hasn't been viewed.
        m_newBadge.SetVisible(!viewed);
    }

    void OnDisable()
    {
    }

    public void Populate()
    {
        // Layout is a struct, so this is a copy. Its fields still reference the same scene
        // objects, so writing through it updates them.
        Layout layout = m_unlocked ? m_unlockedLayout : m_lockedLayout;

        m_unlockedLayout.m_root.SetActive(m_unlocked);
        m_lockedLayout.m_root.SetActive(!m_unlocked);

        // A perk with no spell definition only switches layouts and leaves the texts as they were.
        if (m_perk.Spell.Definition != null)
        {
            layout.m_nameText.SetLocalisedText(LocalisationStrings.GetPerkName(m_perkIndex));
            layout.m_descriptionText.SetText(LocalisationStrings.GetFullPerkDescription(m_perk, m_perkIndex, m_perk.Spell.Definition, -1d, 2, 0));

            if (m_unlocked)
            {
                layout.m_perkIcon.sprite = ManagerCollection.Get<SpellVisualsManager>().GetSpellIcon(m_perk.Spell.Definition.ID);
            }
            else
            {
                layout.m_unlockInfoText.SetLocalisedText("PVP_HUB_REACH_LEVEL", m_perk.RequiredLevel);
            }
        }
    }
}
