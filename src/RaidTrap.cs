
/// <summary>
/// Drives the scene object for one trap in a room. Initialise places it under the room's trap
/// locator, builds its visuals and UI, and subscribes to trap and raid-manager events. Trap events
/// for charges, recharge and special attacks update the health bar and switch the animator between
/// exhausted and idle. Raid events track the current raid and re-check whether the health bar
/// shows. ClearTrapCallbacks removes these subscriptions; it runs at the start of Initialise and in
/// OnDestroy.
/// </summary>
public sealed class RaidTrap : RaidCharacter
{
	/// <summary>
	/// Set by any raid start, and cleared only when that same raid ends; while it is non-null, a
	/// busy trap shows a disabled health bar.
	/// </summary>
	private Raid m_currentRaid;

	private RoomUI m_room;

	private TrapUI m_ui;

	private Trap m_trap;

	/// <summary>
	/// True from OnAttack until OnDealDamage, a stun or an unstun; while it is true,
	/// HandleSpecialAttack does not re-trigger the animation.
	/// </summary>
	private bool m_attacking;

	private RaidManager m_raidManager;

	/// <summary>
	/// Setup type captured in Initialise; ShouldShow hides the trap once the current setup type
	/// differs from it.
	/// </summary>
	private DefenseSetupType m_defenseSetupType;

	public Trap Trap => m_trap;

	public void Initialise(Trap trap, RoomUI room)
	{
		// Clearing old invokes and handlers first keeps a reused component from still reacting to
		// a previously bound trap.
		CancelInvoke();
		ClearTrapCallbacks();
		ClearCallbacks();
		base.transform.SetParent(room.RaidLocators.TrapLocator, false);
		base.transform.SetAsFirstSibling();
		base.transform.localPosition = UnityEngine.Vector3.zero;
		m_character = trap;
		m_trap = trap;
		m_room = room;
		CreateVisualFromTemplate(trap.Visuals.Template, RaidCharacter.SpawnFacingDirection.Right);
		InitialiseCallbacks();
		m_ui = EnvironmentManager.RaiderUIManager.AttachUI(this);
		m_ui.Health.SetState(TrapHealthUI.State.Hidden);
		m_trap.ChargesChanged += HandleChargesChanged;
		m_trap.RechargeProgress += HandleRechargeProgress;
		m_trap.SpecialAttack += HandleSpecialAttack;
		m_trap.AssignedStateChanged += AssignedStateChanged;
		m_defenseSetupType = ManagerCollection.Get<DefenseSetupManager>().SetupType;
		// In the player's own PvP defense setup, a cooling-down trap still idles instead of
		// looking exhausted.
		if (m_trap.IsCoolingDown() && m_defenseSetupType != DefenseSetupType.OwnPvPDefense)
		{
			m_visualComponents.Animator.Exhaust();
		}
		else
		{
			m_visualComponents.Animator.Idle();
		}
		m_raidManager = ManagerCollection.Get<RaidManager>();
		m_raidManager.OnRaidStarted += RaidStarted;
		m_raidManager.OnRaidEnded += RaidEnded;
		m_raidManager.OnRaidStatusUpdated += RaidStatusUpdated;
		// The locator position is converted to a logical room position for the defender side
		// (forRaider: false) and stored on the trap.
		float roomPosition = m_room.RaidLocators.GetLogicalPosition(room.RaidLocators.TrapLocator.localPosition, forRaider: false);
		m_trap.RoomPosition = roomPosition;
		// Runs the charge handler once so the charge display, bar visibility and animation match
		// the trap's state at binding time.
		HandleChargesChanged();
	}

	private void AssignedStateChanged()
	{
		// Raid status updates are subscribed when the trap becomes assigned and dropped when it is
		// unassigned.
		if (m_trap.IsAssigned())
		{
			m_raidManager.OnRaidStatusUpdated += RaidStatusUpdated;
		}
		else
		{
			m_raidManager.OnRaidStatusUpdated -= RaidStatusUpdated;
		}
	}

	private void RaidStarted(Raid raid)
	{
		m_currentRaid = raid;
	}

	private void RaidEnded(Raid raid)
	{
		// End events for other raids are ignored, so the tracked raid is cleared only by its own
		// end.
		if (raid == m_currentRaid)
		{
			m_currentRaid = null;
			SetHealthShowStatus(ShouldShow(EnvironmentManager.CurrentEnvironmentIndex));
		}
	}

	private void RaidStatusUpdated(Raid raid)
	{
		if (raid == m_currentRaid)
		{
			SetHealthShowStatus(ShouldShow(EnvironmentManager.CurrentEnvironmentIndex));
		}
	}

