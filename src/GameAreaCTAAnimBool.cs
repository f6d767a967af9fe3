/*
 * Copies a game area's CTA flag into the animator bool named by m_animParameter on each update.
 */
using UnityEngine;

public class GameAreaCTAAnimBool : GameAreaComponent
{
    [SerializeField]
    private Animator m_animator;

    [SerializeField]
    private string m_animParameter = string.Empty;

    protected override void UpdateGameArea(IGameAreaState state)
    {
        m_animator.SetBool(m_animParameter, state.IsCTA);
    }
}
