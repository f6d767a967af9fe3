using System;
using System.Collections.Generic;
using System.Globalization;
using MelriLor.Core;

namespace MelriLor.PCubed.Services
{
	/// <summary>
	/// Leaderboard read result.
	/// </summary>
	public class LeaderboardReadResult
	{
		private List<LeaderboardScore> m_scores = new List<LeaderboardScore>();

		private LeaderboardReadResult()
		{
			// Defaults for when meta is absent or incomplete: no reset time (MaxValue), 0 seconds,
			// unknown partition count, not expired.
			ResetTime = DateTime.MaxValue;
			ResetSeconds = 0;
			NumPartitions = null;
			IsExpired = false;
		}
		
		/// <summary>
		/// Initializes a new leaderboard read result.
		/// </summary>
		/// <param name="request">The request.</param>
		/// <param name="dataNode">Contents of the leaderboard.</param>
		public LeaderboardReadResult(Request request, IDictionary<string, object> dataNode): this()
		{
			// The status is always recorded; every parse step below runs only when the request
			// succeeded.
			Error = request.Status;			
			
			// check for leaderboard scores
			IList<object> scoreArray;
			if (request.IsSuccessful && Helpers.TryGetTypedValue<IList<object>>(dataNode, "leaderboard", out scoreArray))
			{
				for (int i = 0; i < scoreArray.Count; ++i)
				{
					// Entries that are not maps or lack a required field are skipped silently, so
					// Scores can be shorter than the array.
					AddScore(scoreArray[i]);
				}
			}
			
			// check for meta data
			IDictionary<string, object> meta;
			if (request.IsSuccessful && Helpers.TryGetTypedValue<IDictionary<string, object>>(dataNode, "meta", out meta))
			{
				string resetTime;
				double resetSeconds;
				DateTime parsedResetTime;
				// reset_time and reset_seconds are applied together only if both are present and
				// the time parses; it is parsed as UTC when no zone is given.
				if (Helpers.TryGetTypedValue<string>(meta, "reset_time", out resetTime) && Helpers.TryGetTypedValue<double>(meta, "reset_seconds", out resetSeconds) && DateTime.TryParse(resetTime, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out parsedResetTime)) 
				{
					ResetSeconds = (long)resetSeconds;
					ResetTime = parsedResetTime;
					// Expiry comes from the seconds, not the time: a reset_seconds of 0 or -5
					// means expired. Fractional seconds are truncated, so 0.9 becomes 0.
					IsExpired = ResetSeconds <= 0;
				}
				
				long nPartitions;
				if (Helpers.TryGetTypedValue<long>(meta, "num_partition", out nPartitions))
				{
					// The value is narrowed to short; counts above 32767 would wrap.
					NumPartitions = (short)nPartitions;
				}
			}
			
			
			short userPartition;
			//only want for local leaderboards
			if (request.IsSuccessful && Helpers.TryGetTypedValue<short>(dataNode, "user_partition", out userPartition))
			{
				UserPartition = userPartition;
			}
		}

		/// <summary>
		/// Gets or sets the error, if any.
		/// </summary>
		/// <value>The error status.</value>
		public RequestStatus Error { get; set; }

		/// <summary>
		/// Gets the scores.
		/// </summary>
		/// <value>The scores.</value>
		public IList<LeaderboardScore> Scores { get { return m_scores; } }
		
		/// <summary>
		/// Gets the reset time.
		/// </summary>
		public DateTime ResetTime { get; set;}
		
		/// <summary>
		/// Gets the seconds until the leaderboard resets.
		/// </summary>
		public long ResetSeconds { get; set; }
		
		/// <summary>
		/// Gets the number of partitions.
		/// </summary>
		/// <value>The number of partitions.</value>
		public short? NumPartitions { get; set; }
		
		public bool IsExpired { get; set; }
		
		// only interested in local leaderboards
		public short? UserPartition { get; set; }

		/// <summary>
		/// user_id, score, alias and rank are required; partition, public_state and score_metadata
		/// are optional and default to null.
		/// </summary>
		private bool AddScore(object scoreObject)
		{
			IDictionary<string, object> scoreDictionary = scoreObject as IDictionary<string, object>;
			if (scoreDictionary == null)
			{
				return false;
			}

			string alias;
			long userID, score, rank;

			if (Helpers.TryGetTypedValue<long>(scoreDictionary, "user_id", out userID) && Helpers.TryGetTypedValue<long>(scoreDictionary, "score", out score) && Helpers.TryGetTypedValue<string>(scoreDictionary, "alias", out alias) && Helpers.TryGetTypedValue<long>(scoreDictionary, "rank", out rank)) 
			{
				long? partition;
				Helpers.TryGetTypedValue<long?>(scoreDictionary, "partition", null, out partition);
				
				string publicUserState;
				Helpers.TryGetTypedValue<string>(scoreDictionary, "public_state", null, out publicUserState);
				
				string metaData;
				Helpers.TryGetTypedValue<string>(scoreDictionary, "score_metadata", null, out metaData);
				
				// The partition is narrowed from long to short here.
				m_scores.Add(new LeaderboardScore(userID, score, alias, rank, publicUserState, (short?)partition, metaData));
				return true;
			}

			return false;
		}
	}
}
