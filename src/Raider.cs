/*
 * Holds the model and per-tick state machine for one raiding character as it moves through an
 * environment's rooms toward the end. Position is a room index (-1 before entering) plus a room
 * position from 0 at entry to 1 at the exit. Update is driven with a time step. It first handles
 * revival, death and stun, then dispatches on m_currentState. Walking states move the raider
 * forward, claim an attack slot through the manager when a live defender is in the room, and
 * switch to Attacking on reaching the slot. When the next floor is locked, the raider stops in
 * ReachedEnd. Views follow OnStateChanged, which fires on transitions, and OnStateUpdated, which
 * fires on per-tick progress.
 */
using System;
using UnityEngine;

public sealed class Raider : Character
{
	public enum State
	{
		None,
		WaitingForSpawn,
		EnteringEnvironment,
		MovingThroughRoom,
		Stunned,
		Attacking,
		SpecialAttack,
		KnockBack,
		WaitingForAttack,
		ChangingRoom,
		ReachedEnd,
		Victory,
		Dead
	}

	private const float KNOCKBACK_SPEED = 1.2f;

	public Action OnSpawn;
	public Action OnStateChanged;
	public Action OnStateUpdated;
	public int SlotIndex;
	public Range SlotRangeBand;

	private double m_cooldownTimeElapsed;
	private double m_maxTime;
	private State m_previousState;
	private State m_currentState;
	private int m_raidPartyIndex;
	private float m_knockbackTargetPosition;
	private float m_knockbackMoveTime;
	private float m_currentKnockbackVelocity;
	private IRaidEnvironment m_environment;
	private bool m_doSpecial;

	public Raider(CharacterManager manager, CharacterDefinition characterDefinition, int level, int raiderIndex, IRaidEnvironment environment)
		: base(manager, characterDefinition, level)
	{
		m_roomIndex = -1;
		m_raidPartyIndex = raiderIndex;
		m_environment = environment;
		m_environmentIndex = environment.Index;
		SlotIndex = -1;
		HasStolenCurrency = false;

		// m_currentState starts as None, so this transition is recorded; no OnStateChanged
		// listener can exist yet.
		SetState(State.WaitingForSpawn);
	}

	public override Teams Team { get { return m_manager.InOwnDungeon ? Teams.Enemy : Teams.Player; } }
	public bool HasReachedAttackSlot { get { return m_currentState == State.Attacking; } }
	public bool HasStolenCurrency { get; set; }
	public State CurrentState { get { return m_currentState; } }
	public IRaidEnvironment Environment { get { return m_environment; } }
	public int RaidPartyIndex { get { return m_raidPartyIndex; } }

	public override bool IsAllowedToCastSpells()
	{
		return true;
	}

	public override bool ShouldAutoCastCastableSpells()
	{
		return Team == Teams.Player;
	}

	public override void OnSpellCast(ISpell spell)
	{
		// Only a cast of the active spell sets the flag; the walking states turn it into
		// SpecialAttack, and any state change clears it.
		if (spell == m_activeSpell)
		{
			m_doSpecial = true;
		}
	}

	/// <summary>
	/// Skips to the last floor in an unbroken run of unlocked floors. For example, from room 0 with
	/// floors 1 and 2 unlocked and floor 3 locked, the raider lands at room 2, position 0.
	/// </summary>
	public void JumpToBottom()
	{
		if (m_currentState != State.ReachedEnd && m_environment.FloorIsUnlocked(m_roomIndex + 1))
		{
			LeaveAttackSlot();

			while (m_environment.FloorIsUnlocked(m_roomIndex + 1))
			{
				m_roomIndex++;
			}

			m_roomPosition = 0f;
			SetState(State.MovingThroughRoom);
		}
	}

