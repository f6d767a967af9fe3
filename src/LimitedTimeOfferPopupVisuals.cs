using UnityEngine;

/// <summary>
/// Thin button target that forwards buy and close presses to the owning popup; Popup must be set
/// first.
/// </summary>
public class LimitedTimeOfferPopupVisuals : MonoBehaviour
{
	[SerializeField]
	private IAPChestStoreItemPopulator m_chestStoreItem;

	private LimitedTimeOfferPopup m_popup;

	/// <summary>
	/// Returns the populator for the package item
	/// </summary>
	public IAPChestStoreItemPopulator ChestStoreItemPopulator
	{
		get { return m_chestStoreItem; }
	}

	public LimitedTimeOfferPopup Popup
	{
		get { return m_popup; }
		set { m_popup = value; }
	}

	/// <summary>
	/// Public delegate to be called by the buy now button
	/// </summary>
	public void _Purchase()
	{
		m_popup._Purchase();
	}

	/// <summary>
	/// Closes this popup
	/// </summary>
	public void _Close()
	{
		m_popup._Close();
	}
}
