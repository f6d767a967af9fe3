/*
 * Matchmaking animation wrapper: the animation-complete callback sets IsComplete, which nothing
 * here resets, and SetSpeed scales the Animator's playback rate.
 */
using UnityEngine;

public class PVPMatchmakingAnim : MonoBehaviour, IAnimationStateCompleteListener
{
    public bool IsComplete { get { return m_isComplete; } }

    [SerializeField]
    private Animator m_animator;

    private bool m_isComplete = false;

    public void OnAnimationComplete(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        m_isComplete = true;
    }

    public void SetSpeed(float speed)
    {
        m_animator.speed = speed;
    }
}
