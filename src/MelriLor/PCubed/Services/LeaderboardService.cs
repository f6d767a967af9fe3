namespace MelriLor.PCubed.Services
{
	/// <summary>
	/// Built with the other services so that it can be looked up; the game calls none of its endpoints.
	/// </summary>
	public class LeaderboardService : OnlineService
	{
	}
}
