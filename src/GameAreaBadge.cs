/*
 * Shows the game area's badge type and count on the sibling BadgeUI while the area is available,
 * and clears it with None and zero otherwise.
 */
using UnityEngine;

[RequireComponent(typeof(BadgeUI))]
public class GameAreaBadge : GameAreaComponent
{
    private BadgeUI m_badging;

    private void Awake()
    {
        m_badging = GetComponent<BadgeUI>();
    }

    protected override void UpdateGameArea(IGameAreaState state)
    {
        if (state.IsAvailable)
        {
            m_badging.SetBadge(state.BadgeType, state.BadgeCount);
        }
        else
        {
            m_badging.SetBadge(BadgeTypes.None, 0); //Turn off
        }
    }
}
