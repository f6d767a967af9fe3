/*
 * Feeds the perk scroll list. SetPlayerLevel must be called before rows are populated.
 * PopulateChild maps each row index to a perk in reverse order and marks a perk unlocked when its
 * required level is at or below the current level. It shows the new badge only for unlocked perks
 * that were above the last viewed level.
 */
using UnityEngine;

public class PlayerLevelPerkListPopulator : ScrollRectContentPopulator
{
    int m_viewedPlayerLevel;
    int m_currentPlayerLevel;
    int m_firstPerkIndex;

    public void SetPlayerLevel(int viewedLevel, int level, int firstPerkIndex)
    {
        m_viewedPlayerLevel = viewedLevel;
        m_currentPlayerLevel = level;
        m_firstPerkIndex = firstPerkIndex;
    }

    public override void PopulateChild(GameObject child, int index)
    {
        PlayerLevel playerLevel = ManagerCollection.Get<PlayerLevel>();
        PlayerLevelPerkListItem item = child.GetComponentInChildren<PlayerLevelPerkListItem>();

        // the list runs from the highest shown perk down to the first one
        index = m_firstPerkIndex - index;

        // For example, with firstPerkIndex 4, row 0 shows perk 4, row 4 shows perk 0, and row 5
        // maps to -1 and is skipped.
        if (item != null && index >= 0 && index < playerLevel.Perks.Count)
        {
            PlayerLevelInfo perk = playerLevel.Perks[index];
            bool unlocked = perk.RequiredLevel <= m_currentPlayerLevel;
            bool viewed = perk.RequiredLevel <= m_viewedPlayerLevel;

            item.SetPerk(index, perk, unlocked);
            // Locked perks pass viewed as true, so they never show the badge.
            item.SetViewed(viewed || !unlocked);
        }
    }
}
