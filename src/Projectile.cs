/*
 * Simulates one projectile as a four-state machine that Update advances each tick and that
 * Continue and OnAnimationComplete advance from outside. Spawn copies the attacker's room and
 * position and fixes the damage at firing time. InFlight moves the projectile toward the target
 * until it comes within m_size of it, and Continue in Impact deals that damage once. Setting
 * Health to 0 marks the projectile finished, which ProjectileManager checks to drop it.
 */
using System;
using UnityEngine;

public sealed class Projectile : Character
{
    public enum State
    {
        Launch,
        InFlight,
        Impact,
        Death,
    }

    public Action OnStateChanged;
    public Action OnStateUpdated;

    /// <summary>
    /// Seconds since the last state change or since damage was dealt; Launch, Impact and Death each
    /// time out once it exceeds 1.0.
    /// </summary>
    private double m_elapsedTime;
    private State m_currentState;
    private int m_projectileIndex;
    private Character m_attacker;
    private Character m_target;
    private DamageInfo m_damageInfo;
    private bool m_waitForWindUp;
    private bool m_damageDealt;
    private float m_size;
    /// <summary>
    /// When false, Continue(Impact) deals damage but leaves the projectile in Impact until that
    /// state's one-second timeout ends it.
    /// </summary>
    private bool m_destroyOnHit = true;

    public Projectile(CharacterManager manager, CharacterDefinition characterDefinition, int level, int projectileIndex)
     : base(manager, characterDefinition, level)
    {
        m_roomIndex = 0;
        
        m_projectileIndex = projectileIndex;

        SetState(State.Launch);
    }

    public override Teams Team
    {
        get
        {
            return m_attacker != null ? m_attacker.Team : Teams.Player;
        }
    }

    public State CurrentState
    {
        get
        {
            return m_currentState;
        }
    }

    public int ProjectileIndex
    {
        get
        {
            return m_projectileIndex;
        }
    }

   public Character Attacker
   {
       get { return m_attacker; }
   }

   public Character Target
   {
       get { return m_target; }
   }

   public override bool IsAllowedToCastSpells()
   {
       return false;
   }

   public override bool ShouldAutoCastCastableSpells()
   {
       return false;
   }

   public override void OnSpellCast(ISpell spell)
   {
   }

   public void Spawn(int environmentIndex, Character attacker, Character target )
    {
        m_elapsedTime = 0;
        m_environmentIndex = environmentIndex;
        m_roomIndex = attacker.RoomIndex;
        m_attacker = attacker;
        m_target = target;
        m_roomPosition = attacker.RoomPosition;

        // Damage is rolled once here, passed through the attacker's modifier and floored, so 12.9
        // becomes 12; DealDamage later uses this stored value.
        float modifiedDamage = GenerateRandomUnmodifiedAttackDamage();
        float attackerModifiedDamage = attacker.ModifyAttackDamage(modifiedDamage);

        int damage = Mathf.FloorToInt(attackerModifiedDamage);
        // Defender shots deal Defender damage, and all other shots deal Raider damage.
        m_damageInfo = new DamageInfo(damage, (attacker is Defender) ? DamageType.Defender : DamageType.Raider);
    }

    public void Update(double deltatime)
    {
        m_elapsedTime += deltatime;
        switch (m_currentState)
        {
            default:
                break;
            case State.Launch:
                {
                    Refresh();
                    if (m_elapsedTime > 1.0)
                    {
                        DKCLog.Warning("Projectile: Timed out waiting for launch animation to complete");
                        Continue(State.Launch);
                    }
                }
                break;

            case State.InFlight:
                {
                    // While a wind-up is pending the projectile stays put and this state has no
                    // timeout; OnAnimationComplete clears the flag.
                    if (m_waitForWindUp)
                    {
                        return;
                    }
                    MoveForward(deltatime);
                    // Mathf.Sign returns 1 for 0, so a target at the attacker's own position
                    // counts as lying in the positive direction.
                    float attackerDirection = Mathf.Sign(m_target.RoomPosition - m_attacker.RoomPosition);
                    // For an attacker at 0, a target at 10 and size 1, flight continues while the
                    // position is at most 9; flying from 10 toward 0, it continues while the
                    // position is at least 1.
                    bool targetIsNotYetImpacted = attackerDirection > 0 ? m_roomPosition <= m_target.RoomPosition - m_size : m_roomPosition >= m_target.RoomPosition + m_size;
                    if (targetIsNotYetImpacted)
                    {                    
                        Refresh();
                    }
                    else
                    {
                        SetState(State.Impact);
                    }
                }
                break;

            case State.Impact:
                {
                    m_roomPosition = m_target.RoomPosition;
                    Refresh();
                    if (m_elapsedTime > 1.0)
                    {
                        DKCLog.Warning("Projectile: Timed out force end");
                        // This timeout sets Death directly rather than through SetState, so
                        // OnStateChanged does not fire, and Health 0 ends the projectile at once.
                        m_currentState = State.Death;
                        Health = 0;
                    }
                }
                break;

            case State.Death:
                {
                    Refresh();
                    if (m_elapsedTime > 1.0)
                    {
                        DKCLog.Warning("Projectile: Timed out waiting for death animation to complete");
                        Continue(State.Death);
                    }
                }
                break;
        }
    }

