/*
 * Drives the heads-up display for a player-versus-player raid: the opponent title, faction,
 * emblem, score and timer, plus two rows of slots for raiders and spell cards. EnableUI fills the
 * header and slots from the current PvP raid and builds one effect object per spell card
 * definition. DisableUI empties the slots. Update advances slot timers while the raid is not
 * paused. Clicking a slot either spawns a raider or fires a spell card and puts the other slots
 * into cooldown; a slot that cannot act moves the camera back to the room the raid has reached.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Clicker.Core;

public class PVPRaidUI : MonoBehaviour
{

    [Header("Top bar")]
    [SerializeField]
    private GameObject m_topContainer;

    [SerializeField]
    private Text m_raidTimerText;
   
    [SerializeField]
    private Text m_titleText;

    [SerializeField]
    private GameObject m_badge;

    [SerializeField]
    private Text m_scoreText;

    [SerializeField]
    private Clickable m_pauseButton;

    [SerializeField]
    private GameObject m_keysContainer;

    [SerializeField]
    private GameObject m_spellCardEffectsContainer;

    [SerializeField]
    private Image m_emblemImage;

    /// <summary>
    /// Emblem sprites chosen by opponent level; see the clamp in EnableUI.
    /// </summary>
    [SerializeField]
    private Sprite[] m_emblems;

    [SerializeField]
    private List<FactionVisualElement.Pair> m_factions;

    [Header("Raiding Queue")]
    [SerializeField]
    private PVPMonsterPortrait[] m_raiderQueue;

    [SerializeField]
    private PVPSpellCardPortrait[] m_spellCardQueue;
    
    /// <summary>
    /// Effects matched to spell cards by Definition; RefreshSpellCardEffects keeps at most one per
    /// definition in the queue.
    /// </summary>
    [SerializeField]
    private List<SpellCardEffect> m_spellCardEffects = new List<SpellCardEffect>();

    private void OnEnable()
    {
        // The keys container is shown only while the energy manager still allows more keys to be
        // earned, checked each time the UI is enabled.
        bool showKeys = ManagerCollection.Get<EnergyManager>().CanEarnMoreKeys();
        m_keysContainer.SetActive(showKeys);

        // Subscribed here and removed in OnDisable so the handler is attached only while this
        // object is active.
        MelriLor.Core.Application.ApplicationPaused += OnApplicationPausedInternal;
    }

    private void OnDisable()
    {
        MelriLor.Core.Application.ApplicationPaused -= OnApplicationPausedInternal;
    }

    public void Start()
    {
        // Click handlers are attached once and are never removed in this class.
        for(int i = 0; i < m_raiderQueue.Length; ++i)
        {
            m_raiderQueue[i].Clicked += HandleRaiderSlotClicked;
        }

        for (int i = 0; i < m_spellCardQueue.Length; ++i)
        {
            m_spellCardQueue[i].Clicked += HandleSpellCardSlotClicked;
        }
    }

    public void Update()
    {
        if (!RaidManager.RaidShouldPause())
        {
            // The frame delta is read once so every slot's timer advances by the same step.
            float deltaTime = Time.deltaTime;
            for (int i = 0; i < m_raiderQueue.Length; ++i)
            {
                m_raiderQueue[i].UpdateTimer(deltaTime);
            }

            for (int i = 0; i < m_spellCardQueue.Length; ++i)
            {
                m_spellCardQueue[i].UpdateTimer(deltaTime);
            }
        }
    }

    public void EnableUI()
    {
        PVPAttackRaidManager pvpManager = ManagerCollection.Get<OnlineServiceManager>().AttackRaidManager;
        FactionsManager factionManager = ManagerCollection.Get<FactionsManager>();

        string opponentName = pvpManager.GetOpponentName();
        m_titleText.SetText(opponentName);

        m_badge.SetActive(pvpManager.IsOpponentSubscribed);

        // Every faction element is hidden first, so if no pair matches the raid faction, none
        // stays visible.
        foreach (FactionVisualElement.Pair faction in m_factions)
        {
            faction.element.SetActive(false);
        }

        FactionVisualElement.Pair pair = m_factions.Find(obj => obj.faction == factionManager.GetRaidFaction());
        if (pair != null) pair.element.SetActive(true);

        int level = pvpManager.GetOpponentLevel();
        // Level 1 maps to the first sprite; level 0 or lower clamps to index 0, and a level beyond
        // the array uses the last sprite (with 5 sprites, level 9 gives index 4).
        int clampedLevel = Mathf.Clamp(level - 1, 0, m_emblems.Length - 1);
        m_emblemImage.sprite = m_emblems[clampedLevel];

        // Entering remote-dungeon mode forces the top and bottom bars to UIStateFlags.None.
        SingletonInstance<UserInterfaceManager>.Instance.SetInRemoteDungeon(true);

        // Slots must be filled before effects are refreshed, since RefreshSpellCardEffects reads
        // the spell card slots' items.
        UpdateSpawnQueueUI();
        RefreshSpellCardEffects();
    }

    private void RefreshSpellCardEffects()
    {
        // First pass runs backwards so removing an entry does not skip the next one; it destroys
        // effects whose definition no filled slot holds.
        for(int i = m_spellCardEffects.Count - 1; i >= 0; --i)
        {
            bool found = false;
            for (int j = 0; j < m_spellCardQueue.Length; ++j)
            {
                if (m_spellCardQueue[j].Item != null && m_spellCardQueue[j].Item.Definition == m_spellCardEffects[i].Definition)
                {
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                Destroy(m_spellCardEffects[i].gameObject);
                m_spellCardEffects.Remove(m_spellCardEffects[i]);
            }
        }
        
        // Second pass reuses an existing effect with the same definition or creates one from the
        // card's visual template. Two slots holding the same definition share one effect, which is
        // initialised once per slot.
        for(int j = 0; j < m_spellCardQueue.Length; ++j)
        {
            PVPSpellCardPortrait portrait = m_spellCardQueue[j];
            if (portrait.Item == null) continue;

            SpellCardEffect effect = null;
            for (int i = m_spellCardEffects.Count -1; i >= 0; --i)
            {
                if(m_spellCardEffects[i].Definition == portrait.Item.Definition)
                {
                    effect = m_spellCardEffects[i];
                    break;
                }
            }

            if (effect == null)
            {
                SpellCardVisualDefinition visual = portrait.Item.VisualDefinition;
                GameObject template = visual.EffectTemplate;
                effect = Instantiate(template).GetComponent<SpellCardEffect>();
                // Passing false keeps the template's local layout under the container rather than
                // its world position.
                effect.transform.SetParent(m_spellCardEffectsContainer.transform, false);
                m_spellCardEffects.Add(effect);         
            }

            effect.Initialize(portrait.Item);
        }
    }

    public void DisableUI()
    {
        for (int i = 0; i < m_raiderQueue.Length; ++i)
        {
            m_raiderQueue[i].SetItem(null);
        }

        for (int i = 0; i < m_spellCardQueue.Length; ++i)
        {
            m_spellCardQueue[i].SetItem(null);
        }
       
        // Setting this to false does not restore the bars; the next SetUIState call does.
        SingletonInstance<UserInterfaceManager>.Instance.SetInRemoteDungeon(false);
    }

    public void UpdateScore()
    {
        PVPRaid raid = ManagerCollection.Get<RaidManager>().GetCurrentPvPRaid();
        // A negative RoomIndexReached is shown as 0.
        int score = Mathf.Max(0, raid.RoomIndexReached);
        SetScore(score);

        // For 125.7 seconds remaining: minutes = 2, accountedMinutes = 120, seconds = 5, displayed
        // as "2:05".
        int minutes = Mathf.FloorToInt(raid.TimeRemaining / 60f);
        float accountedMinutes = minutes * 60f;
        int seconds = Mathf.FloorToInt(raid.TimeRemaining - accountedMinutes);
        m_raidTimerText.text = string.Format("{0}:{1:00}", minutes, seconds);
        m_raidTimerText.Show();
    }

    public void SetScore(int score)
    {
        m_scoreText.SetText(score.ToString());
    }   

    private void HandleRaiderSlotClicked(PVPMonsterPortrait portrait)
    {
        RaidManager raidManager = ManagerCollection.Get<RaidManager>();
        // A slot on cooldown, already used, or empty does not spawn; the camera instead moves to
        // the room the raid has reached, over 0.2.
        if (portrait.SendCooldownRemainingSeconds > 0 || portrait.HasBeenTriggered || portrait.Item == null)
        {
            Raid raid = raidManager.GetCurrentPvPRaid();
            SingletonInstance<EnvironmentManager>.Instance.SmoothToRoom(raid.RoomIndexReached, 0.2f);
            return;
        }

        bool spawned = raidManager.SpawnPvPRaider(portrait.Item);
        if (spawned)
        {
            portrait.OnTriggered();
            // A successful spawn puts every raider slot into cooldown, the clicked one included.
            EnterRaiderCoolDown();
        }
        else
        {
            Raid raid = raidManager.GetCurrentPvPRaid();
            SingletonInstance<EnvironmentManager>.Instance.SmoothToRoom(raid.RoomIndexReached, 0.2f);
        }

        // The poke sound plays whether or not the spawn succeeded.
        ManagerCollection.Get<CollectionSoundManager>().PlayPokeSound(portrait.Item, CollectionAudioKey.Poke, false);
    }

    private void EnterRaiderCoolDown()
    {
        for(int i =0;i < m_raiderQueue.Length;++i)
        {
            m_raiderQueue[i].EnterCooldown();
        }
    }
    
    private void HandleSpellCardSlotClicked(PVPSpellCardPortrait portrait)
    {
        RaidManager raidManager = ManagerCollection.Get<RaidManager>();
        if (portrait.SendCooldownRemainingSeconds > 0 || portrait.HasBeenTriggered || portrait.Item == null)
        {
            Raid raid = raidManager.GetCurrentPvPRaid();
            SingletonInstance<EnvironmentManager>.Instance.SmoothToRoom(raid.RoomIndexReached, 0.2f);
            return;
        }

        // Every effect whose definition matches the card is triggered.
        for(int i=0;i < m_spellCardEffects.Count; ++i)
        {
            if(m_spellCardEffects[i].Definition == portrait.Item.Definition)
            {
                m_spellCardEffects[i].TriggerEffect();
            }
        }

        portrait.OnTriggered();

        // Each remaining slot that holds an item and does not report HasBeenTriggered enters
        // cooldown; if no such slot exists, all spell card slots are emptied.
        bool othersAreUntriggered = true;
        for(int i =0; i < m_spellCardQueue.Length; ++i)
        {
            if(!m_spellCardQueue[i].HasBeenTriggered && m_spellCardQueue[i].Item != null)
            {
                m_spellCardQueue[i].EnterCooldown();
                othersAreUntriggered = false;
            }
        }

        if(othersAreUntriggered)
        {
            for (int i = 0; i < m_spellCardQueue.Length; ++i)
            {
                m_spellCardQueue[i].SetItem(null);
            }
        }
    }

    private void UpdateSpawnQueueUI()
    {
        PVPRaid raid = ManagerCollection.Get<RaidManager>().GetCurrentPvPRaid();

        // When the raid is not raiding, the slots keep whatever they held.
        if (RaidManager.IsRaiding(raid))
        {
            int spawnqueue = raid.RaidingParty.SpawnQueueCount();
            // Raider slots fill from the front of the spawn queue, up to the number of slots;
            // slots past the queue length are cleared. With 2 queued and 4 slots, slots 2 and 3
            // are emptied.
            for(int i =0, count = Mathf.Min(spawnqueue, m_raiderQueue.Length); i < count; ++i)
            {
                m_raiderQueue[i].SetItem(raid.RaidingParty.GetCharacterInSpawnQueue(i));
            }
            for (int i = spawnqueue; i < m_raiderQueue.Length; ++i)
            {
                m_raiderQueue[i].SetItem(null);
            }

            for(int i=0; i < m_spellCardQueue.Length; ++i)
            {
                if(i<raid.SpellCards.Count)
                {
                    m_spellCardQueue[i].SetItem(raid.SpellCards[i]);
                }
                else
                {
                    m_spellCardQueue[i].SetItem(null);
                }
            }
        }
    }

    public void Pause()
    {
        ManagerCollection.Get<SceneTransitionManager>().ShowPopup(PopupType.PvPBattlePause);
    }

    /// <summary>
    /// Only a pause opens the pause popup; resuming does nothing here.
    /// </summary>
    private void OnApplicationPausedInternal(bool paused)
    {
        if(paused)
        {
            Pause();
        }
    }
}
