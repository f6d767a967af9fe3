/*
 * Moves a present character back and forth between the current environment's left and right patrol
 * points, pausing on timers, until its lifespan runs out or StartEscaping is called. After that it
 * flies straight on until its bounds leave the environment's visual bounds. ResetPresent has to
 * come before UpdateTime, because the speed stays zero until a state is assigned through
 * CurrentState. UpdateTime, called with elapsed seconds, advances the lifetime and the stop and
 * move timers, picks the state and moves the transform through MoveForward. Subclasses react
 * through OnIsFinished, GiveReward, PresentTapped, FlipSprite and the show and hide methods.
 */
using System;
using UnityEngine;

public abstract class BasePresent : MonoBehaviour
{
    /// <summary>
    /// Possible states a courier present can have
    /// </summary>
    public enum CourierState
    {
        Patrolling,
        Escaping,
        /// <summary>
        /// Set in UpdateTime by writing the field directly after OnIsFinished, so StateChanged does
        /// not run and the escape speed is kept.
        /// </summary>
        Gone
    }

    [SerializeField]
    protected Animator m_animator;
    [SerializeField]
    protected GameObject[] m_spriteObjects;
    [SerializeField]
    protected CharacterBounds m_characterBounds;
    [SerializeField]
    protected AudioProducer m_soundController;
    [SerializeField]
    protected Transform m_characterContainer;

    /// <summary>
    /// StateChanged uses this instead of m_escapeSpeed when the present was tapped before escaping
    /// began; values are units per second along each axis.
    /// </summary>
    [SerializeField]
    private Vector2 m_tappedEscapeSpeed = new Vector2(200.0f, 0.0f);
    [SerializeField]
    private Vector2 m_escapeSpeed = new Vector2(200.0f, 0.0f);
    [SerializeField]
    private Vector2 m_moveSpeed = new Vector2(100.0f, 0.0f);
    /// <summary>
    /// The min and max percents scale the time needed to cross the whole patrol span;
    /// RecalculateMoveTimes draws each move duration between them.
    /// </summary>
    [Range(0.0f, 1.0f)]
    [SerializeField]
    private float m_minMoveTimePercent = 0.3f;
    [SerializeField]
    [Range(0.0f, 1.0f)]
    private float m_maxMoveTimePercent = 0.7f;

    private float m_moveTimeMin = 0.5f;
    private float m_moveTimeMax = 5f;

    #region Internal Variables

    protected PresentDefinition m_definition;
    public virtual bool IsFinished { get { return m_currentState == CourierState.Gone; } }
    protected CourierState m_currentState = CourierState.Patrolling;
    /// <summary>
    /// Tracks if the present is currently moving left
    /// </summary>
    public bool IsMovingLeft { get { return m_isMovingLeft; } }
    /// <summary>
    /// Tracks if we've given out the reward for this present yet
    /// </summary>
    protected bool m_rewardGiven = false;
    /// <summary>
    /// Has the present been tapped?
    /// 
    /// Used to increase escape speed, etc.
    /// </summary>
    protected bool m_tapped = false;
    /// <summary>
    /// Is the present stopped?
    /// 
    /// Dictates local movement of the present
    /// </summary>
    public bool IsStopped { get { return m_isStopped; } }

    /// <summary>
    /// Units per second, read by MoveForward; it stays zero until CurrentState is assigned through
    /// its setter.
    /// </summary>
    private Vector2 m_currentSpeed;

    /// <summary>
    /// How long should this present last on screen?
    /// </summary>
    private double m_lifeSpan = 60.0;
    /// <summary>
    /// How long have we been alive?
    /// </summary>
    private double m_currentLifeTime = 0.0;

    private bool m_isMovingLeft = false;
    private int m_environmentIndex;

    public PresentDefinition Definition { get { return m_definition; } }

    /// <summary>
    /// Only one of the stop and move timers runs at a time, because UpdateTime zeroes the other on
    /// every call.
    /// </summary>
    private double m_currentStopTime;
    private double m_currentMoveTime;
    private double m_targetStopTime;
    private double m_targetMoveTime;
    private bool m_isStopped;

    public CharacterBounds CharacterBounds { get { return m_characterBounds; } }
    public CourierState CurrentState
    {
        get
        {
            return m_currentState;
        }

        protected set
        {
            m_currentState = value;
            StateChanged();
        }
    }

    public AudioProducer SoundController { get { return m_soundController; } }

    public int EnvironmentIndex { get { return m_environmentIndex; } }

    public bool RewardGiven { get { return m_rewardGiven; } }
    public bool Tapped { get { return m_tapped; } }
    #endregion

    #region Interface
    public virtual void Initialize(PresentDefinition definition)
    {
        m_definition = definition;
    }

