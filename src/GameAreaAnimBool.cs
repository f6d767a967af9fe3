/*
 * Copies a game area's availability into the animator bool named by m_animFlag, inverted when
 * m_setIfAvailable is false.
 */
using UnityEngine;
using System;
using MelriLor;

public class GameAreaAnimBool : GameAreaComponent
{
    [SerializeField]
    private Animator m_animator;

    [SerializeField]
    private bool m_setIfAvailable = true;

    [SerializeField]
    private String m_animFlag = String.Empty;

	protected override void UpdateGameArea(IGameAreaState state)
    {
        bool flag = state.IsAvailable;

        if (!m_setIfAvailable)
        {
            flag = !flag;
        }
        
        m_animator.SetBool(m_animFlag, flag);
    }
}
