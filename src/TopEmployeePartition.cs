/*
 * Holds the reward tiers of one leaderboard partition and maps ranks to them. AddTier numbers each
 * new tier from 1 in the order it is added. GetTierForRank returns the first tier whose inclusive
 * rank range contains the rank.
 */
using System.Collections.Generic;
using MelriLor.Core;
using MelriLor.PCubed.Services;

public class TopEmployeePartition
{
	public int ID { get; private set; }

	public List<TopEmployeeTier> Tiers { get; private set; }

	public TopEmployeePartition(int id)
	{
		ID = id;
		Tiers = new List<TopEmployeeTier>();
	}

	public TopEmployeeTier AddTier(Reward reward)
	{
		// IDs follow the order of addition, so the third tier added gets ID 3.
		TopEmployeeTier topEmployeeTier = new TopEmployeeTier(Tiers.Count + 1, reward);
		Tiers.Add(topEmployeeTier);
		return topEmployeeTier;
	}

	public TopEmployeeTier GetTier(int id)
	{
		for (int i = 0; i < Tiers.Count; i++)
		{
			if (Tiers[i].ID == id)
			{
				return Tiers[i];
			}
		}
		return null;
	}

	public TopEmployeeTier GetTierForRank(int rank)
	{
		if (rank > 0)
		{
			for (int i = 0; i < Tiers.Count; i++)
			{
				TopEmployeeTier topEmployeeTier = Tiers[i];
				// Both bounds are inclusive. With tiers 1–10 and 11–50, rank 10 matches the first
				// tier and rank 11 the second.
				if (rank >= topEmployeeTier.MinRank && rank <= topEmployeeTier.MaxRank)
				{
					return topEmployeeTier;
				}
			}
			// A positive rank outside every range, such as 70 in the example above, gets the last
			// tier. A rank of 0 or less, or an empty list, returns null.
			MelriLor.Core.Log.Warning("LTE partition {0} has no tier for rank #{1}. Will use the final prize tier.", ID, rank);
			if (Tiers.Count > 0)
			{
				return Tiers[Tiers.Count - 1];
			}
		}
		return null;
	}
}
