/*
 * Plays a two-stage animation that hides the switch to a different environment. A public call
 * activates the object and fires an animator trigger. When the animator reports that a first-stage
 * state has finished, the environment index steps forward or back, wrapping at the generator group
 * count. When a second-stage state finishes, the object turns itself off again. A flag rejects new
 * requests from the moment a trigger fires until the next completion callback.
 */
using Clicker.Core;
using System;
using UnityEngine;

public class EnvironmentTransitionAnimator : SingletonInstance<EnvironmentTransitionAnimator>, IAnimationStateCompleteListener
{
    public bool IsTransitioning { get { return m_isTransitioning; } }

    public Action OnTransitioning;

    // Handed in in scene.
    [SerializeField]
    private Animator m_animator = null;

    private bool m_isTransitioning = false;

    void Awake()
    {
        // Registers the shared instance before deactivating, so callers can still reach it while
        // it is hidden.
        s_instance = this;
        gameObject.SetActive(false);
    }

    public void TransitionLeft()
    {
        Transition(Direction.Left);
    }

    public void TransitionRight()
    {
        Transition(Direction.Right);
    }

    private void Transition(Direction direction)
    {
        // If we are already transitioning, do nothing.
        if (m_isTransitioning)
        {
            return;
        }

        gameObject.SetActive(true);

        // Trigger names are crossed: a left transition fires "Right01" and a right transition
        // fires "Left01".
        m_animator.SetTrigger(direction == Direction.Left ? "Right01" : "Left01");
        m_isTransitioning = true;
    }

    public void OnAnimationComplete(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        CurrencyGeneratorManager currencyGeneratorManager = ManagerCollection.Get<CurrencyGeneratorManager>();

        // Illusion complete, change environment
        if (stateInfo.IsName("Left01"))
        {
            // Moves one index forward with wraparound; with 5 groups, index 4 becomes 0.
            int newEnvironmentIndex = (EnvironmentManager.CurrentEnvironmentIndex + 1) % currencyGeneratorManager.MaxGeneratorGroups;
            EnvironmentManager.Instance.ChangeEnvironment(newEnvironmentIndex);
        }
        else if (stateInfo.IsName("Right01"))
        {
            // Adding the count before the modulo keeps the result non-negative; with 5 groups,
            // index 0 becomes (0 - 1 + 5) % 5 = 4.
            int newEnvironmentIndex = (EnvironmentManager.CurrentEnvironmentIndex - 1 + currencyGeneratorManager.MaxGeneratorGroups) % currencyGeneratorManager.MaxGeneratorGroups;
            EnvironmentManager.Instance.ChangeEnvironment(newEnvironmentIndex);
        }
        // Switch complete, return to normal.
        else if (stateInfo.IsName("Left02") || stateInfo.IsName("Right02"))
        {
            gameObject.SetActive(false);
        }

        // Reached after any completed state, including first-stage ones, so a new transition is
        // accepted from that point on.
        m_isTransitioning = false;
    }

    private enum Direction
    {
        Left,
        Right
    }
}
