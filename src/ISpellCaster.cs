/// <summary>
/// Contract must be implemented by instances capable of casting a spell on their turn.
/// </summary>
public interface ISpellCaster : ISpellLocation
{
	/// <summary>
	/// Gets the team.
	/// </summary>
	/// <value>The team.</value>
	Teams Team { get; }

	/// <summary>
	/// Gets the level.
	/// </summary>
	/// <value>The level.</value>
	/// <remarks>Key element of stat modification.</remarks>
	int Level { get; }

	/// <summary>
	/// Queries the ability to capable of returning a yes/no answer.
	/// </summary>
	/// <returns><c>true</c>, if casting was allowed, <c>false</c> otherwise.</returns>
	bool IsAllowedToCastSpells ();

	/// <summary>
	/// Determine whether or not ISpells on monsters should be automatically cast when they become available.
	/// </summary>
	/// <returns><c>true</c> if use auto spell cast is on; otherwise, <c>false</c>.</returns>
	bool ShouldAutoCastCastableSpells ();

	/// <summary>
	/// Gets the maximum health for the caster object.
	/// </summary>
	/// <value>The max health.</value>
	int MaxHealth { get; }

	/// <summary>
	/// Spells the cast and is a key trigger mechanism for presenter behaviour.
	/// Will check for interest abilities to present (Slime/Boom)
	/// </summary>
	void OnSpellCast (ISpell spell);

	/// <summary>
	/// OnSpellCast takes the ISpell; this instead receives the OngoingEffect that resulted,
	/// together with the target it was applied to. Because ISpellTarget extends ISpellCaster, that
	/// target is itself a caster and exposes the same damage range methods.
	/// </summary>
	void OnSpellEffectApplied (OngoingEffect spell, ISpellTarget target);

	/// <summary>
	/// Gets the next randomised attack damage value (Using modifiable min/max)
	/// CHECK General Game Spec document
	/// </summary>
	/// <returns>The random damage.</returns>
	int GenerateRandomUnmodifiedAttackDamage ();

	/// <summary>
	/// Takes the current attack value and modifies it according to our level (Assumes this is a monster)
	/// </summary>
	/// <returns>The modify.</returns>
	float ModifyAttackDamage (float baseDamage);

	/// <summary>
	/// Determines the minimum attack strength by inspecting the definition.
	/// This will include modification from use of a potion.
	/// </summary>
	/// <returns>true if character has a min override from a potion.</returns>
	int DetermineMinDamage();

	/// <summary>
	/// Determines the maximum attack strength by inspecting the definition.
	/// This will include modification from use of a potion.
	/// </summary>
	/// <returns>true if character has a max override from a potion.</returns>
	int DetermineMaxDamage();
}
