using MelriLor.Core.Storage;

/// <summary>
/// Contract defining the public methods all spell implementations must provide for consumers of the system.
/// </summary>
public interface ISpell
{
	/// <summary>
	/// The definition this instance is constructed from.
	/// </summary>
	SpellDefinition Definition { get; }

	/// <summary>
	/// Gets the remaining cooldown time.
	/// </summary>
	/// <value>The remaining cooldown.</value>
	double RemainingCooldown { get; }
	
	/// <summary>
	/// Gets the total cooldown time, including level bonuses.
	/// </summary>
	/// <value>The total cooldown.</value>
	double TotalCooldown { get; }

	/// <summary>
	/// These hooks notify the spell of events. A spell with nothing to do for an event can leave
	/// that hook empty.
	/// </summary>
	void WhenDamageReceived ();

	void WhenDied ();

	void WhenHealed ();

	/// <summary>
	/// OnAttack passes the target being attacked, while WhenAttacked passes the attacker instead.
	/// </summary>
	void OnAttack (ISpellTarget target);

	void WhenAttacked (ISpellTarget byTarget);

	void OnKilledEnemy ();


	/// <summary>
	/// This is separate from OnTap below, which the raid replay uses to signal a tap on the card
	/// itself.
	/// </summary>
	void OnTapDamage ();

	/// <summary>
	/// Player has clicked on the spell to cast it, the spell needs to handle this by
	/// raising its signal.
	/// </summary>
	void PlayerCast();

	/// <summary>
	/// Trigger this power when a monster steps on a trap
	/// </summary>
	/// <param name="target">The target who has been affected by this trap</param>
	void OnTrap(ISpellTarget target);

	/// <summary>
	/// Used by raid replay system to signal that the spell card has been tapped
	/// </summary>
	void OnTap();

	/// <summary>
	/// Used by raid replay system each frame to update the timer
	/// </summary>
	void OnTimer();

	/// <summary>
	/// Recasts (e.g. for buffs with duration use this method to reapply the spell.
	/// </summary>
	void Recast ();

	/// <summary>
	/// Starts the cooldown that is reported through RemainingCooldown and TotalCooldown.
	/// </summary>
	void EnterCooldown();

	/// <summary>
	/// Adds the time sourced from replay or ongoing effect
	/// </summary>
	/// <param name="deltaTime">Delta time.</param>
	void AddTime(double deltaTime);
	
	/// <summary>
	/// Handles the in game time for this spell object
	/// </summary>
	/// <param name="deltaTime">Delta time.</param>
	void UpdateTime (double deltaTime);

	/// <summary>
	/// Returns the time left until all the effects of this spell has taken effect
	/// </summary>
	/// <returns>The time remaining.</returns>
	double EffectsTimeRemaining ();

	/// <summary>
	/// Gets the duration for this spell
	/// </summary>
	/// <returns>The duration.</returns>
	double Duration ();

	/// <summary>
	/// Returns true or false depending on whether there are still ongoing effects
	/// </summary>
	/// <returns><c>true</c>, if on ongoing effects was hased, <c>false</c> otherwise.</returns>
	bool HasOngoingEffects ();

	/// <summary>
	/// Stops all effects of this spell
	/// </summary>
	void StopAllEffects ();

	/// <summary>
	/// Recalculates our level multipliers to be applied in OngoingEffects that are created.
	/// </summary>
	void RecalculateLevelMultipliers();

	/// <summary>
	/// Determines if this object has ongoing attacks (if no, we can save the profile).
	/// </summary>
	/// <returns><c>true</c> if this instance can save the profile; otherwise, <c>false</c>.</returns>
	bool CanSaveProfile();

	/// <summary>
	/// Wasted effort? This object should not be responsible of managing its own state.
	/// </summary>
	/// <param name="dictionary">Dictionary.</param>
	void LoadProfile(DictionaryValue dictionary);

	/// <summary>
	/// Wasted effort? This object should not be responsible of managing its own state.
	/// </summary>
	/// <param name="dictionary">Dictionary.</param>
	void SaveProfile(DictionaryValue dictionary);
}
