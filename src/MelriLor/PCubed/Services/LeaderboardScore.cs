using MelriLor.Core;

namespace MelriLor.PCubed.Services
{
	/// <summary>
	/// Represents a single score on a leaderboard.
	/// </summary>
	public class LeaderboardScore
	{
		/// <summary>
		/// Initializes a new leaderboard score.
		/// </summary>
		/// <param name="userID">The ID of the user this score represents.</param>
		/// <param name="score">The user's score</param>
		/// <param name="alias">The user's alias.</param>

		/// <param name="rank">The user's place on the leaderboard.</param>
		public LeaderboardScore(long userID, long score, string alias, long rank, string publicUserState = null, short? partition = null, string scoreMetaData = null)
		{
			// Partition and meta data are optional; callers that omit them get null, which
			// ToString prints as empty.
			UserID = userID;
			Score = score;
			Alias = alias;
			Rank = rank;
			PublicUserState = publicUserState;
			Partition = partition;
			ScoreMetaData = scoreMetaData;
		}

		/// <summary>
		/// Gets the user's ID.
		/// </summary>
		/// <value>The user's ID.</value>
		public long UserID { get; private set; }

		/// <summary>
		/// Gets the user's score.
		/// </summary>
		/// <value>The user's score.</value>
		public long Score { get; private set; }
		
		/// <summary>
		/// Gets the user's leaderboard rank.
		/// </summary>
		/// <value>The rank.</value>
		public long Rank { get; set; }

		/// <summary>
		/// Gets the user's alias.
		/// </summary>
		/// <value>The alias.</value>
		public string Alias { get; private set; }
		
		/// <summary>
		/// Gets the User's opaque public user state.
		/// </summary>
		/// <value>State is assumed to be a JSON value.</value>
		public string PublicUserState { get; private set; }

		// future proofing
		/// <summary>
		/// Gets the user's region partition.
		/// </summary>
		/// <value>User's region partition..</value>
		public short? Partition { get; private set; }
		
		/// <summary>
		/// Gets the user's meta data associated with their score.
		/// </summary>
		/// <value>The meta data string.</value>
		public string ScoreMetaData { get; private set; }

		public override string ToString()
		{
			return string.Format("[LeaderboardScore: UserID={0}, Score={1}, Rank={2}, Alias={3}, PublicUserState={4}, Partition={5}, Meta={6}]", UserID, Score, Rank, Alias, PublicUserState, Partition, ScoreMetaData);
		}
	}
}
