/// <summary>
/// Serializable reward record for one character ID, holding duplicate and level amounts, an origin,
/// and whether the amounts are added or set.
/// </summary>
[System.Serializable]
public class CharacterReward
{
	public enum RewardType
	{
		Add = 0,
		Set = 1
	}

    public string ID;
    public int Duplicates;
    public int Levels;
    public RewardType Type;
    public RewardDefinition.RewardOrigin Origin;

    /// <summary>
    /// Leaves Duplicates and Levels at 0, Type at Add and Origin at its zero value.
    /// </summary>
    public CharacterReward(string id)
    {
        ID = id;
    }

    public CharacterReward(string id, RewardDefinition.RewardOrigin origin, int duplicates, int levels = 0, RewardType type = RewardType.Add)
    {
        ID = id;
        Duplicates = duplicates;
        Levels = levels;
        Type = type;
        Origin = origin;
    }
}
