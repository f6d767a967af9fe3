/// <summary> Enum of all the flags that the screen darkener ProceduralImage can currently accommodate. </summary>
public enum DarkenatorFlag : uint
{
	None = 0,
	AdvertisingManager = (1 << 0),
	PurchaseManager = (1 << 1),
	/// <summary>
	/// Each flag owns a distinct bit so several can be set together; the next one takes 1 &lt;&lt;
	/// 3.
	/// </summary>
	GenericServerRequest = (1 << 2)
}
