//IDs for GPGS 

public static class GPGSIds 
{
	/// <summary>
	/// Achievement and leaderboard identifiers are mixed together here; the prefix of each name
	/// tells which kind it is.
	/// </summary>
	public const string achievement_celestial_collector = "ACHIEVEMENT_CELESTIAL_COLLECTOR_ID";
	public const string achievement_shadow_striker = "ACHIEVEMENT_SHADOW_STRIKER_ID";
	public const string achievement_silver_dan = "ACHIEVEMENT_SILVER_DAN_ID";
	public const string achievement_dojo_defender = "ACHIEVEMENT_DOJO_DEFENDER_ID";
	/// <summary>
	/// This is a const, so its value is compiled into each caller, and callers must be rebuilt if
	/// it changes.
	/// </summary>
	public const string leaderboard_total_dollars_earned = "LEADERBOARD_TOTAL_DOLLARS_EARNED_ID";
	public const string achievement_new_recruit = "ACHIEVEMENT_NEW_RECRUIT_ID";
	public const string achievement_fortune_favors = "ACHIEVEMENT_FORTUNE_FAVORS_ID";
	public const string achievement_furniture_kickoff = "ACHIEVEMENT_FURNITURE_KICKOFF_ID";
	/// <summary>
	/// This is the second leaderboard identifier; the rest are achievement identifiers.
	/// </summary>
	public const string leaderboard_total_showdowns_won = "LEADERBOARD_TOTAL_SHOWDOWNS_WON_ID";
}
