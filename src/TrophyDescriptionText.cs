/*
 * Each time it is enabled, fills the description text with the trophy multiplier for the current
 * environment, formatted by CurrencyToString.
 */
using MelriLor.Localisation;
using UnityEngine;
using UnityEngine.UI;

public class TrophyDescriptionText: MonoBehaviour
{
	[SerializeField]
	private Text m_descriptionText;

	public void OnEnable()
	{
		TrophyManager trophyManager = ManagerCollection.Get<TrophyManager>();

		double envMult = trophyManager.GetEnvironmentMultiplier(EnvironmentManager.CurrentEnvironmentIndex);

		m_descriptionText.SetParams(envMult.CurrencyToString(2, true, false));
	}
}