	public void Update(double deltaTime)
	{
		m_cooldownTimeElapsed += deltaTime;

		if (IsAlive())
		{
			// A raider found alive in Dead has been revived. It returns to EnteringEnvironment if
			// it never reached a room, otherwise to MovingThroughRoom.
			if (m_currentState == State.Dead)
			{
				if (m_roomIndex < 0)
				{
					SetState(State.EnteringEnvironment);
				}
				else
				{
					SetState(State.MovingThroughRoom);
				}
			}

			if (m_currentState != State.WaitingForSpawn)
			{
				m_activeSpell.OnTimer();
				m_passiveSpell.OnTimer();
			}
		}
		else if (m_currentState != State.Dead)
		{
			// The knockback is overridden by Dead straight after, but its target and timer stay
			// set, so the body still slides through the Dead case below.
			if (m_currentState == State.WaitingForSpawn)
			{
				DKCLog.Warning("Raider killed while waiting for spawn");
				KnockBackTo(0.2f);
			}

			LeaveAttackSlot();
			SetState(State.Dead);
		}

		bool stunned = DetermineIfStunned();
		// Stun is checked every tick. Setting Stunned while already stunned is a no-op, so
		// m_previousState still holds the state to resume.
		if (stunned)
		{
			SetState(State.Stunned);
		}

		switch (m_currentState)
		{
			case State.WaitingForSpawn:
				break;
			case State.EnteringEnvironment:
				// While an attack is in progress, walking states neither move nor re-evaluate.
				if (m_isAttacking)
				{
					break;
				}

				ResetAttack();
				MoveForward(deltaTime);
				UpdateEnteringEnvironment();

				if (m_doSpecial)
				{
					SetState(State.SpecialAttack);
				}
				break;
			case State.MovingThroughRoom:
				if (m_isAttacking)
				{
					break;
				}

				ResetAttack();
				MoveForward(deltaTime);
				UpdateMovingThroughRoom();

				if (m_doSpecial)
				{
					SetState(State.SpecialAttack);
				}
				break;
			case State.Stunned:
				if (!stunned)
				{
					SetState(m_previousState);
				}
				else
				{
					UpdateStunned();
				}
				break;
			case State.Attacking:
				UpdateAttacking();
				break;
			// A special attack only reports progress; it ends when OnSpecialAttackComplete
			// restores the previous state.
			case State.SpecialAttack: 
			    Refresh();
				break;
			case State.KnockBack:
				UpdateKnockBack(deltaTime);
				break;
			case State.WaitingForAttack:
				break;
			case State.ChangingRoom:
				UpdateChangingRoom();
				break;
			case State.Dead:
				UpdateKnockBack(deltaTime);
				break;
			case State.Victory:
				UpdateVictory(deltaTime);
				break;
			case State.ReachedEnd:
				break;
			case State.None:
				break;
		}
	}

	public void Spawn()
	{
		m_roomIndex = -1;
		// Elapsed time starts at the maximum so the first attack is not held back by cooldown.
		// Adding delta time to MaxValue leaves it at MaxValue rather than overflowing.
		m_cooldownTimeElapsed = double.MaxValue;

		if (IsAlive())
		{
			SetState(State.EnteringEnvironment);
			m_passiveSpell.EnterCooldown();
			m_activeSpell.EnterCooldown();
		}

		if (OnSpawn != null)
			OnSpawn();
	}

	public void OnSpecialAttackComplete()
	{
		if (m_currentState == State.SpecialAttack)
		{
			SetState(m_previousState);
		}
	}

	public void Victory(float victoryPosition)
	{
		m_targetPosition = victoryPosition;
		SetState(State.Victory);
	}

	protected override void DealDamage()
	{
		Defender defender = GetDefenderInCurrentRoom();
		if (defender != null)
		{
			// Ranged raiders hand damage to a projectile. Melee raiders roll, modify and floor
			// their damage here (12.7 becomes 12), then notify both sides' spells.
			if (m_definition.AttackRange >= Range.Ranged)
			{
				FireProjectile(defender);
			}
			else
			{
			    float unmodifiedDamage = GenerateRandomUnmodifiedAttackDamage();
                float finalDamage = ModifyAttackDamage(unmodifiedDamage);
			    int roundedDamage = Mathf.FloorToInt(finalDamage);

				bool killed = defender.Damage(new DamageInfo(roundedDamage, DamageType.Raider, FactionAffiliation));

				if (DealDamageTarget != null)
				{
					DealDamageTarget();
				}

				defender.ActiveSpell.WhenAttacked(this);
				defender.PassiveSpell.WhenAttacked(this);
				m_activeSpell.OnAttack(defender);
				m_passiveSpell.OnAttack(defender);

				if (killed)
				{
					m_activeSpell.OnKilledEnemy();
					m_passiveSpell.OnKilledEnemy();
				}
			}
		}
    }

