/// <summary>
/// Interface defining intended public interface for character being represented in the 3D world (room).
/// </summary>
public interface IAnimatedUnit : ISpellTarget
{
	/// <summary>
	/// Gets the health ratio.
	/// </summary>
	/// <value>The health ratio.</value>
	/// <remarks>If no health remains, -1.0f should be returned.</remarks>
	float HealthRatio { get; }

	/// <summary>
	/// Perform actions to reset attack.
	/// </summary>
	void ResetAttack();

	/// <summary>
	/// Deal the damage to the target
	/// </summary>
	void HandleAnimDealDamage();

	/// <summary>
	/// Defender has completed it's death animation.
	/// </summary>
	void HandleAnimDeathComplete();

	/// <summary>
	/// Handle the event of being tapped
	/// </summary>
	void OnTap();
}
