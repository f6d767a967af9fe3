/*
 * Shows one Raider in a raid scene and keeps it in step with that raider. It follows the raider's
 * state, updates, health, attacks, damage and spawn through event handlers. Each state change sets
 * the animation, the parent floor locator and the position. State updates move the character
 * between the floor's start and end locators. Initialise must run before any handler does any
 * work, and it calls three handlers once to set the starting view.
 */
using UnityEngine;

public sealed class RaidAttacker : RaidCharacter
{
    public Raider Raider { get { return m_attacker; } }
    private Raider m_attacker;

    /// <summary>
    /// OnEnable can call OnStateChanged before Initialise, and this flag makes that call do
    /// nothing.
    /// </summary>
    private bool m_isInitialised = false;

    private RaiderUI m_ui;

    public void Initialise(Raider attacker, RaidingParty party)
    {
        m_isInitialised = true;
        m_character = attacker;

        m_attacker = attacker;
        InitialiseVisualsFromDefinition(attacker.Definition.ID, SpawnFacingDirection.Left, CharacterType.Character);
        InitialiseCallbacks();

        m_ui = EnvironmentManager.RaiderUIManager.AttachUI(this);
        // The health bar starts hidden; OnHealthChanged below decides whether to show it.
        m_ui.Health.Hide();

        m_attacker.OnStateChanged += OnStateChanged;
        m_attacker.OnStateUpdated += OnStateUpdated;
        m_attacker.HealthChanged += OnHealthChanged;

        m_attacker.Attack += OnAttack;
        m_attacker.DealDamageTarget += OnDealDamage;
        m_attacker.OnSpawn += OnSpawn;
        ManagerCollection.Get<FactionsManager>().RaiderBuffs += RaiderBuffs;

        // Runs the handlers once so that the view matches the raider's current state before any
        // event arrives.
        OnStateChanged();
        OnStateUpdated();
        OnHealthChanged();
    }



    private void OnDestroy()
    {
        EnvironmentManager.RaiderUIManager.DetachUI(m_ui, this);
        ClearCallbacks();

        m_attacker.OnStateChanged -= OnStateChanged;
        m_attacker.OnStateUpdated -= OnStateUpdated;
        m_attacker.HealthChanged -= OnHealthChanged;
        m_attacker.Attack -= OnAttack;
        m_attacker.DealDamageTarget -= OnDealDamage;
        // The OnSpawn handler is not removed here.
        ManagerCollection.Get<FactionsManager>().RaiderBuffs -= RaiderBuffs;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Applies the current state again when the object is enabled.
        OnStateChanged();
    }

    public override bool ShouldShow(int environmentIndex)
    {
        // The raider is shown only in its own environment, and only while its state comes before
        // ReachedEnd in the State enum.
        return environmentIndex == m_attacker.Environment.Index && m_attacker.CurrentState < Raider.State.ReachedEnd;
    }

    private void OnStateChanged()
    {
        if (!m_isInitialised)
        {
            return;
        }

        if (m_attacker.CurrentState != Raider.State.Stunned)
        {
            // Undoes the stun pose whenever the new state is not Stunned.
            m_visualComponents.Animator.RestoreAfterStun();
        }

        switch (m_attacker.CurrentState)
        {
            case Raider.State.WaitingForSpawn:
                {
                    IFloor currentFloor = GetCurrentFloor();
                    // The character is placed under the current floor's attacker locator, with its
                    // scale reset, so that it can be positioned between that floor's start and end
                    // locators.
                    transform.SetParent(currentFloor.RaidLocators.AttackerLocator, false);
                    transform.localScale = Vector3.one;

                    Vector3 start = currentFloor.RaidLocators.StartLocator.localPosition;
                    Vector3 end = currentFloor.RaidLocators.EndLocator.localPosition;
                    transform.localPosition = DetermineStartPosition(start, end);
                }
                break;
            case Raider.State.EnteringEnvironment:
                m_visualComponents.Animator.Walk();

                {
                    IFloor currentFloor = GetCurrentFloor();
                    transform.SetParent(currentFloor.RaidLocators.AttackerLocator, false);
                    transform.localScale = Vector3.one;

                    UpdatePositionForCurrentState();
                }
                break;
            case Raider.State.MovingThroughRoom:
                m_visualComponents.Animator.Walk();

                {
                    IFloor currentFloor = GetCurrentFloor();
                    transform.SetParent(currentFloor.RaidLocators.AttackerLocator, false);
                    transform.localScale = Vector3.one;

                    UpdatePositionForCurrentState();
                }
                break;
            case Raider.State.Stunned:
                m_visualComponents.Animator.Stun();

                UpdatePositionForCurrentState();
                break;
            case Raider.State.Attacking:
                m_visualComponents.Animator.Idle();
                break;
            case Raider.State.SpecialAttack:
                // Taking damage in the special attack state animation can cause a skipped state (i.e. SpecialAttack -> Die)
                // This + the clip not having an animation event cause us to stay in the SpecialAttack state
                // So we have this check in here
                if (m_character.IsAlive())
                {
                    m_visualComponents.Animator.Special();
                }
                break;
            case Raider.State.KnockBack:
                m_visualComponents.Animator.Walk();

                UpdatePositionForCurrentState();
                break;
            case Raider.State.ChangingRoom:
                m_visualComponents.Animator.Walk();
                break;
            case Raider.State.ReachedEnd:
                m_visualComponents.SetVisible(false);
                break;
            case Raider.State.Dead:
                m_visualComponents.Animator.Death();
                break;
            case Raider.State.Victory:
                m_visualComponents.Animator.Victory();
                {
                    IFloor currentFloor = GetCurrentFloor();
                    transform.SetParent(currentFloor.RaidLocators.AttackerLocator, false);
                    transform.localScale = Vector3.one;

                    UpdatePositionForCurrentState();
                }
                break;
        }
    }

