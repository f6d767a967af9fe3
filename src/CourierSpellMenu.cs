using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The courier's two choices, each either a spell or a reward; the choice buttons live on the
/// CourierPopup.
/// </summary>
public class CourierSpellMenu : MonoBehaviour
{
	/// <summary>
	/// One label per choice, in choice order.
	/// </summary>
	[SerializeField]
	private Text[] m_choiceTexts;

	/// <summary>
	/// A choice with a spell shows the spell's name; otherwise it lists the reward's currencies.
	/// </summary>
	public void Populate(SpellDefinition[] spells, RewardContent[] rewards)
	{
		for (int i = 0; i < m_choiceTexts.Length && i < spells.Length; ++i)
		{
			if (spells[i] != null)
			{
				m_choiceTexts[i].SetLocalisedText(LocalisationStrings.GetSpellName(spells[i].ID));
			}
			else
			{
				m_choiceTexts[i].text = GetRewardText(rewards[i]);
			}
		}
	}

	/// <summary>
	/// Each currency above zero on its own line, such as "<img=premium/> 5".
	/// </summary>
	private static string GetRewardText(RewardContent reward)
	{
		var text = new StringBuilder();
		AppendCurrency(text, "soft", reward.SoftCurrency);
		AppendCurrency(text, "premium", reward.PremiumCurrency);
		AppendCurrency(text, "prestige", reward.PrestigeCurrency);
		AppendCurrency(text, "attack_key", reward.RaidKeysCurrency);
		return text.ToString();
	}

	private static void AppendCurrency(StringBuilder text, string icon, double amount)
	{
		if (amount <= 0)
		{
			return;
		}
		if (text.Length > 0)
		{
			text.Append('\n');
		}
		text.AppendFormat("<img={0}/> {1}", icon, amount.CurrencyToString(0));
	}
}
