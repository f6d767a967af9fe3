/*
 * Holds one ranked leaderboard row. Parse<T> builds it, or any subclass with a parameterless
 * constructor, from a server dictionary. Callers add the client-only fields afterwards. CompareTo
 * orders entries by higher score first, then by lower rank.
 */
using System.Collections.Generic;
using System;

public class LeaderboardEntry : IComparable<LeaderboardEntry>
{
	public long id;
	public string alias;
	public long score;
	public int rank;
	public int partition;
	public BotType bot_type;
	public string monster_id;
	public int power_level;
	public int raided_count;
	public AppServer.UserState u;
	public Faction faction;

	/// <summary>
	/// Parse never reads these three; EventData.Parse sets EventID after parsing.
	/// </summary>
	public bool IsLocalScore;
	public long EventID;
	public int Tier;

    public LeaderboardEntry()
    {
    }

    public LeaderboardEntry(long userID, long score = 0, string alias = "", int rank = 0, int partition = 1)
    {
        this.id = userID;
        this.alias = alias;
        this.score = score;
        this.rank = rank;
        this.partition = partition;
        this.u = null;
        this.Tier = 0;

        IsLocalScore = false;
        EventID = 0;
    }

    public bool IsValid
	{
		// A parsed entry without "rank" keeps 0, and ClearScore sets -1, so both count as invalid.
		get { return rank > 0; }
	}

	public bool IsSubscriber
	{
		get { return u != null && u.sub; }
	}

	/// <summary>
	/// "id", "alias", "score", "faction", "bot_type", "monster_id" and "raided_count" are required,
	/// and a missing one throws KeyNotFoundException. "rank" defaults to 0 and "partition" to 1.
	/// power_level is not read. Enum.Parse on bot_type is case-sensitive and throws on an unknown
	/// name.
	/// </summary>
	public static T Parse<T> (IDictionary<string, object> data) where T : LeaderboardEntry, new()
	{
		var r = new T();
		r.id = Convert.ToInt64(data["id"]);
		r.alias = (string)data["alias"];
		r.score = Convert.ToInt64(data["score"]);
		r.faction = (Faction)Convert.ToInt64(data["faction"]);
		if (data.ContainsKey("rank"))
		{
			r.rank = Convert.ToInt32(data["rank"]);
		}
		if (data.ContainsKey("partition"))
		{
			r.partition = Convert.ToInt32(data["partition"]);
		}
		else
		{
			r.partition = 1;
		}

		string bot_type = (string)data["bot_type"];
		r.bot_type = (BotType)Enum.Parse(typeof(BotType), bot_type);

		r.monster_id = (string)data["monster_id"];
		r.raided_count = Convert.ToInt32(data["raided_count"]);

		object temp_obj;
		if (data.TryGetValue("u", out temp_obj))
		{
			if (temp_obj != null)
			{
				var userStateData = temp_obj as IDictionary<string, object>;
				r.u = AppServer.UserState.Parse(userStateData);
			}
		}

		return r;
	}

	public void DebugLbEntry( string prefix = "" )
	{
	}

	/// <summary>
	/// Copies only ranking fields, leaving id, alias, faction and user state unchanged.
	/// </summary>
	public void UpdateRankAndScore(LeaderboardEntry other)
	{
		this.rank = other.rank;
		this.score = other.score;
		this.partition = other.partition;
		this.Tier = other.Tier;
		this.EventID = other.EventID;
	}

	public void ClearScore()
	{
		this.score = 0;
		this.rank = -1;
		this.Tier = 0;
	}

	public override string ToString()
	{
		return string.Format("{0} ({1}), {2}, bot_type: {3}, monster_id: {4}", this.id, this.alias, this.score, this.bot_type, this.monster_id);
	}

	/// <summary>
	/// Scores 500 and 300 give 300.CompareTo(500) = -1, so the 500 entry sorts first; on equal
	/// scores, rank 2 sorts before rank 5.
	/// </summary>
	public int CompareTo( LeaderboardEntry other )
	{
		int val = other.score.CompareTo( this.score );
		if ( val == 0 )
		{
			val = this.rank.CompareTo( other.rank );
		}
		return val;
	}
}
