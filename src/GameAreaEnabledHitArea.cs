/*
 * Enables the sibling HitArea only while its game area is available, and disables it otherwise.
 */
using UnityEngine;

[RequireComponent(typeof(HitArea))]
public class GameAreaEnabledHitArea : GameAreaComponent
{
    private HitArea m_hitArea;

    private void Awake()
    {
        m_hitArea = GetComponent<HitArea>();
    }

    protected override void UpdateGameArea(IGameAreaState state)
    {
        m_hitArea.enabled = state.IsAvailable;
    }
}
