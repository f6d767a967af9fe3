/*
 * Shows one side's row in a PvP result view, with name, power, score and a level emblem. The
 * Result struct carries that side's values from PvPAttackResult.GetPlayerResults.
 */
using MelriLor.Core;
using MelriLor.Core.Storage;
using MelriLor.Localisation;
using MelriLor.UI;
using UnityEngine;
using UnityEngine.UI;

public class PVPResultPlayerPopulator : MonoBehaviour
{
	/// <summary>
	/// Holds one side of a fight. Which side it is comes from IsLocal and IsAttacker, not from its
	/// position.
	/// </summary>
	public struct Result
	{
		public bool IsLocal;

		public bool IsAttacker;

		public string Name;

		public string MonsterID;

		public int PowerLevel;

		/// <summary>
		/// GetPlayerResults never sets this, so it stays 0 there, which Populate clamps to the
		/// first emblem.
		/// </summary>
		public int PlayerLevel;

		public int Score;

		public int Casualties;

		public int TotalSent;

		public int Location;

		public bool IsSubscribed;
	}

	[SerializeField]
	private Text m_nameText;

	[SerializeField]
	private SmartText m_powerLevelText;

	[SerializeField]
	private Text m_scoreText;

	[SerializeField]
	private Sprite[] m_levelEmblems;

	[SerializeField]
	private Image m_levelEmblemImage;

	/// <summary>
	/// The name label is optional, but the power, score and emblem fields are used without a null
	/// check.
	/// </summary>
	public void Populate(Result entry, int opponentScore)
	{
		if (m_nameText != null)
		{
			if (entry.IsLocal)
			{
				// The local player shows the stored PvP name, or the translated "you" text when
				// none is stored, and ignores entry.Name.
				m_nameText.SetText(KeyValueStorage.GetValue("dojo.pvp.name", MelriLor.Core.Singleton<Localisation>.Instance.Translate("PVP_DEFENSE_RESULTS_YOU")));
			}
			else if (string.IsNullOrEmpty(entry.Name))
			{
				m_nameText.SetText(MelriLor.Core.Singleton<Localisation>.Instance.Translate("PVP_ANONYMOUS"));
			}
			else
			{
				m_nameText.SetText(entry.Name);
			}
		}
		m_powerLevelText.SetText(string.Format("<img=power_level/> {0}", entry.PowerLevel.ToStringStandard()));
		m_scoreText.SetText(entry.Score.ToString());
		// The level is 1-based and clamped into the emblem array, so both 0 and 1 select emblem 0.
		int num = Mathf.Clamp(entry.PlayerLevel - 1, 0, m_levelEmblems.Length - 1);
		m_levelEmblemImage.sprite = m_levelEmblems[num];
	}
}
