/// <summary>
/// How often a popup is shown, ranging from never to every session.
/// </summary>
public enum PopupDisplayFrequency
{
	Never,
	FirstSessionOfDay,
	FirstEventSession,
	EverySession
}
