/*
 * Drives one pet along a horizontal line through a small state machine, called once per tick
 * through UpdateTime. While patrolling, the pet walks between the environment's left and right
 * patrol points and looks for a stopped present in its own environment. Once it has one, it chases
 * and then attacks the present. The Buff, Return and animation-finished callbacks move it through
 * buffing, escaping, returning, eating and back to patrolling. Every state change goes through the
 * CurrentState and CurrentAnimState setters. These re-derive the movement speed and push
 * Idle/Walk/Run bools or one-shot triggers to the Animator.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

public class BasePet : MonoBehaviour
{
    [SerializeField]
    protected Animator m_animator;

    /// <summary>
    /// Animator parameter names shared by every pet; AnimStateChanged sets these bools and
    /// triggers.
    /// </summary>
    private static string m_idleState = "Idle";
    private static string m_walkState = "Walk";
    private static string m_runState = "Run";
    private static string m_buffState = "Buff";
    private static string m_attackState = "Attack";
    private static string m_chompState = "Chomp";

    /// <summary>
    /// Per-second velocity picked by StateChanged from the move, chase or jump speeds, or zero;
    /// MoveForward scales it by the tick length and mirrors x when facing left.
    /// </summary>
    private Vector2 m_currentSpeed;

    private bool m_isMovingLeft;

    /// <summary>
    /// Stop/move timers used only by ShouldMove to alternate between hovering and moving.
    /// </summary>
    private double m_currentStopTime;
    private double m_currentMoveTime;

    private double m_targetStopTime;
    private double m_targetMoveTime;

    [SerializeField]
    private Vector2 m_moveSpeed = new Vector2(100.0f, 0.0f);

    [SerializeField]
    private Vector2 m_chaseSpeed = new Vector2(90.0f, 0.0f);

    [SerializeField]
    private Vector2 m_jumpSpeed = new Vector2(250.0f, 0.0f);

    [SerializeField]
    private Vector2 m_minMaxPatrolInterval = new Vector2(3.0f, 10.0f);

    [SerializeField]
    private float m_interactDistance = 130f;

    [SerializeField]
    private float m_interactTime = 0.5f;

    private bool m_isStopped;

    public enum PetAnimState
    {
        Idling,
        Walking,
        Running,
        Attacking,
        Chomping,
        Buffing,
        Turning
    }

    public enum PetState
    {
        Idle,
        Patrolling,
        Chasing,
        Attacking,
        Buffing,
        Escaping,
        Returning,
        Win,
        Lose
    }

    public bool IsMovingLeft
    {
        get
        {
            return m_isMovingLeft;
        }
    }

    public bool IsStopped
    {
        get
        {
            return m_isStopped;
        }
    }

    /// <summary>
    /// Assigning this field directly skips StateChanged, so speed and animation would keep the old
    /// state's values; go through CurrentState instead.
    /// </summary>
    public PetState m_currentState = PetState.Patrolling;

    public PetState CurrentState
    {
        get
        {
            return m_currentState;
        }
        // Every assignment, even to the same state, re-runs StateChanged, which resets the speed
        // and may re-fire an Animator trigger.
        protected set
        {
            m_currentState = value;
            StateChanged();
        }
    }

    /// <summary>
    /// Like m_currentState, writing this field directly does not update the Animator; use
    /// CurrentAnimState.
    /// </summary>
    public PetAnimState m_currentAnimState = PetAnimState.Walking;

    public PetAnimState CurrentAnimState
    {
        get
        {
            return m_currentAnimState;
        }
        protected set
        {
            m_currentAnimState = value;
            AnimStateChanged();
        }
    }

    // Targets
    private List<BasePresent> m_allPresents;
    /// <summary>
    /// Present being chased or attacked; cleared after the attack lands or while a raid is running,
    /// so the next patrol tick searches again.
    /// </summary>
    private BasePresent m_currentTarget;

    // Definition
    private PetDefinition m_definition;

    public PetDefinition Definition
    {
        get
        {
            return m_definition;
        }
    }

    // Visual definition
    private PetVisualDefinition m_visualDefinition;

    // Other flags
    private bool isJumping;

    private PVPAttackRaidManager pvpAttackMgr;

    /// <summary>
    /// Resets the pet to walking right on patrol and caches the present list, definition and raid
    /// manager. FindTarget and UpdateTime depend on these, so call this before the first
    /// UpdateTime.
    /// </summary>
    public void Initialise(PetDefinition definition, PetVisualDefinition visualDefinition)
    {
        m_isMovingLeft = false;

        isJumping = false;

        // StateChanged writes m_animator.speed for Patrolling, so the serialized Animator must
        // already be assigned here.
        CurrentState = PetState.Patrolling;
        CurrentAnimState = PetAnimState.Walking;

        m_allPresents = ManagerCollection.Get<PresentManager>().AllPresents;

        m_definition = definition;
        m_visualDefinition = visualDefinition;

        pvpAttackMgr = ManagerCollection.Get<PVPAttackRaidManager>();
    }

    /// <summary>
    /// Re-applies the current state and animation each time the object is enabled, so the
    /// Animator's parameters and speed match the fields again.
    /// </summary>
    private void OnEnable()
    {
        StateChanged();
        AnimStateChanged();
    }

    /// <summary>
    /// Advances the pet by one tick in whichever state it is in. Nothing moves while a popup or
    /// section is open, while the object is inactive, or during a raid.
    /// </summary>
    public void UpdateTime(double deltaTime)
    {
        if (ManagerCollection.Get<SceneTransitionManager>().CurrentPopupOrSectionType != PopupType.None)
        {
            return;
        }

        // Since we are stopping the gameplay, nothing moves.
        // Prevent it from constantly trying to find monsters
        if (!gameObject.activeSelf)
        {
            return;
        }

        // if the player is raiding, the monster doesn't move.
        if (pvpAttackMgr != null && pvpAttackMgr.IsRaiding())
        {
            // During a raid the pet drops its target and is held in Patrolling every tick without
            // moving.
            m_currentTarget = null;
            CurrentState = PetState.Patrolling;
            return;
        }

        // Escaping has no end condition here; the pet keeps running toward the escape point until
        // another call changes its state.
        if (CurrentState == PetState.Escaping)
        {
            ChaseTarget(deltaTime, EnvironmentManager.EnvironmentPresent.PetEscapeLocation);
        }
        else if (CurrentState == PetState.Returning)
        {
            // ChaseTarget reports true whenever the pet moved this tick, and that result alone
            // switches the pet back to patrolling.
            bool chaseReturn = ChaseTarget(deltaTime, EnvironmentManager.EnvironmentPresent.LeftPatrolLocation);

            if (chaseReturn)
            {
                CurrentState = PetState.Patrolling;
            }
        }
        else if (CurrentState == PetState.Attacking)
        {
            // Forward motion at jump speed only happens while the attack animation is active.
            // After OnJumpFinished the state becomes Idle, so this branch stops.
            if (CurrentAnimState == PetAnimState.Attacking)
            {
                MoveForward(deltaTime);
            }
        }
        else if (CurrentState == PetState.Chasing)
        {
            // Expects m_currentTarget to be set; Chasing is only entered from the patrol branch
            // after a target was found.
            ChaseTarget(deltaTime, m_currentTarget.transform);

            DKCLog.Warning("Distance = " + Mathf.Abs(m_currentTarget.transform.position.x - transform.position.x));

            // Only horizontal distance counts. With the default 130, a target at x 500 and a pet
            // at x 380 give 120, so the attack begins and the attack sound plays once.
            if (Mathf.Abs(m_currentTarget.transform.position.x - transform.position.x) <= m_interactDistance)
            {
                if (m_visualDefinition != null)
                {
                    ManagerCollection.Get<SoundManager>().PlaySoundType(m_visualDefinition.AttackSound);
                }

                CurrentState = PetState.Attacking;
            }
        }
        else if (CurrentState == PetState.Patrolling)
        {
            // Searches only when there is no target. The pet keeps walking its patrol this tick
            // even if it switches to Chasing below.
            if (m_currentTarget == null)
            {
                FindTarget();
            }

            if (m_currentTarget != null && m_currentTarget.IsStopped)
            {
                CurrentState = PetState.Chasing;
            }

            // Reverses direction once the pet has passed the left bound while heading left, or the
            // right bound while heading right, and mirrors the sprite to match.
            if (IsMovingLeft)
            {
                if (transform.position.x < EnvironmentManager.EnvironmentPresent.LeftPatrolLocation.position.x)
                {
                    m_isMovingLeft = !m_isMovingLeft;
                    Flip();
                }
            }
            else if (!IsMovingLeft)
            {
                if (transform.position.x > EnvironmentManager.EnvironmentPresent.RightPatrolLocation.position.x)
                {
                    m_isMovingLeft = !m_isMovingLeft;
                    Flip();
                }
            }

            // Guards the assignment so the Animator bools are not re-sent every tick.
            if (CurrentAnimState != PetAnimState.Walking)
            {
                CurrentAnimState = PetAnimState.Walking;
            }

            MoveForward(deltaTime);
        }
    }

    /// <summary>
    /// Moves along the velocity for this tick. With a chase speed of (90, 0) and deltaTime 0.5, the
    /// pet moves 45 units, toward negative x when facing left.
    /// </summary>
    private void MoveForward(double deltaTime)
    {
        Vector2 travelDirection = m_currentSpeed * (float)deltaTime;

        if (m_isMovingLeft)
        {
            travelDirection.x *= -1.0f;
        }

        transform.position += new Vector3(travelDirection.x, travelDirection.y, 0.0f);
    }

    /// <summary>
    /// Sets the sign of the x scale from the facing direction: the absolute value when facing
    /// right, negated when facing left. For example, a scale x of -2 while facing right becomes 2.
    /// </summary>
    private void Flip()
    {
        Vector3 newScale = new Vector3(Mathf.Abs(transform.localScale.x), transform.localScale.y, transform.localScale.z);

        if (m_isMovingLeft)
        {
            newScale.x *= -1.0f;
        }

        transform.localScale = newScale;
    }

    /// <summary>
    /// Returns whether the pet should move while it alternates stop and move periods. When a timer
    /// reaches its target it flips m_isStopped and sets the Animator's "Hover" bool to the new
    /// stopped value.
    /// </summary>
    protected virtual bool ShouldMove()
    {
        if (IsStopped && m_currentStopTime < m_targetStopTime)
        {
            return false;
        }
        else if (IsStopped && m_currentStopTime >= m_targetStopTime)
        {
            m_isStopped = false;

            if (m_animator != null)
            {
                m_animator.SetBool("Hover", false);
            }

            return true;
        }
        else if (!IsStopped && m_currentMoveTime < m_targetMoveTime)
        {
            return true;
        }
        else if (!IsStopped && m_currentMoveTime >= m_targetMoveTime)
        {
            m_isStopped = true;

            if (m_animator != null)
            {
                m_animator.SetBool("Hover", true);
            }

            return false;
        }

        return false;
    }

    /// <summary>
    /// Picks the first present in list order that is non-null, not an IVIPresent, not escaping or
    /// gone, and in the pet's environment. If none matches, the target stays null.
    /// </summary>
    private void FindTarget()
    {
        for (int i = 0; i < m_allPresents.Count; i++)
        {
            BasePresent present = m_allPresents[i];

            if (present == null)
            {
                continue;
            }

            if (present is IVIPresent)
            {
                continue;
            }

            if (present.CurrentState == BasePresent.CourierState.Escaping)
            {
                continue;
            }

            if (present.CurrentState == BasePresent.CourierState.Gone)
            {
                continue;
            }

            // Also requires the pet's environment to be the one currently shown, so pets in other
            // environments never pick a target.
            if ((int)Definition.Environment == present.EnvironmentIndex && (int)Definition.Environment == EnvironmentManager.CurrentEnvironmentIndex)
            {
                m_currentTarget = present;
                break;
            }
        }
    }

    /// <summary>
    /// Turns to face the target's x, moves one tick toward it and switches to the running
    /// animation. Returns true when it moved, and false when the x positions are equal or the
    /// target is null.
    /// </summary>
    private bool ChaseTarget(double deltaTime, Transform target)
    {
        bool chasingFinished = true;

        if (target == null)
        {
            DKCLog.Warning("BasePet: No target to chase!");
            return false;
        }

        if (target.transform.position.x > transform.position.x)
        {
            if (IsMovingLeft)
            {
                m_isMovingLeft = !m_isMovingLeft;
                Flip();
            }

            MoveForward(deltaTime);
        }
        else if (target.transform.position.x < transform.position.x)
        {
            if (!IsMovingLeft)
            {
                m_isMovingLeft = !m_isMovingLeft;
                Flip();
            }

            MoveForward(deltaTime);
        }
        else
        {
            // At exactly equal x the pet does not move and the result is false, though the running
            // animation is still set.
            chasingFinished = false;
        }

        if (CurrentAnimState != PetAnimState.Running)
        {
            CurrentAnimState = PetAnimState.Running;
        }

        return chasingFinished;
    }

    /// <summary>
    /// Stops the pet in place (Buffing has zero speed), triggers the buff animation and plays the
    /// spell sound. OnBuffAnimFinished then sends it escaping.
    /// </summary>
    public void Buff()
    {
        CurrentState = PetState.Buffing;
        CurrentAnimState = PetAnimState.Buffing;

        if (m_visualDefinition != null)
        {
            ManagerCollection.Get<SoundManager>().PlaySoundType(m_visualDefinition.SpellSound);
        }
    }

    /// <summary>
    /// Sends the pet running back to the left patrol point at chase speed; UpdateTime resumes
    /// patrolling from there.
    /// </summary>
    public void Return()
    {
        CurrentState = PetState.Returning;
        CurrentAnimState = PetAnimState.Running;
    }

    /// <summary>
    /// Maps each state to its movement speed. Patrolling, Idle and Buffing also reset the Animator
    /// playback speed, and Attacking starts the attack animation.
    /// </summary>
    public void StateChanged()
    {
        switch (CurrentState)
        {
            case PetState.Patrolling:
                m_currentSpeed = m_moveSpeed;
                m_animator.speed = 1.0f;
                break;
            // Setting CurrentAnimState here fires the Attack trigger, so entering Attacking always
            // starts the jump animation.
            case PetState.Attacking:
                m_currentSpeed = m_jumpSpeed;
                CurrentAnimState = PetAnimState.Attacking;
                break;
            case PetState.Chasing:
            case PetState.Escaping:
            case PetState.Returning:
                m_currentSpeed = m_chaseSpeed;
                break;
            case PetState.Idle:
            case PetState.Buffing:
                m_currentSpeed = Vector2.zero;
                m_animator.speed = 1.0f;
                break;
            default:
                DKCLog.Warning("Unsupported PetState: " + CurrentState);
                break;
        }
    }

    /// <summary>
    /// Keeps the Idle, Walk and Run bools mutually exclusive. One-shot states clear all three and
    /// fire their trigger instead, and nothing is sent when no Animator is assigned.
    /// </summary>
    private void AnimStateChanged()
    {
        if (m_animator == null)
        {
            return;
        }

        switch (CurrentAnimState)
        {
            case PetAnimState.Idling:
                m_animator.SetBool(m_idleState, true);
                m_animator.SetBool(m_walkState, false);
                m_animator.SetBool(m_runState, false);
                break;
            case PetAnimState.Walking:
                m_animator.SetBool(m_idleState, false);
                m_animator.SetBool(m_walkState, true);
                m_animator.SetBool(m_runState, false);
                break;
            case PetAnimState.Running:
                m_animator.SetBool(m_idleState, false);
                m_animator.SetBool(m_walkState, false);
                m_animator.SetBool(m_runState, true);
                break;
            // Buffing, Attacking and Chomping use triggers, so each assignment plays the animation
            // once.
            case PetAnimState.Buffing:
                m_animator.SetBool(m_idleState, false);
                m_animator.SetBool(m_walkState, false);
                m_animator.SetBool(m_runState, false);
                m_animator.SetTrigger(m_buffState);
                break;
            case PetAnimState.Attacking:
                m_animator.SetBool(m_idleState, false);
                m_animator.SetBool(m_walkState, false);
                m_animator.SetBool(m_runState, false);
                m_animator.SetTrigger(m_attackState);
                break;
            case PetAnimState.Chomping:
                m_animator.SetBool(m_idleState, false);
                m_animator.SetBool(m_walkState, false);
                m_animator.SetBool(m_runState, false);
                m_animator.SetTrigger(m_chompState);
                break;
            // Turning has no case and falls through to this warning.
            default:
                DKCLog.Warning("Unsupported animation for PetState: " + CurrentAnimState);
                break;
        }
    }

    /// <summary>
    /// Ends the buff by switching to Escaping, which runs the pet toward the environment's escape
    /// location at chase speed.
    /// </summary>
    public void OnBuffAnimFinished()
    {
        CurrentState = PetState.Escaping;
        CurrentAnimState = PetAnimState.Running;
    }

    /// <summary>
    /// Ends the attack: taps the current target, if any, and clears it. The pet then stands idle
    /// with the chomp animation and plays the attack-finish sound. OnChompFinished resumes
    /// patrolling.
    /// </summary>
    public void OnJumpFinished()
    {
        DKCLog.Warning("Jump finished");
        if (m_currentTarget != null)
        {
            m_currentTarget.PresentTapped();
        }
        m_currentTarget = null;

        CurrentState = PetState.Idle;
        CurrentAnimState = PetAnimState.Chomping;

        if (m_visualDefinition != null)
        {
            ManagerCollection.Get<SoundManager>().PlaySoundType(m_visualDefinition.AttackFinishSound);
        }
    }

    /// <summary>
    /// Returns the pet to walking patrol at move speed after the chomp. With no target, the next
    /// tick searches again.
    /// </summary>
    public void OnChompFinished()
    {
        DKCLog.Warning("Chomp finished");
        CurrentState = PetState.Patrolling;
        CurrentAnimState = PetAnimState.Walking;
    }
}
