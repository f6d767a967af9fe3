/// <summary>
/// Interface to define a contraint for an object which forms part of a weighted list of items
/// </summary>
public interface IWeighted
{
	/// <summary>
	/// Determine the weight for this item in the list
	/// </summary>
	/// <returns>The weight.</returns>
	int ItemWeight();

	/// <summary>
	/// How many times has this item played in a weighted list 
	/// </summary>
	/// <returns>The play count.</returns>
	ushort ItemPlayCount();
}
