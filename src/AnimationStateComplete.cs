using UnityEngine;

/// <summary>
/// Calls OnAnimationComplete once per state entry on the nearest IAnimationStateCompleteListener on
/// the animator or a parent.
/// </summary>
public class AnimationStateComplete : StateMachineBehaviour
{
    bool m_hasFired;

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        m_hasFired = false;
    }

    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Only fire once.
        if (m_hasFired)
            return;

        // Wait until the end of the transition.
        // This is normalized, so greater-than-equal-to 1f means 100% (end) of the transition.
        if (stateInfo.normalizedTime < 1f)
            return;

        IAnimationStateCompleteListener listener = GetListenerInParent(animator);

        if (listener != null)
        {
            listener.OnAnimationComplete(animator, stateInfo, layerIndex);
            // Set only when a listener was found, so the call is retried on later updates or on
            // exit until one exists.
            m_hasFired = true;
        }
    }

    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Technically this may not be necessary.
        // OnStateUpdate() may get called one final time before
        // OnStateExit() is called, in which case the event will
        // already have fired. Usually. If performance issues appear,
        // verify whether or not this is actually necessary.
        if (m_hasFired)
            return;

        IAnimationStateCompleteListener listener = GetListenerInParent(animator);

        if (listener != null)
        {
            listener.OnAnimationComplete(animator, stateInfo, layerIndex);
            m_hasFired = true;
        }
    }

    IAnimationStateCompleteListener GetListenerInParent(Animator animator)
    {
        IAnimationStateCompleteListener listener = animator.GetComponent<IAnimationStateCompleteListener>();

        if (listener != null)
            return listener;

        // Walks up to the root; the first listener found wins.
        for (Transform parent = animator.transform.parent; parent != null; parent = parent.parent)
        {
            listener = parent.GetComponent<IAnimationStateCompleteListener>();

            if (listener != null)
                break;
        }

        return listener;
    }
}
