/// <summary>
/// Recruitment status values, with member names written in lower-case snake case.
/// </summary>
public enum Recruitment
{
	recruiting,
	not_recruiting,
	badly_needed
}