    /// <summary>
    /// The expected-state check discards calls meant for a state already left, such as a late
    /// launch callback after the timeout has already moved the projectile into flight.
    /// </summary>
    public void Continue(State expectedCurrentState)
    {
        if (m_currentState == expectedCurrentState)
        {
            switch (m_currentState)
            {
                default:
                    break;

                case State.Launch:
                    SetState(State.InFlight);
                    break;

                case State.Impact:
                    // With destroy-on-hit the state moves to Death before damage is dealt; without
                    // it the projectile stays in Impact and, since DealDamage resets the timer,
                    // ends one second later.
                    if (m_destroyOnHit)
                    {
                        SetState(State.Death);
                    }
                    if (!m_damageDealt)
                    {
                        DealDamage();
                    }
                    break;

                case State.Death:
                    Health = 0;
                    break;
            }
        }
    }

    private void SetState(State state)
    {
        State oldState = m_currentState;
        m_currentState = state;
        // Setting the same state again keeps the timer running and raises no event.
        if (oldState != state)
        {
            m_elapsedTime = 0;
            if (null != OnStateChanged)
            {
                OnStateChanged();
            }
        }
    }

    private void Refresh()
    {
        if (null != OnStateUpdated)
        {
            OnStateUpdated();
        }
    }

    private void MoveForward(double deltatime)
    {
        float projectileSpeedRoomUnits = DetermineProjectileSpeedInRoomUnits();
        float attackerDirection = Mathf.Sign(m_target.RoomPosition - m_attacker.RoomPosition);
        // The Max clamp keeps a step from reversing direction: at 5 room units per second and 0.1
        // seconds, a shot moving toward lower positions moves by -0.5.
        m_roomPosition += attackerDirection * Mathf.Max(0, (float)(projectileSpeedRoomUnits * deltatime));
    }

    /// <summary>
    /// Hits the target only while it is alive, then runs the attacker's OnAttack hooks, its
    /// OnKilledEnemy hooks if the hit was fatal, and the target's WhenAttacked hooks. The dealt
    /// flag is set even when nothing was hit, so Continue never retries.
    /// </summary>
    protected override void DealDamage()
    {
        Character target = m_target;
        if (target != null && target.IsAlive())
        {
            bool targetDied = target.Damage(m_damageInfo);

            m_attacker.ActiveSpell.OnAttack(target);
            m_attacker.PassiveSpell.OnAttack(target);

            if (targetDied)
            {
                m_attacker.ActiveSpell.OnKilledEnemy();
                m_attacker.PassiveSpell.OnKilledEnemy();
            }

            target.ActiveSpell.WhenAttacked(m_attacker);
            target.PassiveSpell.WhenAttacked(m_attacker);
        }

        m_damageDealt = true;
        m_elapsedTime = 0;
    }

    public void SetSize(float size)
    {
        m_size = size;
    }

    public void SetWindUp(bool waitForWindUp)
    {
        m_waitForWindUp = waitForWindUp;
    }

    public void SetDestroyOnHit(bool destroyOnHit)
    {
        m_destroyOnHit = destroyOnHit;
    }

    /// <summary>
    /// The first completion after SetWindUp(true) only releases the flight; any other completion
    /// sends the projectile to Death.
    /// </summary>
    public void OnAnimationComplete()
    {
        if (m_waitForWindUp == true)
        {
            m_waitForWindUp = false;
        }
        else
        {
            SetState(State.Death);
        }
    }

    public override string ToString()
    {
        return string.Format("PROJECTILE #{0}", ProjectileIndex);
    }
}