	private void OnDestroy()
	{
		EnvironmentManager.RaiderUIManager.DetachUI(m_ui, this);
		ClearCallbacks();
		ClearTrapCallbacks();
	}

	private void ClearTrapCallbacks()
	{
		if (m_trap != null)
		{
			m_trap.ChargesChanged -= HandleChargesChanged;
			m_trap.RechargeProgress -= HandleRechargeProgress;
			m_trap.SpecialAttack -= HandleSpecialAttack;
			m_trap.AssignedStateChanged -= AssignedStateChanged;
		}
		if (m_raidManager != null)
		{
			m_raidManager.OnRaidStarted -= RaidStarted;
			m_raidManager.OnRaidEnded -= RaidEnded;
			m_raidManager.OnRaidStatusUpdated -= RaidStatusUpdated;
		}
	}

	public override bool ShouldShow(int environmentIndex)
	{
		// Visible only if the setup type is unchanged since Initialise and the given environment
		// is the trap's own.
		return m_defenseSetupType == ManagerCollection.Get<DefenseSetupManager>().SetupType && environmentIndex == m_trap.EnvironmentIndex;
	}

	public void SetHealthShowStatus(bool hasIntentToShow)
	{
		DefenseSetupType setupType = ManagerCollection.Get<DefenseSetupManager>().SetupType;
		// Hidden in own PvP defense, without intent to show, or with zero max charges; otherwise
		// disabled if a raid is running and the trap is busy, else normal.
		if (setupType != DefenseSetupType.OwnPvPDefense && hasIntentToShow && m_trap.MaxCharges > 0)
		{
			if (m_currentRaid != null && m_trap.IsBusy())
			{
				m_ui.Health.SetState(TrapHealthUI.State.Disabled);
			}
			else
			{
				m_ui.Health.SetState(TrapHealthUI.State.Normal);
			}
		}
		else
		{
			m_ui.Health.SetState(TrapHealthUI.State.Hidden);
		}
	}

	private void HandleChargesChanged()
	{
		// The room's defender UI is refreshed only while the player views this trap's environment.
		if (m_room != null && EnvironmentManager.CurrentEnvironmentIndex == m_trap.EnvironmentIndex)
		{
			m_room.PurchasedState.DefenderUI.Refresh();
		}
		m_ui.Health.SetCharges(m_trap.Charges, m_trap.MaxCharges);
		SetHealthShowStatus(ShouldShow(EnvironmentManager.CurrentEnvironmentIndex));
		DefenseSetupType setupType = ManagerCollection.Get<DefenseSetupManager>().SetupType;
		if (m_trap.IsCoolingDown() && setupType != DefenseSetupType.OwnPvPDefense)
		{
			m_visualComponents.Animator.Exhaust();
		}
		else
		{
			m_visualComponents.Animator.Idle();
		}
	}

	private void HandleRechargeProgress()
	{
		m_ui.Health.SetRechargeCooldown(m_trap.CalculateRechargeAmount());
	}

	private void OnAttack()
	{
		m_attacking = true;
		m_visualComponents.Animator.Idle();
		m_visualComponents.Animator.Trigger();
		if (m_soundController != null)
		{
			m_soundController.PlayAttackSound();
		}
		else
		{
			DKCLog.Warning("RaidTrap does not have a SoundController " + base.name);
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
			DKCLog.Warning("No SoundController found for " + base.name);
		}
	}

	private void HandleSpecialAttack()
	{
		if (!m_attacking)
		{
			m_visualComponents.Animator.Trigger();
			if (m_soundController != null)
			{
				m_soundController.PlayAttackSound();
			}
			else
			{
				DKCLog.Warning("RaidTrap does not have a SoundController " + base.name);
			}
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
		m_visualComponents.Animator.RestoreAfterStun();
		// Returns to idle only if the character is still alive after the stun.
		if (m_character.IsAlive())
		{
			m_visualComponents.Animator.Idle();
		}
	}

	public override string ToString()
	{
		return string.Empty;
	}

	protected override void SetSortingOffset()
	{
		if (m_visualComponents.SpriteOffsetter != null)
		{
			// The order override is set only when the visuals have a sprite offsetter.
			m_visualComponents.SpriteOffsetter.OrderOverride = 3;
		}
	}

	protected override void OnHurt(DamageInfo damageInfo)
	{
		base.OnHurt(damageInfo);
		// Damage numbers appear only while the trap is visible in the current environment.
		if (ShouldShow(EnvironmentManager.CurrentEnvironmentIndex))
		{
			DisplayDamageNumbers(damageInfo);
		}
	}

	private void HandleEnterVictory()
	{
		m_visualComponents.Animator.Victory();
	}

	private void HandleExitVictory()
	{
		m_visualComponents.Animator.Idle();
	}
}
