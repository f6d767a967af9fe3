/*
 * Remembers the last screen shown, ignoring blacklisted names, and adds it with the current
 * PreviousAction to analytic events as strings.
 */
using System.Collections.Generic;
using MelriLor.Analytics;

static public class TrackingPreviousScreen
{
	public enum PreviousActionEnum
	{
		Hamburguer,
		TopRight,
		OutOfResource,
		MercRefresh,
	}
	
	static List<string> m_blackList = new List<string>() { "Frame", "CampaignAllianceButtons", "Events", "CheatToolButton", "Store", "EventDailyEnterPopup" };

	public static PreviousActionEnum PreviousAction;
	
	static string s_last;

	public static void SetLastScreen( string name )
	{
		if ( m_blackList.Contains( name ) )
		{
			return;
		}
		
		s_last = name;
	}
	
	public static string GetLastScreen()
	{
		return s_last;
	}

	public static void AddPreviousUI( AnalyticEvent e )
	{
		e.AddString( "PreviousAction", PreviousAction.ToString() );
		// Until a non-blacklisted SetLastScreen call happens, s_last is null and that is what is
		// passed.
		e.AddString( "PreviousUI", GetLastScreen() );
	}
}
