/*
 * Drives the on-screen countdown to the next AI raid: it shows the remaining time, the
 * premium-currency cost to skip the wait (or a free label), and rarity-based colours, wave number
 * and crown for the upcoming raid. Initialise caches the managers and subscribes to raid, audit,
 * prestige, environment and game-area events; those handlers decide whether the countdown runs and
 * call Show, which stores the request to be visible, recomputes visibility from game state and
 * refreshes the visuals. Update then ticks text and cost each frame, and TryTappingRaidTimer turns
 * a screen tap into either starting a due raid or paying to skip the wait.
 */
using UnityEngine;
using UnityEngine.UI;

public class RaidTimerButton : MonoBehaviour, IInitialised
{
    [SerializeField] private GameObject m_container;
    [SerializeField] private Text m_timerText;
    [SerializeField] private Text m_costTexts;
    [SerializeField] private Text m_waveText;
    [SerializeField] private GameObject m_costContainer;
    [SerializeField] private GameObject m_freeTextObject;

    [SerializeField] private Image m_primaryColour;
    [SerializeField] private Image m_secondaryColour;
    [SerializeField] private Image m_tertiaryColour;
    [SerializeField] private Image m_lineworkColour;
    [SerializeField] private Image m_crownSprite;

    [SerializeField] private CharacterBounds m_characterBounds;

    /// <summary>
    /// Set by Initialise; Update does nothing until then because the cached managers are still
    /// null.
    /// </summary>
    private bool m_loaded = false;
    private bool m_showTimeToNextRaid = true;
    private bool m_readyToStartRaid;

    /// <summary>
    /// What the last Show call asked for; Refresh combines it with the live game conditions.
    /// </summary>
    private bool m_shouldShow;

    private float m_highestRaidTimer = 10.0f;

    private RaidTimerDefinition m_uiDefinition;

    private AuditManager.NextAuditInfo m_cachedNextRaidInfo;

    /// <summary>
    /// -1 is never a computed cost, so the next Update sees a change and rewrites the cost display.
    /// </summary>
    private int m_startCost = -1;
    /// <summary>
    /// Last whole second written to the timer text, so the text is not rewritten every frame.
    /// </summary>
    private int m_lastSeconds = -1;

    private float m_skipCostPerSecond = -1.0f;

    private GameAreaManager m_gameAreaManager;
    private AuditManager m_auditManager;
    private RaidManager m_raidManager;
    private CharacterManager m_characterManager;

    public void Initialise()
    {
        ManagerCollection.Get<PrestigeManager>().OnPrestigeVisualPass += OnPrestige;

        m_skipCostPerSecond = ManagerCollection.Get<MiscValuesManager>().TimerValues.AIRaidSkipCostPerSecond;

        m_gameAreaManager = ManagerCollection.Get<GameAreaManager>();
        m_auditManager = ManagerCollection.Get<AuditManager>();
        m_raidManager = ManagerCollection.Get<RaidManager>();
        m_characterManager = App.Get<CharacterManager>();

        m_raidManager.OnRaidStarted += OnRaidStarted;
        m_raidManager.OnRewardsClaimed += OnRewardsClaimed;
        m_raidManager.OnRaidStatusUpdated += OnRaidStatusUpdated;

        m_auditManager.OnRaidTimerStarted += OnRaidTimerStarted;

        SingletonInstance<EnvironmentManager>.Instance.OnEnvironmentIndexChanged += OnOnEnvironmentChanged;

        m_gameAreaManager.OnGameAreaUpdated += OnAreaUpdated;

        m_loaded = true;
    }

    /// <summary>
    /// Uses the managers cached by Initialise, so it expects Initialise to have run first.
    /// </summary>
    public void Shutdown()
    {
        m_gameAreaManager.OnGameAreaUpdated -= OnAreaUpdated;
        ManagerCollection.Get<PrestigeManager>().OnPrestigeVisualPass -= OnPrestige;
        m_raidManager.OnRaidStarted -= OnRaidStarted;
        m_raidManager.OnRewardsClaimed -= OnRewardsClaimed;
        m_raidManager.OnRaidStatusUpdated -= OnRaidStatusUpdated;
        m_auditManager.OnRaidTimerStarted -= OnRaidTimerStarted;

        SingletonInstance<EnvironmentManager>.Instance.OnEnvironmentIndexChanged -= OnOnEnvironmentChanged;
    }

