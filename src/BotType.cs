/// <summary>
/// How a matchmaking opponent is played. Server entries name the member as a string ("bot_type").
/// Order matters: a bot type's value is the lowest level its generated player gets, and every type
/// past Medium gets the hardest generated dungeon.
/// </summary>
public enum BotType
{
	/// <summary> Not a bot: the entry's own dungeon is used when it has one. </summary>
	None,
	Easy,
	Medium,
	Human,
}
