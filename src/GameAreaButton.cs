/*
 * Maps a game area's state onto the sibling DKCButton. Unavailable gives Disabled even when the
 * area is CTA, then CTA wins, otherwise Normal.
 */
using UnityEngine;

[RequireComponent(typeof(DKCButton))]
public class GameAreaButton : GameAreaComponent
{
    private DKCButton m_button;

    private void Awake()
    {
        m_button = GetComponent<DKCButton>();
    }

    protected override void UpdateGameArea(IGameAreaState state)
    {
        if (!state.IsAvailable)
        {
            m_button.SetState(DKCButton.ButtonStates.Disabled);
        }
        else if (state.IsCTA)
        {
            m_button.SetState(DKCButton.ButtonStates.CTA);
        }
        else
        {
            m_button.SetState(DKCButton.ButtonStates.Normal);
        }
    }
}
