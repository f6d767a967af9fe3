/// <summary>
/// One slot of the FOMO store: the collectable on offer and how often it has been bought this
/// cycle.
/// </summary>
public class FomoOffer
{
	public string Id;
	public FomoOfferType Type;
	public ICollectable Collectable;
	public int PurchaseCount;

	/// <summary>
	/// Empties the slot: no collectable, type None and no purchases.
	/// </summary>
	public void Clear()
	{
		Id = null;
		Type = FomoOfferType.None;
		Collectable = null;
		PurchaseCount = 0;
	}
}
