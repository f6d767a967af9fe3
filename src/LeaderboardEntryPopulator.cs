/*
 * Renders one leaderboard row from a LeaderboardEntry and switches it from the loading spinner to
 * the populated state. A null or unranked entry shows only a no-rank tier label. A ranked entry
 * gets its rank, points, tier text and chest flag, career-best marker, subscriber crown, name,
 * power emblem and faction art. Any field left unassigned is skipped, so the same component serves
 * differently laid out rows. ShowSpinner reverses the state switch while data loads, and the
 * faction fields and sprite arrays are protected for the local-player subclass.
 */
using UnityEngine;
using UnityEngine.UI;
using MelriLor.Localisation;

public class LeaderboardEntryPopulator : MonoBehaviour 
{
	[SerializeField] private Text m_rankText;
	[SerializeField] private Text m_nameText;
	[SerializeField] private Image m_powerLevel;
	[SerializeField] private Text m_pointsText;
	[SerializeField] private Image m_pointsImage;
	[SerializeField] private Text m_tierText;
	[SerializeField] private Image m_tierFlag;
	[SerializeField] private GameObject m_careerBest;
	[SerializeField] protected Image m_faction;
    [SerializeField] protected Image m_factionFlag;
    [SerializeField] private GameObject m_spinner;
    [SerializeField] private GameObject m_populatedState;
    [SerializeField] protected GameObject m_raidCrown;
	[SerializeField] private Sprite[] m_powerLevelEmblems;
	[SerializeField] protected Sprite[] m_factionLogos;
    [SerializeField] protected Sprite[] m_factionFlags;

    /// <summary>
    /// Size of the translated points suffix; e.g. a score of 12345 renders as the grouped number,
    /// then the short points word inside a size-20 tag.
    /// </summary>
    private const int PointsFontSize = 20;

