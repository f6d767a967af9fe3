/*
 * Binds one Defender model to its on-screen character in a room during a raid, turning the model's
 * events into animations, sounds, health-bar updates and damage numbers. Initialise must be called
 * before any handler runs, because it sets the model, room and UI. It parents the object under the
 * room's defender locator, hooks the defender's events and the faction buff event, and sets the
 * opening pose. Re-initialising or destroying unhooks everything from the defender held at that
 * moment. m_victory is shared state: while it is set, health changes keep the victory pose instead
 * of returning to idle.
 */
using UnityEngine;

public sealed class RaidDefender : RaidCharacter
{
	private RoomUI m_room;
	private RaiderUI m_ui;
	private Defender m_defender;
	private bool m_victory;
	private bool m_attacking;

	public RaidDefender()
		: base()
	{		
	}

	public Defender Defender
	{
		get { return m_defender; }
	}

	public void Initialise(Defender defender, RoomUI room)
	{
		// Callbacks are cleared before m_defender is reassigned, so they are removed from the
		// previously bound defender; re-initialising with a new defender would otherwise leave the
		// old one driving this view.
		CancelInvoke();
		ClearDefenderCallbacks();
		ClearCallbacks();

		transform.SetParent(room.RaidLocators.DefenderLocator, false);
		transform.SetAsFirstSibling();
		transform.localPosition = Vector3.zero;
		m_character = defender;
		m_defender = defender;
		m_room = room;

		InitialiseVisualsFromDefinition(defender.Definition.ID, SpawnFacingDirection.Right, CharacterType.Character);
		InitialiseCallbacks();

		// The bar starts hidden; the OnHealthChanged call at the end of this method decides
		// whether to show it.
		m_ui = EnvironmentManager.RaiderUIManager.AttachUI(this);
		m_ui.Health.Hide();

		m_defender.DealDamageTarget += OnDealDamage;
		m_defender.HealthChanged += OnHealthChanged;
		m_defender.Attack += OnAttack;
		m_defender.EnterVictory += HandleEnterVictory;
		m_defender.ExitVictory += HandleExitVictory;
		m_defender.SpecialAttack += HandleSpecialAttack;
		m_defender.Stunned += HandleStunned;
		m_defender.UnStunned += HandleUnStunned;
		m_defender.Revived += Revived;

		// This subscription is removed in ClearDefenderCallbacks only when a defender is bound.
		ManagerCollection.Get<FactionsManager>().DefenderBuffs += DefenderBuffs;

		if (!m_defender.ShouldBeShownAsAlive())
		{
			m_visualComponents.Animator.Death();
		}
		else
		{
			m_visualComponents.Animator.Idle();
		}

		// Converts the locator's local position into the logical room coordinate and stores it on
		// the model, so combat code works in room units.
		float position = m_room.RaidLocators.GetLogicalPosition(room.RaidLocators.DefenderLocator.localPosition, false);
		m_defender.SetRoomPosition(position);
		OnHealthChanged();
	}

	private void OnDestroy()
	{
		EnvironmentManager.RaiderUIManager.DetachUI(m_ui, this);

		ClearCallbacks();
		ClearDefenderCallbacks();
	}

	private void ClearDefenderCallbacks()
	{
		if (m_defender != null)
		{
			m_defender.HealthChanged -= OnHealthChanged;
			m_defender.DealDamageTarget -= OnDealDamage;
			m_defender.Attack -= OnAttack;
			m_defender.EnterVictory -= HandleEnterVictory;
			m_defender.ExitVictory -= HandleExitVictory;
			m_defender.SpecialAttack -= HandleSpecialAttack;
			m_defender.Stunned -= HandleStunned;
			m_defender.UnStunned -= HandleUnStunned;
			m_defender.Revived -= Revived;

			ManagerCollection.Get<FactionsManager>().DefenderBuffs -= DefenderBuffs;
		}
	}

	public override bool ShouldShow(int environmentIndex)
	{
		return m_defender.GetActiveEnvironmentIndex() == environmentIndex;
	}

