/// <summary>
/// IRaidResultScreen is a common interface for both raid result screens to implement.
/// This will allow for the parent SettlementManager to be generic in the properties it
/// expects its derived screens to have and implement.
/// </summary>
public interface IRaidResultScreen<ResultT>
{
	/// <summary>
	/// Populate all the data required for this result screen, given the
	/// required ResultData and chest.
	/// </summary>
	/// <param name="result">The loaded ResultData.</param>
	/// <param name="chest">Source Chest of the raid.</param>
	void Populate(ResultT result, Chest chest);
}