    public virtual void ResetPresent(double lifeSpan, int environmentIndex, bool startsOnLeft, bool forceMove)
    {
        m_lifeSpan = lifeSpan;
        m_environmentIndex = environmentIndex;

        CurrentState = CourierState.Patrolling;
        m_currentLifeTime = 0.0;
        m_currentStopTime = 0.0;
        m_isStopped = false;

        m_rewardGiven = false;
        m_tapped = false;
        // Starting on the left means heading right: startsOnLeft true leaves m_isMovingLeft false
        // and a positive x scale.
        m_isMovingLeft = !startsOnLeft;
        FlipSprite();
        m_soundController.StopAllSounds();

        // Runs after m_currentLifeTime is zeroed, because the stop target is the lifespan minus
        // the current lifetime.
        RecalculateMoveTimes(forceMove);
    }

    /// <summary>
    /// Restarts the lifespan count without recalculating the move and stop targets, so escaping is
    /// put off by up to a full lifespan.
    /// </summary>
    public void ResetLifeTime()
    {
        m_currentLifeTime = 0.0;
    }

    public virtual void UpdateTime(double deltaTime)
    {
        // Example: with a 60 second lifespan, once 60 seconds have accumulated the next call
        // switches a patrolling present to Escaping; a present that is already escaping is left as
        // it is.
        if (m_currentLifeTime < m_lifeSpan)
        {
            m_currentLifeTime += deltaTime;
        }
        else if(CurrentState == CourierState.Patrolling)
        {
            if(m_animator != null)
            {
                m_animator.SetBool("Escaping", true);
            }

            CurrentState = CourierState.Escaping;
        }

        if(IsStopped)
        {
            m_currentStopTime += deltaTime;
            m_currentMoveTime = 0.0;
        }
        else
        {
            m_currentMoveTime += deltaTime;
            m_currentStopTime = 0.0;
        }
        
        if(CurrentState == CourierState.Escaping)
        {
            Bounds visualBounds = EnvironmentManager.EnvironmentPresent.VisualBounds.GetBounds();
            Bounds boundsToCheck = CharacterBounds.GetBounds();

            // Stretch the present's bounds over the depth of the visual bounds so only the horizontal and vertical overlap counts
            boundsToCheck.SetMinMax(new Vector3(boundsToCheck.min.x, boundsToCheck.min.y, visualBounds.min.z), new Vector3(boundsToCheck.max.x, boundsToCheck.max.y, visualBounds.max.z));
            
            // Once the present has fully left the visible area it is finished
            if (!visualBounds.Intersects(boundsToCheck) && !visualBounds.Contains(boundsToCheck.min) && !visualBounds.Contains(boundsToCheck.max))
            {
                // OnIsFinished runs while the state is still Escaping. The state is then written
                // to the field, which skips StateChanged, whose switch has no Gone case.
                OnIsFinished();
                m_currentState = CourierState.Gone;
            }
            // Movement still applies on the frame the present becomes Gone.
            MoveForward(deltaTime);
        }
        else if(CurrentState == CourierState.Patrolling)
        {
            if (IsMovingLeft)
            {
                // Only the edge ahead is checked, so right after a turn a present that is still
                // past that edge walks back inside instead of turning again.
                if (m_characterContainer.position.x < EnvironmentManager.EnvironmentPresent.LeftPatrolLocation.position.x)
                {
                    m_isMovingLeft = !m_isMovingLeft;
                    FlipSprite();
                }
            }
            else
            {
                if (m_characterContainer.position.x > EnvironmentManager.EnvironmentPresent.RightPatrolLocation.position.x)
                {
                    m_isMovingLeft = !m_isMovingLeft;
                    FlipSprite();
                }
            }

            // ShouldMove can toggle the stopped flag and the Hover animation while it decides.
            if (ShouldMove())
            {
                MoveForward(deltaTime);
            }
        }
    }

    /// <summary>
    /// Taking the absolute x first makes the result depend only on the direction, so repeated calls
    /// do not keep inverting the sprite.
    /// </summary>
    protected virtual void FlipSprite()
    {
        Vector3 newScale = new Vector3(Mathf.Abs(transform.localScale.x), transform.localScale.y, transform.localScale.z);
        if (m_isMovingLeft)
        {
            newScale.x *= -1f;
        }
        transform.localScale = newScale;
    }
    #endregion