	public override void Knockback(float pushInRoomUnits)
	{
		// The push is reduced by resistance. With resistance 0.25 and a push of 0.4, the raider
		// moves back 0.3. Max(0) stops a multiplier below zero from pulling the raider forward.
		float pushbackMultiplier = 1f - (m_definition.PushbackResistancePercentage);
		float knockback = Mathf.Max(0f, pushbackMultiplier * pushInRoomUnits);
		KnockBackTo(m_roomPosition - knockback);
	}

	public void KnockBackTo(float roomPosition)
	{
		// The target is clamped to the room, but the duration uses the unclamped distance. Moving
		// from 0.6 to 0.3 takes 0.3 / 1.2 = 0.25 s.
		m_knockbackTargetPosition = Mathf.Clamp01(roomPosition);

		float distance = Mathf.Abs(m_roomPosition - roomPosition);
		m_knockbackMoveTime = distance / KNOCKBACK_SPEED;

		SetState(State.KnockBack);
	}

	private void SetState(State state)
	{
		// Setting the current state again does nothing, so m_previousState is not overwritten.
		// Every real transition clears a pending special attack.
		if (m_currentState != state)
		{
			m_previousState = m_currentState;
			m_currentState = state;
			m_doSpecial = false;

			if (OnStateChanged != null)
				OnStateChanged();
		}
	}

	private void Refresh()
	{
		if (OnStateUpdated != null)
			OnStateUpdated();
	}

	public bool HasAttackSlot()
	{
		return SlotIndex != -1;
	}

	public bool CanAttackFromCurrentSlot()
	{
		// The raider can attack only from an assigned slot whose range band does not exceed its
		// current attack range band.
		bool canAttack = SlotIndex != -1 && (SlotRangeBand <= GetCurrentAttackRangeBand());
		return canAttack;
	}

	public void LeaveAttackSlot()
	{
		m_manager.VacateSlot(this);
		SlotIndex = -1;
		// Resets the band to the raider's own attack range, ready for the next slot assignment.
		SlotRangeBand = m_definition.AttackRange;
	}

	private void EnterAttackSlot()
	{
		// When the manager reports that this raider should move forward, it gives up its slot
		// first and then asks for a new one.
		if (m_manager.ShouldRaiderMoveForward(this))
		{
			LeaveAttackSlot();
		}

		if (SlotIndex == -1)
		{
			m_manager.AssignAttackerToSlot(this);
		}
	}

	protected override void OnKilled()
	{
		base.OnKilled();

		LeaveAttackSlot();
		ManagerCollection.Get<MissionManager>().Tracker.OnRaidAttackerKilled(this);
	}

	private void MoveForward(double deltatime)
	{
		float movement = DetermineModifiedMovementSpeedInRoomUnits();
		// Movement is clamped at zero, so a negative modified speed never walks the raider
		// backward.
		m_roomPosition += Mathf.Max(0f, (float)(movement * deltatime));
	}

	private void UpdateEnteringEnvironment()
	{
		if (m_currentState == State.EnteringEnvironment)
		{
			m_targetPosition = 1f;

			if (m_roomPosition < 1f)
			{
				Refresh();
			}
			else
			{
				// Reaching the end of the entry area goes through ChangingRoom, which moves
				// roomIndex from -1 to 0.
				SetState(State.ChangingRoom);
			}
		}
	}

	private void UpdateMovingThroughRoom()
	{
		Defender defender = GetDefenderInCurrentRoom();

		// With no live defender in the room, the raider walks to the exit. Otherwise it claims a
		// slot, walks to that slot's position, and switches to Attacking on arrival.
		if (defender == null || !defender.IsAlive())
		{
			m_targetPosition = 1f;

			if (m_roomPosition < 1f)
			{
				Refresh();
			}
			else
			{
				SetState(State.ChangingRoom);
			}
		}
		else
		{
			EnterAttackSlot();
			float nextPosition = DetermineAttackPosition();
			m_targetPosition = nextPosition;

			if (m_roomPosition < nextPosition)
			{
				Refresh();
			}
			else
			{
				SetState(State.Attacking);
			}
		}
	}