	/// <summary>
	/// The bar is shown only when it is wanted and the defender is partly hurt: a ratio of 0.5
	/// shows it, while 1.0 (full) or 0 (dead) hides it.
	/// </summary>
	public void SetHealthShowStatus(bool hasIntentToShow)
	{
		float healthRatio = m_character.HealthRatio;
		bool showHealth = healthRatio > 0f && healthRatio < 1f;

		if (hasIntentToShow && showHealth)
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
		// The room's defender panel is refreshed only while the defender's environment is the one
		// on screen.
		if (m_room != null && EnvironmentManager.CurrentEnvironmentIndex == m_defender.EnvironmentIndex)
		{
			m_room.PurchasedState.DefenderUI.Refresh();
		}

		m_ui.Health.SetValue(m_character.HealthRatio);

		SetHealthShowStatus(ShouldShow(EnvironmentManager.CurrentEnvironmentIndex));

		if (!m_defender.ShouldBeShownAsAlive())
		{
			m_visualComponents.Animator.Death();
		}
		else if (!m_victory)
		{
			m_visualComponents.Animator.Idle();
		}
	}

	private void OnAttack()
	{
		// Attack events that arrive while the previous "Attack" animation is still playing are
		// dropped, so a swing is never restarted partway.
		if (!m_visualComponents.Animator.IsComplete("Attack"))
		{
			return;
		}

		m_attacking = true;
		// Idle is set before Attack, so the attack animation starts from a known state.
		m_visualComponents.Animator.Idle();
		m_visualComponents.Animator.Attack();

		if (m_soundController != null)
		{
			m_soundController.PlayAttackSound();
		}
		else
		{
			DKCLog.Warning("RaidDefender does not have a SoundController " + name);
		}
	}

	private void OnDealDamage()
	{
		m_attacking = false;

		if (m_soundController)
		{
			m_soundController.PlayHitSound();
		}
		else
		{
			DKCLog.Warning("No SoundController found for " + name);
		}
	}

	private void HandleSpecialAttack()
	{
		// Only a living defender plays the special animation, but the sound plays either way.
		if (m_character.IsAlive())
		{
			m_visualComponents.Animator.Special();
		}

	    if (m_soundController)
		{
			m_soundController.PlaySpecialSound();
		}
	}

	private void HandleStunned()
	{
		m_attacking = false;
		m_visualComponents.Animator.Stun();
	}

	private void HandleUnStunned()
	{
		m_attacking = false;
		// The stun animation is undone first; only a living defender then goes back to idle.
		m_visualComponents.Animator.RestoreAfterStun();

		if (m_character.IsAlive())
		{
			m_visualComponents.Animator.Idle();
		}
	}

	public override string ToString()
	{
		return string.Format("DEF: {0}/{1}", m_defender.Health, m_defender.MaxHealth);
	}

	protected override void SetSortingOffset()
	{
		if (m_visualComponents.SpriteOffsetter != null)
		{
			// This fixed order override sets where the defender's sprites are drawn relative to
			// other sprites.
			m_visualComponents.SpriteOffsetter.OrderOverride = 3;
		}
	}

	protected override void OnHurt(DamageInfo damageInfo)
	{
		base.OnHurt(damageInfo);

		// Damage numbers appear only when the defender's environment is the one on screen.
		if (ShouldShow(EnvironmentManager.CurrentEnvironmentIndex))
		{
			DisplayDamageNumbers(damageInfo);
		}
	}

	private void HandleEnterVictory()
	{
		m_victory = true;
		m_visualComponents.Animator.Victory();
	}

	private void HandleExitVictory()
	{
		m_victory = false;
		m_visualComponents.Animator.Idle();
	}

	private void Revived()
	{
		m_visualComponents.Animator.Revive();
	}

	private void DefenderBuffs(Faction faction, float modifier)
	{
	    // A faction buff is broadcast to every defender, and only defenders of that faction apply
	    // the HP multiplier.
	    if (m_defender.FactionAffiliation == faction)
	    {
	        m_defender.ModifyHpMultiplier(modifier);
	    }
	}
}
