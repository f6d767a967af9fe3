/// <summary>
/// Three defense setup kinds; Num, valued 3, counts them.
/// </summary>
public enum DefenseSetupType
{
	OwnAuditDefense = 0,
	OwnPvPDefense,
	OpponentPvPDefense,
	Num,
}
