using System.Collections.Generic;
using MelriLor.Core;

namespace MelriLor.PCubed.Services
{
	/// <summary>
	/// Leaderboard submission result.
	/// </summary>
	public class LeaderboardSubmitResult
	{
		/// <summary>
		/// What is given back to us for each submit.
		/// </summary>
		public struct Submission {
			/// <summary>
			/// A plain struct, so instances in the list are copies; changing one read from
			/// Submissions does not update the stored entry.
			/// </summary>
			public string Name;
			public bool IsHighScore;
			public long Rank;
			public long HighestScore;
			public short? Partition;
		}
		
		private List<Submission> m_submissions = new List<Submission>();
		
		/// <summary>
		/// Initializes a new leaderboard submission result.
		/// </summary>
		public LeaderboardSubmitResult()
		{	
		}

		/// <summary>
		/// Gets or sets the error, if any.
		/// </summary>
		/// <value>The error status.</value>
		public RequestStatus Error { get; set; }

		/// <summary>
		/// Gets our recorded submissions
		/// </summary>
		/// <value>The scores.</value>
		public IList<Submission> Submissions { get { return m_submissions; } }
		
		/// <summary>
		/// Add a sumbission received from the service
		/// </summary>
		/// <param name="submissionSource">The object given to us from the service</param>
		/// <returns>True if the object was a submission, false otherswise.</returns>
		public bool AddSubmission(object submissionSource)
		{
			IDictionary<string, object> data = submissionSource as IDictionary<string, object>;
			if (data != null)
			{
				var submission = new Submission();
				// name, rank, highscore and score are all required. Fields that have already been
				// read stay filled when a later one fails, but the submission is then discarded.
				if (Helpers.TryGetTypedValue<string>(data, "name", out submission.Name) && 
					Helpers.TryGetTypedValue<long>(data, "rank", out submission.Rank) && 
					Helpers.TryGetTypedValue<bool>(data, "highscore", out submission.IsHighScore) && 
					Helpers.TryGetTypedValue<long>(data, "score", out submission.HighestScore))
				{
					long partition;
					if (Helpers.TryGetTypedValue<long>(data, "partition", out partition))
					{
						// Partition is left null when absent; a present value is narrowed to
						// short.
						submission.Partition = (short)partition;
					}
					
					m_submissions.Add(submission);
					return true;
				}
			}
			return false;
		}
	}
}