	private void UpdateStunned()
	{
		m_isAttacking = false;
		Refresh();
	}

	private void UpdateAttacking()
	{
		if (m_currentState == State.Attacking)
		{
			Defender defender = GetDefenderInCurrentRoom();

			if (defender == null || !defender.IsAlive())
			{
				SetState(State.MovingThroughRoom);
			}
			else
			{
				if (m_isAttacking)
				{
					return;
				}

				EnterAttackSlot();
				float nextPosition = DetermineAttackPosition();
				m_targetPosition = nextPosition;

				if (m_roomPosition < nextPosition)
				{
					// The slot position can move ahead of the raider after reassignment; the
					// raider then walks again instead of attacking from the wrong place.
					SetState(State.MovingThroughRoom);
				}
				else
				{
					m_roomPosition = nextPosition;
					Refresh();

					// The cooldown restarts whenever it is exceeded, even with no Attack listener.
					// m_isAttacking then blocks further steps until it is cleared.
					if (CanAttackFromCurrentSlot() && m_cooldownTimeElapsed > DetermineAttackCooldownTime())
					{
						m_cooldownTimeElapsed = 0d;
						if (Attack != null)
						{
							m_isAttacking = true;
							Attack();
						}
					}
				}
			}
		}
	}

	private void UpdateKnockBack(double deltatime)
	{
		m_knockbackMoveTime -= (float)deltatime;

		if (m_knockbackMoveTime > 0f)
		{
			float maxSpeed = float.PositiveInfinity;

			// The remaining time is used as the smoothing time with unlimited speed, so the slide
			// roughly finishes as the timer runs out.
			m_roomPosition = Mathf.SmoothDamp(m_roomPosition, m_knockbackTargetPosition, ref m_currentKnockbackVelocity, m_knockbackMoveTime, maxSpeed, (float)deltatime);
			DKCLog.Debug(string.Format("Knockback: {0}->{1} over {3}s({2}s) at {4}", m_roomPosition, m_knockbackTargetPosition, m_knockbackMoveTime, KNOCKBACK_SPEED, m_currentKnockbackVelocity));
		}
		else if (m_currentState != State.Dead)
		{
			m_roomPosition = m_knockbackTargetPosition;
			SetState(State.MovingThroughRoom);
			return;
		}

		Refresh();
	}

	private void UpdateVictory(double deltatime)
	{
		if (m_currentState == State.Victory)
		{
			float maxSpeed = 10f;

			// The victory walk only moves forward, at most 10 units per second, and reuses the
			// knockback velocity field.
			if (m_roomPosition < m_targetPosition)
			{
				m_roomPosition = Mathf.SmoothDamp(m_roomPosition, m_targetPosition, ref m_currentKnockbackVelocity, 1f, maxSpeed, (float)deltatime);
				Refresh();
			}
		}
	}

	private void UpdateChangingRoom()
	{
		if (m_currentState == State.ChangingRoom)
		{
			LeaveAttackSlot();

			// Each exit either enters the next unlocked floor at position 0 or, if that floor is
			// locked, ends the run in ReachedEnd.
			if (!m_environment.FloorIsUnlocked(m_roomIndex + 1))
			{
				CompleteAttack();
			}
			else
			{
				m_roomIndex++;
				m_roomPosition = 0f;
				SetState(State.MovingThroughRoom);
			}
		}
	}

	private float DetermineAttackPosition()
	{
		return m_manager.DetermineAttackSlotPosition(this);
	}

	private Defender GetDefenderInCurrentRoom()
	{
		Defender defender = ManagerCollection.Get<CharacterManager>().GetDefender(m_environment.Index, m_roomIndex);
		return defender;
	}

	private void CompleteAttack()
	{
		SetState(State.ReachedEnd);
	}

	public override string ToString()
	{
		return string.Format("Raider {0}", Definition.ID);
	}
}