    private void OnStateUpdated()
    {
        UpdatePositionForCurrentState();

        // When the animator has left the SpecialAttack clip while the raider is still in that
        // state, the raider is told the special attack is complete.
        if (m_attacker.CurrentState == Raider.State.SpecialAttack && !m_visualComponents.Animator.IsCurrentState("SpecialAttack"))
        {
            m_attacker.OnSpecialAttackComplete();
        }
    }

    private void UpdatePositionForCurrentState()
    {
        switch (m_attacker.CurrentState)
        {
            case Raider.State.EnteringEnvironment:
            case Raider.State.MovingThroughRoom:
            case Raider.State.Attacking:
            case Raider.State.KnockBack:
            case Raider.State.Dead:
                {
                    IFloor currentFloor = GetCurrentFloor();
                    Vector3 start = currentFloor.RaidLocators.StartLocator.localPosition;
                    Vector3 end = currentFloor.RaidLocators.EndLocator.localPosition;

                    // For these states, the character moves to a point between the floor's start
                    // and end locators.
                    MoveToWorldPositionBetween(start, end);
                }
                break;
            case Raider.State.Victory:
                {
                    IFloor currentFloor = GetCurrentFloor();
                    Vector3 start = currentFloor.RaidLocators.StartLocator.localPosition;

                    float targetZPosition = 0f;
                    // In victory, the end depth comes from ranged raider locator 1, or 0 when that
                    // locator is missing.
                    Transform targetLocator = currentFloor.RaidLocators.GetRaiderLocator(Range.Ranged, 1);
                    if (targetLocator != null)
                    {
                        targetZPosition = targetLocator.localPosition.z;
                    }

                    Vector3 end = currentFloor.RaidLocators.EndLocator.localPosition;
                    end.z = targetZPosition;

                    MoveToWorldPositionBetween(start, end);
                }
                break;
            case Raider.State.ChangingRoom:
                {
                    IFloor currentFloor = GetCurrentFloor();
                    Vector3 start = currentFloor.RaidLocators.StartLocator.localPosition;
                    Vector3 end = currentFloor.RaidLocators.EndLocator.localPosition;

                    // A room change puts the character back at its start position.
                    transform.localPosition = DetermineStartPosition(start, end);
                }
                break;
        }
    }

    private void OnAttack()
    {
        m_visualComponents.Animator.Attack();
        m_soundController.PlayAttackSound();
    }

    private void OnDealDamage()
    {
        // The hit sound is played only when a sound controller is present; otherwise a warning is
        // logged.
        if (m_soundController)
        {
            m_soundController.PlayHitSound();
        }
        else
        {
            DKCLog.Warning("No SoundController found for " + name);
        }
    }

    protected override void OnHurt(DamageInfo damageInfo)
    {
        base.OnHurt(damageInfo);
        // Damage numbers appear only when this raider is visible in the current environment.
        if (ShouldShow(EnvironmentManager.CurrentEnvironmentIndex))
        {
            DisplayDamageNumbers(damageInfo);
        }
    }

    public void SetHealthShowStatus(bool hasIntentToShow)
    {
        float health = m_attacker.HealthRatio;
        // The bar is shown only for partial health. Example: a ratio of 1.0 or 0 hides it, and 0.4
        // shows it.
        bool canDisplayBasedOnHealth = health > 0 && health < 1;
        if (hasIntentToShow && canDisplayBasedOnHealth)
        {
            m_ui.Health.Show();
        }
        else
        {
            m_ui.Health.Hide();
        }
    }

    private void OnHealthChanged()
    {
        m_ui.Health.SetValue(m_attacker.HealthRatio);
        SetHealthShowStatus(ShouldShow(EnvironmentManager.CurrentEnvironmentIndex));
    }

    protected override void SetSortingOffset()
    {
        // Sprite draw order follows the integer value of the raider's attack range.
        m_visualComponents.SpriteOffsetter.OrderOverride = (int)m_attacker.Definition.AttackRange;
    }

    public override string ToString()
    {
        return string.Format("ATK #{0}", m_attacker.RaidPartyIndex);
    }

    public void OnSpawn()
    {
        m_soundController.PlayEnterSound();
    }

    private void RaiderBuffs(Faction faction, float modifier)
    {
        // A faction buff changes damage only for raiders of that faction.
        if (m_attacker.FactionAffiliation == faction)
        {
            m_attacker.ModifyDmgMultiplier(modifier);
        }
    }
}
