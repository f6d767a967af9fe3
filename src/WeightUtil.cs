using System.Collections.Generic;

/// <summary>
/// Picks from weighted lists.
/// </summary>
public static class WeightUtil
{
	/// <summary>
	/// Picks an item with a chance proportional to its weight; null or default for an empty list
	/// or one whose weights add up to nothing.
	/// </summary>
	public static T GetRandom<T>(List<T> items) where T : IWeighted
	{
		int total = 0;
		for (int i = 0; i < items.Count; i++)
		{
			total += System.Math.Max(0, items[i].ItemWeight());
		}
		if (total <= 0)
		{
			return default(T);
		}

		int roll = UnityEngine.Random.Range(0, total);
		for (int i = 0; i < items.Count; i++)
		{
			roll -= System.Math.Max(0, items[i].ItemWeight());
			if (roll < 0)
			{
				return items[i];
			}
		}
		return default(T);
	}
}
