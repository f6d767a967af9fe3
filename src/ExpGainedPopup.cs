/*
 * Popup that fills its player-level details when populated and closes itself on back, reporting
 * the press as handled by returning true.
 */
using UnityEngine;

public class ExpGainedPopup : Popup
{
	[SerializeField]
	private PlayerLevelDetailsPopulator m_details;

	public void Populate()
	{
		m_details.Populate();
	}

	public override bool BackPressed()
	{
		Debug.Log("ExpGainedPopup:BackPressed()");
		Close();
		return true;
	}
}