    private void OnAreaUpdated(IGameAreaState state)
    {
        if (state.GameArea == GameAreas.IAPStore)
        {
            if (state.IsAvailable)
            {
                // Forcing a mismatch makes the next Update redraw the cost labels now that the
                // store is open.
                m_startCost = -1;
            }
        }
        else if (state.GameArea == GameAreas.PvPRaids)
        {
            Refresh();
        }
    }

    private void OnRaidTimerStarted()
    {
        m_showTimeToNextRaid = true;

        // Shown only when the environment now in view is where the next raid will happen.
        Show(EnvironmentManager.CurrencyGeneratorList.Index == m_auditManager.NextRaidLocationIndex);
    }

    public void OnRaidStatusUpdated(Raid raid)
    {
        // Stops the countdown and cost updates in Update while the raid is in progress.
        m_showTimeToNextRaid = false;
    }

    private void OnPrestige()
    {
        m_showTimeToNextRaid = true;
        m_highestRaidTimer = 0.0f;

        Show(true);
    }

    public void OnRaidStarted(Raid raid)
    {
        m_showTimeToNextRaid = false;
        m_highestRaidTimer = 0.0f;

        Show(true);
    }

    public void OnRewardsClaimed()
    {
        m_showTimeToNextRaid = true;

        Show(true);
    }

    private void OnOnEnvironmentChanged()
    {
        Show(EnvironmentManager.CurrencyGeneratorList.Index == m_auditManager.NextRaidLocationIndex);
    }

    void Update()
    {
        //Timer
        if (!m_showTimeToNextRaid || !m_loaded) return;

        var seconds = m_auditManager.SecondsRemainingBeforeNextAudit;
        if (seconds >= 0)
        {
            if (seconds > m_highestRaidTimer)
                m_highestRaidTimer = (float)seconds;

            // Example: 12.7 and 12.2 both floor to 12, so the text is written once; at 11.9 it
            // floors to 11 and is written again.
            var second = Mathf.FloorToInt((float)seconds);

            if (m_lastSeconds != second)
            {
                m_timerText.SetText(seconds.TimeToString());
                m_lastSeconds = second;
            }

            m_readyToStartRaid = false;
        }
        else
        {
            // A negative remaining time means the raid is due, so a tap starts it without any
            // charge.
            m_readyToStartRaid = true;
        }

        //Cost Buttons
        if (m_gameAreaManager != null && m_gameAreaManager.GetArea(GameAreas.IAPStore).IsAvailable)
        {
            // Negative time clamps to zero. With a skip cost of 0.5 per second, 30 seconds gives
            // 15; 1.9 seconds gives 0.95, floored to 0, which shows the free label.
            var startSeconds = m_auditManager.SecondsRemainingBeforeNextAudit > 0.0f ? m_auditManager.SecondsRemainingBeforeNextAudit : 0.0f;
            var newCost = Mathf.FloorToInt((float) startSeconds * m_skipCostPerSecond);
            if (m_startCost != newCost)
            {
                m_startCost = newCost;
                if (newCost == 0)
                {
                    m_freeTextObject.SetActive(true);
                    m_costContainer.SetActive(false);
                }
                else
                {
                    m_costContainer.SetActive(true);
                    m_costTexts.SetText(m_startCost.CurrencyToString());
                    m_freeTextObject.SetActive(false);
                }
            }
            
        }
        else
        {
            // Without the store, neither a price nor the free label is shown.
            m_costContainer.SetActive(false);
            m_freeTextObject.SetActive(false);
        }
    }

    private void RefreshVisuals()
    {
        // All work is skipped while the cached info still describes the next audit.
        if (m_auditManager.IsNextAudit(m_cachedNextRaidInfo)) return;

        //Next Raid
        var nextAuditInfo = m_auditManager.NextAuditDefinition();
        if (!nextAuditInfo.IsValid()) return;

        if (m_cachedNextRaidInfo.IsValid() &&
            m_cachedNextRaidInfo.Definition.ID == nextAuditInfo.Definition.ID) return;

        // Cached before the UI definition lookup, so if no definition exists for the rarity the
        // same raid is not looked up again and the colours keep their previous values.
        m_cachedNextRaidInfo = nextAuditInfo;

        var characters = m_cachedNextRaidInfo.Definition.RaiderDefinitions;
        // The first raider decides the rarity, so the raider list must hold at least one entry.
        var raidDefinition = m_characterManager.CharacterDatabase.GetDefinitionByStringId(characters[0].Id);
        var rarity = raidDefinition.Rarity;
        m_uiDefinition = m_auditManager.RaidTimerDatabase.GetDefinitionByRarity(rarity);

        if (m_uiDefinition == null) return;

        m_primaryColour.color = m_uiDefinition.PrimaryColour;
        m_secondaryColour.color = m_uiDefinition.SecondaryColour;
        m_tertiaryColour.color = m_uiDefinition.TertiaryColour;
        m_lineworkColour.color = m_uiDefinition.Linework;

        //make it 1-indexed for UI
        m_waveText.text = (m_cachedNextRaidInfo.RaidIndex + 1).ToString();

        bool show = false;

        //There should only be 1 prince on the raid
        for (int i = 0; i < characters.Count; i++)
        {
            // Any raider whose string id contains "prince" turns the crown on; the loop stops at
            // the first match.
            show = IsPrince(characters[i].Id);
            if (show)
            {
                break;
            }
        }

        m_crownSprite.gameObject.SetActive(show);
        m_crownSprite.sprite = m_uiDefinition.CrownSprite;
    }

