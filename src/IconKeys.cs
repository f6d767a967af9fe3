/// <summary>
/// List of string keys that match the strings matching the corresponding sprite assets.
/// </summary>
public static class IconKeys
{
	/// <summary>
	/// Each value is a self-closing img tag for embedding in rich text. The name after img= must
	/// match the sprite asset, so renaming a sprite means updating this class.
	/// </summary>
	public const string SOFT_KEY = "<img=soft/>";
	public const string PREMIUM_KEY = "<img=premium/>";
	public const string PRESTIGE_KEY = "<img=prestige/>";
	public const string ATTACK_KEY_KEY = "<img=attack_key/>";
	public const string POISON_KEY = "<img=poison/>";
	public const string DEFENSE_KEY_KEY = "<img=defense_key/>";
	public const string POWER_LEVEL_KEY = "<img=power_level/>";
	public const string TIMER_KEY = "<img=timer/>";
	public const string UP_ARROW_KEY = "<img=up_arrow/>";
	public const string DOWN_ARROW_KEY = "<img=down_arrow/>";
	public const string RANK_KEY = "<img=rank/>";
}
