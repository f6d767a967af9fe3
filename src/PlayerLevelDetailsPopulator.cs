/*
 * Animates the player's XP display from the last viewed XP to the current total over one second.
 * Along the way it updates a level emblem, a progress bar and text, and raises LeveledUp once the
 * shown level reaches the target level. Populate runs on each enable and captures the start and
 * target values. Update advances the timer, and ShowValue redraws from that timer. When the
 * animation ends, the player's viewed XP is set to the target, so the next run starts there.
 * Separate badges show an unviewed level-up and any active subscription.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerLevelDetailsPopulator : MonoBehaviour
{
    [SerializeField]
    private Sprite[] m_levelEmblems;
    [SerializeField]
    private Image m_levelEmblemImage;
    [SerializeField]
    private Image m_xpProgressFill;
    [SerializeField]
    private Text m_progressText;
    [SerializeField]
    private GameObject m_badge;
    [SerializeField]
    private GameObject m_subsBadge;

    public System.Action<PlayerLevel> LeveledUp;

    private const float LERP_SECONDS = 1;
    /// <summary>
    /// Elapsed animation time; once it reaches LERP_SECONDS, Update stops redrawing.
    /// </summary>
    private float m_progressTimeSeconds;

    private int m_initialXP;
    private int m_targetXP;
    private int m_currentDisplayLevel;
    private int m_requiredXPAtCurrentDisplayLevel;
    /// <summary>
    /// The animated XP value at which the displayed level must be worked out again. Resetting it to
    /// 0 forces that on the next redraw.
    /// </summary>
    private int m_totalXpRequiredForNextDisplayLevel;
    private int m_targetLevel;

    private PlayerLevel m_playerLevel;

    #region Public Methods

    public void OnEnable()
    {
        Populate();
    }

    public void Populate()
    {
        m_playerLevel = ManagerCollection.Get<PlayerLevel>();

        // Compared against the previous target before it is overwritten. If XP is unchanged when
        // the object is re-enabled, the running or finished animation is left as it is instead of
        // restarting.
        bool isNew = m_targetXP != m_playerLevel.TotalXP;
        m_initialXP = m_playerLevel.ViewedXP;
        m_targetXP = m_playerLevel.TotalXP;
        m_targetLevel = m_playerLevel.DetermineLevel(out int levelRequiredXP, out int currentXP);
        bool levelUpBadge = m_targetLevel != m_playerLevel.ViewedLevel;
        m_badge.SetVisible(levelUpBadge);

        // If we have a new value, reset the timer animation value.
        if (isNew == true)
        {
            m_currentDisplayLevel = 0;
            m_requiredXPAtCurrentDisplayLevel = 0;
            m_totalXpRequiredForNextDisplayLevel = 0;

            // Restarting the timer makes Update animate again for a full second.
            m_progressTimeSeconds = 0;
            ShowValue();
        }

        SubscriptionManager subscriptionManager = ManagerCollection.Get<SubscriptionManager>();
        if (m_subsBadge != null)
        {
            m_subsBadge.SetActive(subscriptionManager.AnyAreActive);
        }
    }

    public void OpenPopup()
    {
        ManagerCollection.Get<SceneTransitionManager>().ShowPopup(PopupType.PlayerLevel);
        m_badge.SetVisible(false);
    }

    public void Update()
    {
        // If we are still within the lerp window, animation updates.
        if (m_progressTimeSeconds < LERP_SECONDS)
        {
            m_progressTimeSeconds += Time.deltaTime;
            ShowValue();
        }
    }

    #endregion Public Methods

    #region Private Methods

    private void ShowValue()
    {
        float lerpDelta = Mathf.Clamp01(m_progressTimeSeconds / LERP_SECONDS);
        // SmoothStep eases in and out. From 100 to 300, halfway through the second it gives 200.
        float currentXP = Mathf.SmoothStep(m_initialXP, m_targetXP, lerpDelta);

        // Update ui with current value.
        int flooredCurrentXP = Mathf.FloorToInt(currentXP);

        // Determine if the level might have changed since last frame.
        if (currentXP >= m_totalXpRequiredForNextDisplayLevel)
        {
            int currentLevel = m_playerLevel.DetermineLevel(flooredCurrentXP, out int levelRequiredXP, out int requiredXP);
            m_requiredXPAtCurrentDisplayLevel = requiredXP;
            m_currentDisplayLevel = currentLevel;

            // Sets the next recalculation point. For example, 250 - 50 + 200 = 400. Until the
            // animated value reaches that point, the cached level and requirement are reused.
            m_totalXpRequiredForNextDisplayLevel = flooredCurrentXP - levelRequiredXP + m_requiredXPAtCurrentDisplayLevel;
        }

        // Report leveled up here, because we've gone above the level up threshold e.g. ModulusRequired
        if (m_targetLevel != m_playerLevel.ViewedLevel && m_currentDisplayLevel == m_targetLevel)
        {
            // Raised on each redraw where the displayed level has reached a target that differs
            // from the viewed level.
            LeveledUp?.Invoke(m_playerLevel);
        }

        // Update level displayed.
        if (m_levelEmblemImage != null)
        {
            // Level 1 uses sprite 0. Level 0 clamps to the first sprite, and levels beyond the
            // array reuse the last one.
            int emblemIndex = Mathf.Clamp((int)m_currentDisplayLevel - 1, 0, m_levelEmblems.Length - 1);
            m_levelEmblemImage.sprite = m_levelEmblems[emblemIndex];
        }

        if (m_progressTimeSeconds >= LERP_SECONDS)
        {
            // Final value so animation has finished.
            m_playerLevel.ViewedXP = m_targetXP;
        }

        // Update progress bar.
        if (m_xpProgressFill != null && m_progressText != null)
        {
            // The ratio is shown only for a positive requirement below int.MaxValue. Otherwise
            // only the XP number appears with a full bar. For example, 250 of 400 fills 0.625.
            if (m_requiredXPAtCurrentDisplayLevel > 0 && m_requiredXPAtCurrentDisplayLevel < int.MaxValue)
            {
                m_progressText.SetText($"{flooredCurrentXP.ToStringStandard()}/{m_totalXpRequiredForNextDisplayLevel.ToStringStandard()}");
                float fillPercent = currentXP / m_totalXpRequiredForNextDisplayLevel;
                m_xpProgressFill.fillAmount = fillPercent;
            }
            else
            {
                m_progressText.SetText($"{flooredCurrentXP.ToStringStandard()}");
                m_xpProgressFill.fillAmount = 1;
            }
        }
    }

    #endregion Private Methods
}