    private bool IsPrince(string p)
    {
        // Case-sensitive ordinal substring test, so an id such as "Prince_01" would not match.
        return p.Contains("prince");
    }

    public bool TryTappingRaidTimer(Vector3 tappedScreenPosition)
    {
        if (m_characterBounds == null)
            return false;

        if (m_container.gameObject.activeInHierarchy != true)
            return false;

        // Taps count only while viewing the environment where the next raid happens.
        if(m_auditManager.NextRaidLocationIndex != EnvironmentManager.CurrentEnvironmentIndex)
            return false;

        Vector3 worldPoint = transform.position;

        Camera environmentCamera = SingletonInstance<Cameras>.Instance.EnvironmentCamera;
        // Putting the point on the near clip plane gives the ray its start; only x and y come from
        // the tap.
        tappedScreenPosition = new Vector3(tappedScreenPosition.x, tappedScreenPosition.y, environmentCamera.nearClipPlane);

        //Take into account being forward of the character plane
        Ray ray = environmentCamera.ScreenPointToRay(tappedScreenPosition);
        Transform floor = EnvironmentManager.GetFloor(-1).RoomUIContainer;
        // The ray is intersected with the plane of floor -1's room UI container; if it misses, for
        // example when parallel, the button's own position is tested instead.
        Plane plane = new Plane(floor.forward, floor.position);
        if (plane.Raycast(ray, out float distance))
        {
            worldPoint = ray.GetPoint(distance);
        }

        Bounds bounds = m_characterBounds.GetBounds();
        // Copying the bounds' centre z means only x and y decide whether the tap hits.
        worldPoint.z = bounds.center.z;

        if (bounds.Contains(worldPoint))
        {
            _OnRaidTimerTapped();
            return true;
        }

        return false;
    }

    public void _OnRaidTimerTapped()
    {
        //If we're about to spawn then just start the raid
        if(m_readyToStartRaid)
        {
            // A due raid starts at once, with no store check and no charge.
            m_characterBounds.enabled = false;
            m_auditManager.StartAudit();
            return;
        }

        if (!m_gameAreaManager.GetArea(GameAreas.IAPStore).IsAvailable)
            return;

        Wallet wallet = SingletonInstance<Profile>.Instance.GetWallet(Currency.PremiumCurrency);

        // Charges the cost last computed by Update; if the wallet cannot pay, the not-enough-gems
        // popup appears and the raid does not start.
        if (wallet.Spend(m_startCost, EconomyTracking.Context.Start_Raid))
        {
            m_auditManager.StartAudit();
        }
        else
        {
            ManagerCollection.Get<SceneTransitionManager>().ShowPopup(PopupType.NotEnoughGems);
        }
    }

    private void Show(bool show)
    {
        m_shouldShow = show;
        // Both the visibility check and the visual refresh run on every Show, even when the
        // container ends up hidden.
        Refresh();

        RefreshVisuals();
    }

    private void Refresh()
    {
        bool showBecauseCanAttack = !ManagerCollection.Get<CharacterManager>().InPvPDefenseSetup;
        // All conditions must hold: Show asked for it, PvE raids are unlocked, no raid is running,
        // enough rooms are unlocked for audits, the current environment hosts the next raid, and
        // the player is not in PvP defence setup.
        bool visible = m_shouldShow && m_gameAreaManager.GetArea(GameAreas.PvERaids).IsAvailable && !m_raidManager.IsInRaid() && m_auditManager.AreEnoughRoomsUnlockedForAuditsAnywhere() && EnvironmentManager.CurrentEnvironmentIndex == m_auditManager.NextRaidLocationIndex && showBecauseCanAttack;
        m_container.gameObject.SetActive(visible);
    }
}
