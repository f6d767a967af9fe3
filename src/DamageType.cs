/// <summary>
/// None is 0, the default for unset damage. Heal shares this enum even though it raises health
/// instead of removing it.
/// </summary>
public enum DamageType
{
	/// <summary> Undefined, unknown source of damage. </summary>
	None,

	/// <summary> Default, non-critical tap damage of any source. </summary>
	Tap,

	/// <summary> Amplified tap damage from a power, card or character. </summary>
	TapBuffed,

	/// <summary> Damage from a defender attack. </summary>
	Defender,

	/// <summary> Damage from a raider attack. </summary>
	Raider,

	/// <summary> Damage from a spell card. </summary>
	Spell,

	/// <summary> Damage from a curse. </summary>
	Curse,

	/// <summary> Health increase from a healer. </summary>
	Heal,
}
