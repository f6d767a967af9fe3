/// <summary>
/// Values follow declaration order from None at 0; inserting a tier renumbers every entry below it.
/// </summary>
public enum ChestType
{
	/// <summary> Starter chest or legacy base chest. </summary>
	None,

	Wooden,

	/// <summary> Chest of higher tier, contains a number of additional monsters and gold than the wooden chest. </summary>
	Metallic,

	Golden,

	Super,

	Mega,

	Hyper,

	Ultra,

	GiftBox,
}
