/*
 * Passes when being in the player's own dungeon matches the flag, so false passes while
 * IsInOwnDungeon is false.
 */
using UnityEngine;

public class InOwnDungeonCondition : TutorialCondition
{
    bool m_ownDungeon = true;

    public InOwnDungeonCondition(bool ownDungeon)
    {
        m_ownDungeon = ownDungeon;
    }

    public override bool IsConditionMet()
    {
        return EnvironmentManager.IsInOwnDungeon == m_ownDungeon;
    }
}
