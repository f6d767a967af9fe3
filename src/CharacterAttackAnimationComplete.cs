using UnityEngine;

/// <summary>
/// Fires on leaving the attack state, so the character hears that the attack finished only after
/// the transition out completes.
/// </summary>
public class CharacterAttackAnimationComplete : StateMachineBehaviour 
{
    // OnStateExit is called when a transition ends and the state machine finishes evaluating this state
    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // The animator is on the child transform; it's parent is the CharacterAnimator

		CharacterAnimator ca = animator.transform.parent.GetComponent<CharacterAnimator>();
		// Animators not under a CharacterAnimator are skipped without error.
		if (ca != null)
		{
			ca.OnAttackCompleted();
		}
    }
}
