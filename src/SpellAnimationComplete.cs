/*
 * Animator state behaviour that, when a state exits, finds the SpellVisual on the animator's
 * parent object and reports the animation finished, which destroys that visual.
 */
using UnityEngine;

public class SpellAnimationComplete : StateMachineBehaviour
{
    #region Overridden Methods
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        SpellVisual spellVisual = animator.transform.parent.GetComponent<SpellVisual>();
        if (spellVisual != null)
        {
            spellVisual.OnSpellAnimationFinished();
        }
    }
    #endregion
}