    public virtual void Populate(LeaderboardEntry entry)
	{
        		if (m_spinner != null)
		{
			m_spinner.SetActive(false);
		}

		if (m_populatedState != null)
		{
			m_populatedState.SetActive(true);
		}

		// A rank below 1 counts as unranked. This branch leaves the name, emblem, tier flag and
		// faction art untouched, so a reused row keeps the values an earlier entry set.
		if (entry == null || entry.rank < 1)
		{
			if (m_rankText != null)
			{
				m_rankText.Hide();
			}

			if (m_pointsText != null)
			{
				m_pointsText.Hide();
			}

			if (m_pointsImage != null)
			{
				m_pointsImage.Hide();
			}
			
			if (m_tierText != null)
			{
				m_tierText.SetLocalisedText("PVP_HUB_NORANK");
			}

            if (m_careerBest != null)
            {
                m_careerBest.Hide();
            }

            if (m_raidCrown != null)
            {
                m_raidCrown.Hide();
            }
        }
        else
        {
            if (m_rankText != null)
            {
                m_rankText.Show();
                m_rankText.SetText(string.Format("#{0:N0}", entry.rank));
            }

            if (m_pointsText != null)
            {
                m_pointsText.Show();
                m_pointsText.SetText(string.Format("{0} <size={1}>{2}</size>", entry.score.ToString("N0"), PointsFontSize, Localisation.Instance.Translate("PVP_POINT_SHORT")));
            }

            if (m_pointsImage != null)
            {
                m_pointsImage.Show();
            }

            if (m_tierText != null)
			{
				TopEmployeeTier tier = LeaderboardEventManagerUtilities.GetTierFromLeaderboardEntry(entry);
				PopulateTierText(tier, m_tierText, true);
			}

			if (m_tierFlag != null)
			{
				string chestId = LeaderboardEventManagerUtilities.GetRewardChestIdFromLeaderboardEntry(entry);
				Chest chest = ManagerCollection.Get<ChestManager>().MakeChest(chestId);
				m_tierFlag.sprite = ManagerCollection.Get<ChestManager>().Visuals.GetSmallSpriteForChestType(chest.Definition.Type);
			}

            if (m_careerBest != null)
            {
				// A lower number is a better rank, so strictly less than the stored career best
				// marks a new best.
				bool isAchievingCareerHighest = entry.rank < ManagerCollection.Get<LeaderboardEventManager>().PreviousCareerBestRank;
				m_careerBest.SetVisible(isAchievingCareerHighest);
            }

            if(m_raidCrown != null)
            {
                m_raidCrown.SetVisible(entry.IsSubscriber);
            }

            if(m_nameText != null)
            {
                if(entry == null || string.IsNullOrEmpty(entry.alias))
                {
                    m_nameText.SetText(Localisation.Instance.Translate("PVP_ANONYMOUS"));
                }
                else
                {
                    m_nameText.SetText(entry.alias.ToUpper());
                }
            }

            if (m_powerLevel != null)
			{
				//Calculate power level
				var local = entry.IsLocalScore;
				// The local player's level comes from PlayerLevel, and other players use u.level,
				// or 1 when u is missing. Levels start at 1, so subtracting 1 gives the emblem
				// index, which is then clamped: level 1 uses the first emblem and any level past
				// the array uses the last.
				int level = local ? ManagerCollection.Get<PlayerLevel>().DetermineLevel() : (entry.u != null ? entry.u.level : 1);
				level--;

				m_powerLevel.sprite = m_powerLevelEmblems[Mathf.Clamp(level, 0, m_powerLevelEmblems.Length - 1)];
			}

			// Faction is taken from the entry, replaced by the locally known faction for the
			// current user, then by u.fac if still 0 or less. The result indexes the logo and flag
			// arrays directly, and a null sprite at that index hides the image.
			int faction = (int)entry.faction;
			//if this is the current user use the locally known faction
			if(entry.id == App.LoadedPCubedID)
			{
				faction = (int)ManagerCollection.Get<FactionsManager>().GetFaction();
			}
			//check if its not set here. sometimes the API doesn't send this data
			if(faction <= 0 && entry.u != null)
			{
				faction = entry.u.fac;
			}

			if(m_faction != null)
			{
				m_faction.sprite = m_factionLogos[faction];
				m_faction.gameObject.SetActive(m_faction.sprite != null);
			}
            if (m_factionFlag != null)
            {
                m_factionFlag.sprite = m_factionFlags[faction];
                m_factionFlag.gameObject.SetActive(m_factionFlag.sprite != null);
            }
        }
	}

    /// <summary>
    /// Bottom tiers show an open range from their minimum rank, optionally preceded by the tier
    /// name; other tiers use a localised min-to-max description. A null tier leaves the text
    /// unchanged.
    /// </summary>
    public static void PopulateTierText(TopEmployeeTier tier, Text textField, bool showTierName)
    {
        if (tier != null)
        {
            string tourneyName = LocalisationStrings.GetTournamentTierName(tier.ID);
            string tierName = Localisation.Instance.Translate(tourneyName);

            if (tier.IsBottom)
            {
                int tierMin = tier.MinRank;
                if (showTierName)
                {
                    textField.SetText(tierName + "#{0}+", tierMin.ToStringStandard());
                }
                else
                {
                    textField.SetText("#{0}+", tierMin.ToStringStandard());
                }
            }
            else
            {
                int tierMin = tier.MinRank;
                int tierMax = tier.MaxRank;
                if (showTierName)
                {
                    textField.SetLocalisedText("PVP_TIER_DESCRIPTION_ALT", tierName, tierMin.ToStringStandard(), tierMax.ToStringStandard());
                }
                else
                {
                    textField.SetLocalisedText("PVP_TIER_DESCRIPTION", 0, tierMin.ToStringStandard(), tierMax.ToStringStandard());
                }
            }
        }
    }

    /// <summary>
    /// Returns the row to its loading look; the next Populate switches it back.
    /// </summary>
    public void ShowSpinner()
	{
		if (m_spinner != null)
		{
			m_spinner.SetActive(true);
		}

		if (m_populatedState != null)
		{
			m_populatedState.SetActive(false);
		}
	}
}