    #region Behaviors Scale With Lifetime
    /// <summary>
    /// Alternates moving and hovering. Example: with a 2 second move target the present moves for 2
    /// seconds, then hovers until the stop target is reached. Right after ResetPresent that target
    /// is the whole lifespan, so with 60 seconds the hover outlasts the remaining life and escaping
    /// starts first.
    /// </summary>
    protected virtual bool ShouldMove()
    {
        // If you are stopped and haven't stopped for long enough, don't move
        if (IsStopped && m_currentStopTime < m_targetStopTime)
        {
            return false;
        }

        // If you have stopped long enough, start moving
        if(IsStopped && m_currentStopTime >= m_targetStopTime)
        {
            m_isStopped = false;
            if(m_animator != null)
            {
                m_animator.SetBool("Hover", false);
            }
            return true;
        }

        // If you haven't moved long enough, keep moving
        if(!IsStopped && m_currentMoveTime < m_targetMoveTime)
        {
            return true;
        }

        // If you have moved long enough, start stopping
        if (!IsStopped && m_currentMoveTime >= m_targetMoveTime)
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
    /// Example: patrol points 400 units apart at speed 100 take 4 seconds to cross, so with
    /// percents 0.3 and 0.7 the move target is drawn from 1.2 to 2.8 seconds. Both timers restart
    /// from zero.
    /// </summary>
    protected virtual void RecalculateMoveTimes(bool forceMove = false)
    {
        m_currentStopTime = 0.0;
        m_currentMoveTime = 0.0;

        EnvironmentPresent env = EnvironmentManager.EnvironmentPresent;
        float maxDistance = env.RightPatrolLocation.position.x - env.LeftPatrolLocation.position.x;
        float maxMoveTime = maxDistance / m_moveSpeed.magnitude;
        Debug.Log("maxMoveTime " + maxMoveTime);
        m_moveTimeMin = maxMoveTime * m_minMoveTimePercent;
        m_moveTimeMax = maxMoveTime * m_maxMoveTimePercent;

        m_targetMoveTime = UnityEngine.Random.Range(m_moveTimeMin, m_moveTimeMax);
        m_targetStopTime = m_lifeSpan - m_currentLifeTime;

        if (forceMove)
        {
            // Makes the next ShouldMove call treat the present as moving.
            m_isStopped = false;
        }

        Debug.LogFormat("Target move time: {0}, Target stop time: {1}, Lifetime: {2}", m_targetMoveTime, m_targetStopTime, m_lifeSpan);
    }
    #endregion

    #region Player Interaction
    public virtual void HidePresent()
    {
        for(int i = 0; i < m_spriteObjects.Length; ++i)
        {
            m_spriteObjects[i].Hide();
        }
        // The character bounds component is disabled along with the sprites, and audio is muted
        // rather than stopped.
        m_characterBounds.enabled = false;
        m_soundController.Mute();
    }

    public virtual void ShowPresent()
    {
        for (int i = 0; i < m_spriteObjects.Length; ++i)
        {
            m_spriteObjects[i].Show();
        }
        // A tapped present keeps its bounds disabled, as PresentTapped left them.
        m_characterBounds.enabled = !m_tapped;
        m_soundController.UnMute();
    }

    public void ToggleVisiblity(bool show)
    {
        if(show)
        {
            ShowPresent();
        }
        else
        {
            HidePresent();
        }
    }

    #region Moving
    /// <summary>
    /// Example: a speed of (200, 0) over 0.02 seconds moves 4 units, leftward when m_isMovingLeft;
    /// the y component is never mirrored.
    /// </summary>
    private void MoveForward(double deltaTime)
    {
        Vector2 movement = m_currentSpeed * (float)deltaTime;
        if (m_isMovingLeft)
        {
            movement.x *= -1f;
        }
        transform.position = transform.position + new Vector3(movement.x, movement.y, 0.0f);
    }
    #endregion

    /// <summary>
    /// Only records that the reward was given.
    /// </summary>
    public virtual void GiveReward()
    {
        m_rewardGiven = true;
    }

    #region Interface
    /// <summary>
    /// Called when the present tracker notices this present is gone
    /// </summary>
    public abstract void OnIsFinished();
    #endregion



    /// <summary>
    /// Updates the current speed to match the current state
    /// </summary>
    public void StateChanged()
    {
        switch(CurrentState)
        {
            case CourierState.Patrolling:
                m_currentSpeed = m_moveSpeed;
                break;
            case CourierState.Escaping:
                // m_tapped is read when escaping is entered, and calling StartEscaping again after
                // a tap reapplies this choice.
                if (m_tapped)
                {
                    m_currentSpeed = m_tappedEscapeSpeed;
                }
                else
                {
                    m_currentSpeed = m_escapeSpeed;
                }
                break;
            default:
                DKCLog.Warning("Unknown state for CourierPresent '" + CurrentState + "'");
                break;
        }
    }

    /// <summary>
    /// May be called while already escaping; it reruns StateChanged, and sets Scared only when
    /// asked and an animator is assigned.
    /// </summary>
    public void StartEscaping(bool isScared = false)
    {
        CurrentState = CourierState.Escaping;
        if(isScared && m_animator != null)
        {
            m_animator.SetBool("Scared", true);
        }

    }

    /// <summary>
    /// Marks the present tapped and disables its bounds, without changing its state or speed.
    /// </summary>
    public virtual void PresentTapped()
    {
        m_tapped = true;
        m_characterBounds.enabled = false;
    }

    #endregion
}
