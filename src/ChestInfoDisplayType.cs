/// <summary>
/// Chooses whether a chest panel only shows information or offers purchase with gems or keys.
/// </summary>
public enum ChestInfoDisplayType {
	InfoOnly, PurchaseWithGems, PurchaseWithKeys
}
