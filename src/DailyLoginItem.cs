/*
 * Shows one day cell of the daily login calendar. DailyLoginScreen calls Initialize, then Populate
 * with this cell's day index and the next claimable index, and the cell works out its state by
 * comparing the two. Colours and the icon table come from the screen. At most one of the timer,
 * ready-to-claim and claimed containers is shown, and isClaimed is set for the screen's streak
 * check.
 */
using MelriLor;
using MelriLor.Localisation;
using MelriLor.UI;
using UnityEngine;
using UnityEngine.UI;

public class DailyLoginItem : MonoBehaviour
{
    [SerializeField] private LocaliseText m_dayNumberLocalise;
    [SerializeField] private Text m_dayNumberText;
    [SerializeField] private CollectionRarityPopulator m_rarityPopulater;
    [SerializeField] private Image m_backgroundImage;
    [SerializeField] private Image m_rewardImage;
    [SerializeField] private SmartText m_gemsText;
    [SerializeField] private GameObject m_readyToClaimContainer;
    [SerializeField] private GameObject m_timerContainer;
    [SerializeField] private LocaliseText m_timerText;
    [SerializeField] private GameObject m_claimedContainer;
    /// <summary>
    /// Set through Initialize, which must run before Populate because every colour is read from
    /// here.
    /// </summary>
    private DailyLoginScreen m_screen;

    /// <summary>
    /// The screen repopulates the current item every frame, so this flag limits the collect
    /// impression to once per item instance.
    /// </summary>
    private bool m_ctaImpressionSent = false;

    /// <summary>
    /// True only for days before the next reward index; DailyLoginScreen.CheckStreak counts it.
    /// </summary>
    public bool isClaimed;

    public void Initialize(DailyLoginScreen screen)
    {
        m_screen = screen;
    }

    public void Populate(string rewardID, int day, int nextRewardIndex, double timeRemaining, bool special)
    {
        // Days are zero-based. With nextRewardIndex 3, days 0 to 2 are claimed, day 3 is current,
        // and days 4 and later are still to come.
        bool rewardClaimed = (nextRewardIndex > day);
        m_dayNumberText.SetColor(rewardClaimed ? m_screen.BackgroundRewardTitleClaimedTextColor : m_screen.BackgroundRewardTitleUnclaimedTextColor);
        // Shown as day plus one, so index 0 reads as day 1.
        m_dayNumberLocalise.Parameters = new object[] { day + 1 };
        m_dayNumberLocalise.OnLocalise();
        PopulateReward(rewardID, rewardClaimed, special);
        // The current day shows a countdown while time remains and the claim button once it
        // reaches zero.
        if (nextRewardIndex == day)
        {
            if (timeRemaining > 0)
            {
                m_readyToClaimContainer.Hide();
                m_claimedContainer.Hide();
                m_timerContainer.Show();
                isClaimed = false;
                string time = TimeFormatterExtensions.TimeToString(timeRemaining);
                m_timerText.Parameters = new object[] {time};
                m_timerText.OnLocalise();
                // Special cells keep their own background, so the colour is only set for normal
                // ones.
                if (!special)
                    m_backgroundImage.SetColor(m_screen.BackgroundRewardColorTimer);
            }
            else
            {
                m_claimedContainer.Hide();
                m_timerContainer.Hide();
                m_readyToClaimContainer.Show();
                isClaimed = false;
                if (!special)
                    m_backgroundImage.SetColor(m_screen.BackgroundRewardColorReadyToClaim);

                if (!m_ctaImpressionSent)
                {
                    m_ctaImpressionSent = true;
                    CTAAnalyticGenerator.SendDailyLoginCollectEvent(CTAAnalyticGenerator.CountType.Impression);
                }
            }
        }
        else if (rewardClaimed)
        {
            m_timerContainer.Hide();
            m_readyToClaimContainer.Hide();
            m_claimedContainer.Show();
            isClaimed = true;
            if (!special)
                m_backgroundImage.SetColor(m_screen.BackgroundRewardColorClaimed);
        }
        else
        {
            m_timerContainer.Hide();
            m_readyToClaimContainer.Hide();
            m_claimedContainer.Hide();
            isClaimed = false;
            if (!special)
                m_backgroundImage.SetColor(m_screen.BackgroundRewardColorNormal);
        }
    }

    /// <summary>
    /// Special cells only show the gem amount, taken from PremiumCurrencyMin of the chest's reward
    /// definition, and skip the rarity populator and icon.
    /// </summary>
    public void PopulateReward(string rewardID, bool claimed, bool special)
    {
        ChestDefinition reward = ManagerCollection.Get<ChestManager>().GetChestDefinition(rewardID);

        if (special)
        {
            RewardDefinition reward2 = ManagerCollection.Get<RewardManager>().RewardLookup[reward.RewardID];
            m_gemsText.SetText(string.Format("<img=premium/> {0}", reward2.PremiumCurrencyMin));
            return;
        }

        m_rarityPopulater.Populate(reward);
        m_rarityPopulater.SetMonsterTextColor(claimed ? m_screen.BackgroundRewardRewardClaimedColor : m_screen.BackgroundRewardRewardUnclaimedColor);
        // Takes the first entry whose type matches. Types ordered before Spell match on type
        // alone; Spell and later types also need a matching rarity. If nothing matches, the sprite
        // is left unchanged.
        for (int i = 0; i < m_screen.RewardImageList.Count; ++i)
        {
            DailyLoginScreen.VisualIconMap iconMap = m_screen.RewardImageList[i];
            var populatedType = m_rarityPopulater.PopulatedType;
            if (iconMap.CollectableType == populatedType)
            {
                if ((int)populatedType < (int)CollectableType.Spell || iconMap.CollectableRarity == m_rarityPopulater.PopulatedRarity)
                {
                    m_rewardImage.sprite = iconMap.Image;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// The claim itself runs as a manager coroutine. The conversion event is sent straight after it
    /// starts, whatever its outcome.
    /// </summary>
    public void ClaimButtonPressed()
    {
        m_screen.ClaimButtonPressed();
        CTAAnalyticGenerator.SendDailyLoginCollectEvent(CTAAnalyticGenerator.CountType.Conversion);
    }
}
