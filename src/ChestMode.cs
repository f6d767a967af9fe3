/// <summary>
/// Names the ways a chest can be obtained, with None as the default.
/// </summary>
public enum ChestMode
{
	None, AuditRaid, Key, Store, Tournament, Inbox, Event, Free
}
