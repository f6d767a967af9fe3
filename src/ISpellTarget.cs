/// <summary>
/// Contract identifies the minimum requirements an object needs to fulfil for interaction with in-game spell cards.
/// </summary>
public interface ISpellTarget : ISpellCaster
{
	/// <summary>
	/// Queries the effect to add the given instance of an ongoing effect.
	/// </summary>
	/// <returns><c>true</c>, if effect was added, <c>false</c> otherwise.</returns>
	bool AddOngoingEffect(OngoingEffect effect);

	/// <summary>
	/// Clears any ongoing effect matching the given type.
	/// </summary>
	/// <param name="effect">Effect (by signature).</param>
	void ClearOngoingEffect(ulong effect);

	/// <summary>
	/// Queries ongoing effect list to determine if a particular ongoing effect is held.
	/// </summary>
	/// <returns><c>true</c>, if on going effect was hased, <c>false</c> otherwise.</returns>
	/// <param name="effectid">Identifier for the effect.</param>
	bool HasOngoingEffect (ulong effectId);

	/// <summary>
	/// Determines whether this instance is targetable.
	/// </summary>
	/// <returns><c>true</c> if this instance is targetable; otherwise, <c>false</c>.</returns>
	bool IsTargetable();

	/// <summary>
	/// Monster has been pushed away from the trap using a card.
	/// </summary>
	/// <param name="metersInRoom">Meters in room.</param>
	void Knockback (float pushInRoomUnits);

	/// <summary>
	/// Receives the attack strength from an attacker, returns result from absorption (if monster can block attacks)
	/// </summary>
	/// <returns>The attack.</returns>
	/// <param name="attackStrength">Attack strength.</param>
	bool Damage (DamageInfo damageInfo);

	/// <summary>
	/// Heal the target.
	/// </summary>
	/// <param name="restoreValue">Restore value.</param>
	void Heal (DamageInfo damageInfo);
}
