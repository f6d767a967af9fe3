using System;
using MelriLor.Core.Storage;
using UnityEngine;
using System.Diagnostics;
using Fabric.Crashlytics;

/// <summary>
/// A spell card for gameplay including runtime spell effects. 
/// </summary>
public class SpellCard : ISpellCaster, IProfileDelegate, ICollectable, ISpellLocation, IDataBasedUnit
{
    public Action DuplicatesChanged;
    public Action NewStatusChanged;

    /// <summary>
    /// Subscribing always throws NotSupportedException and unsubscribing is ignored, so callers
    /// must not attach handlers to a card.
    /// </summary>
    public event Action<DamageInfo> Hurt
    {
        add { throw new NotSupportedException(); }
        remove { }
    }

    /// <summary>
    /// The currently active Spell for this card if it has changed, otherwise the base.
    /// </summary>
    public ISpell ActiveSpell
    {
        get { return m_activeSpell; }
    }

    /// <summary>
    /// The internal definition of this Spell, containing static data shared between all instances of this spell card.
    /// </summary>
    public SpellCardDefinition Definition
    {
        get { return m_definition; }
    }

    /// <summary>
    /// Internal definition of all of the visual assets that this Spell Card uses for each mode
    /// </summary>
    public SpellCardVisualDefinition VisualDefinition
    {
        get { return m_visualsDefinition; }
    }

    /// <summary>
    /// Any state ordered at or above Unlocked counts as unlocked, so Owned must stay after Unlocked
    /// in LockState.
    /// </summary>
    public bool IsUnlocked
    {
        get { return m_lockState >= LockState.Unlocked; }
    }

    public bool CanBeUnlocked
    {
        get { return m_lockState == LockState.Locked; }
    }

    public bool IsOwned
    {
        get { return m_lockState == LockState.Owned; }
    }

    /// <summary>
    /// The amount of duplicates of this spell card that are currently owned by the player.
    /// Used to determine if the level can be improved and is a good indicator of the player's investment into this spell card.
    /// </summary>
    public int Duplicates
    {
        get { return m_duplicates; }
    }

    public bool IsNew
    {
        get { return m_isNew; }
    }

    public bool HasSeenInCollection
    {
        get { return m_hasSeenInCollection; }
    }

    /// <summary>
    /// The current level of this spell card. 
    /// </summary>
    public int Level
    {
        get { return m_level; }
    }

    /// <summary>
    /// The maximum level which the spell card may ever reach.
    /// </summary>
    public int MaxLevel
    {
        get { return m_definition.MaxLevel; }
    }

    /// <summary>
    /// The id of this spell card's definition.
    /// </summary>
    public string Id
    {
        get { return m_definition.ID; }
    }

    /// <summary>
    /// The rarity of this spell card.
    /// </summary>
    public Rarity Rarity
    {
        get { return m_definition.Rarity; }
    }

    public int FirstTimeWeight
    {
        get { return m_unlockDefinition.FirstTimeWeight; }
    }

    public int Weight
    {
        get { return m_unlockDefinition.Weight; }
    }

    public bool IsLimitedEdition
    {
        get { return false; }
    }

    private SpellCardManager m_manager;
    private SpellCardDefinition m_definition;
    private SpellCardUnlockDefinition m_unlockDefinition;
    private SpellCardVisualDefinition m_visualsDefinition;
    private SpellCardLevelDefinition m_levelData;

    private LockState m_lockState;
    private bool m_isNew;
    private bool m_hasSeenInCollection;

    private string m_profileKey;
    private int m_duplicates;
    private int m_level;

    protected ISpell m_activeSpell;

    /// <summary>
    /// Initializes a new SpellCard based on a defintion and an assumption of level 0.
    /// </summary>
    /// <param name="spellCardManager"></param>
    /// <param name="definition"></param>
    /// <param name="visualsDefintion"></param>
    public SpellCard(SpellCardManager spellCardManager, SpellCardDefinition definition, SpellCardVisualDefinition visualsDefintion, SpellCardUnlockDefinition unlockDefinition, int level)
    {
        // Saved data is stored under this key, so changing the prefix or a definition ID orphans
        // existing saves.
        m_profileKey = string.Format("SPC-{0}", definition.ID);
        m_manager = spellCardManager;
        m_level = level;
        m_definition = definition;
        m_unlockDefinition = unlockDefinition;
        m_visualsDefinition = visualsDefintion;
        // The spell is created here because LoadProfile and SaveProfile delegate to it and need it
        // to exist first.
        m_activeSpell = SpellFactory.CreateFromDefinitionID(this, m_definition.SpellID);
    }

    #region ISaveLoadable
    /// <summary>
    /// Loads the profile for this spell card from the device's save storage.
    /// </summary>
    public void LoadProfile()
    {
        DictionaryValue spellCardValue;
        // A stored profile overrides the constructor's level; a missing Level entry falls back to
        // 1.
        if (KeyValueStorage.TryGetKeyValue(m_profileKey, out spellCardValue))
        {
            m_lockState = (LockState)(spellCardValue.Get<int>("LockState"));
            m_duplicates = spellCardValue.Get<int>("Duplicates");
            m_isNew = spellCardValue.Get<bool>("IsNew");
            m_hasSeenInCollection = spellCardValue.Get<bool>("HasSeenInCollection");
            m_level = spellCardValue.Get<int>("Level", 1);

            m_activeSpell.LoadProfile(spellCardValue);
        }
        else
        {
            // With no saved profile the card starts locked at level 1, whatever level the
            // constructor received.
            m_lockState = LockState.Locked;
            m_duplicates = 0;
            m_isNew = false;
            m_hasSeenInCollection = false;
            m_level = 1;
        }
    }

    /// <summary>
    /// Saves this profile to the device's storage. Care should be had here to kick off saves less frequently.
    /// </summary>
    public void SaveProfile()
    {
        DictionaryValue container = KeyValueStorage.GrabDictionary(m_profileKey);
        // Clearing first ensures no stale keys survive; these key names must match the ones
        // LoadProfile reads.
        container.BulkClear();

        container.BulkSet("Level", Level);
        container.BulkSet("LockState", (int)m_lockState);
        container.BulkSet("Duplicates", m_duplicates);
        container.BulkSet("IsNew", m_isNew);
        container.BulkSet("HasSeenInCollection", m_hasSeenInCollection);

        // The spell writes into the same container, so this must happen before FinishBulk.
        m_activeSpell.SaveProfile(container);

        container.FinishBulk();
    }

    public void UpdateTime(double deltaTime)
    {
        m_activeSpell.UpdateTime(deltaTime);
    }

    public void AddTime(double deltaTime)
    {
    }

    public void PostLoadProfile()
    {
    }
    #endregion

    public void Unlock()
    {
        m_lockState = LockState.Unlocked;
    }

    /// <summary>
    /// A Means to adopt a Spell even if it is not known.
    /// </summary>
    public void Adopt()
    {
        // Acts only on the first transition to Owned, so mission and tracking events fire once per
        // card.
        if (m_lockState != LockState.Owned)
        {
            m_isNew = true;
            m_lockState = LockState.Owned;

            if (NewStatusChanged != null)
            {
                NewStatusChanged();
            }

            ManagerCollection.Get<MissionManager>().Tracker.OnOwnNewICollectable(this);
            Tracking.Instance.OnSpellCardAcquired(this);

            SingletonInstance<Profile>.Instance.QueueSave(this);
        }
    }

    public int CalculateTotalDuplicatesAcquired()
    {
        if (m_manager == null)
        {
            Crashlytics.RecordCustomException("CalculateTotalDuplicatesAcquiredException", "Missing manager", new StackTrace());
        }
        if (m_manager.SpellCardLevelDatabase == null)
        {
            Crashlytics.RecordCustomException("CalculateTotalDuplicatesAcquiredException", "Missing database", new StackTrace());
        }
        int totalDuplicates = Duplicates;
        // Sums NextLevelCost for levels 1 through the current level - 1, the levels already paid
        // for. Example: level 3 adds the costs of levels 1 and 2 to the current duplicates.
        int level = Mathf.Min(m_level, m_manager.SpellCardLevelDatabase.Count);
        for (int i = 1; i < level; ++i)
        {
            SpellCardLevelDefinition dataForLevel = m_manager.SpellCardLevelDatabase.GetDataForLevel(i);
            if (dataForLevel == null)
            {
                Crashlytics.RecordCustomException("CalculateTotalDuplicatesAcquiredException", "Missing level data for index: " + i, new StackTrace());
            }
            // Rarities other than Common, Rare and Epic add nothing to the total.
            switch (m_definition.Rarity)
            {
                case Rarity.Common:
                    totalDuplicates += dataForLevel.NextLevelCostCommon;
                    break;
                case Rarity.Rare:
                    totalDuplicates += dataForLevel.NextLevelCostRare;
                    break;
                case Rarity.Epic:
                    totalDuplicates += dataForLevel.NextLevelCostEpic;
                    break;
            }
        }

        return totalDuplicates;
    }

    public int DuplicatesRequiredForNextLevel()
    {
        var levelData = GetLevelData();
        // Stays -1 when the rarity is none of the three handled cases.
        int cost = -1;
        switch (m_definition.Rarity)
        {
            case Rarity.Common:
                cost = levelData.NextLevelCostCommon;
                break;
            case Rarity.Rare:
                cost = levelData.NextLevelCostRare;
                break;
            case Rarity.Epic:
                cost = levelData.NextLevelCostEpic;
                break;
        }
        return cost;
    }

    /// <summary>
    /// Tests whether we can upgrade based on what we have
    /// </summary>
    /// <returns></returns>
    public bool CanLevelUp()
    {
        if (!IsLevelMaxed())
        {
            int cost = DuplicatesRequiredForNextLevel();

            if (m_duplicates >= cost)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Levels up a card and recalculates the attack stats of it.
    /// </summary>
    public void LevelUp()
    {
        if (CanLevelUp())
        {
            var cost = DuplicatesRequiredForNextLevel();

            // Duplicates and level change before the spell recalculates, so its multipliers
            // reflect the new level; GetLevelData refetches because the cached level no longer
            // matches.
            m_duplicates -= cost;
            m_level++;

            if (DuplicatesChanged != null)
            {
                DuplicatesChanged();
            }

            m_activeSpell.RecalculateLevelMultipliers();

            m_manager.OnSpellCardPurchasedEvent(this, 1);
            ManagerCollection.Get<MissionManager>().Tracker.OnICollectableLevelUp(this, 1);

            SingletonInstance<Profile>.Instance.QueueSave(this);
        }
    }

    /// <summary>
    /// Adds the given duplicates quantity onto this spell card.
    /// </summary>
    /// <param name="quantity"></param>
    public void AddDuplicates(int quantity)
    {
        // Duplicates added to a locked card are discarded.
        if (m_lockState >= LockState.Unlocked)
        {
            // On first ownership one copy becomes the card itself. Example: adding 3 to an
            // unlocked card adopts it and leaves 2 duplicates.
            if (m_lockState != LockState.Owned)
            {
                Adopt();
                m_duplicates = (quantity - 1);
            }
            else
            {
                m_duplicates += quantity;
            }
            if (DuplicatesChanged != null)
            {
                DuplicatesChanged();
            }

            // Adopt may already have queued a save; this one also covers the duplicate change.
            SingletonInstance<Profile>.Instance.QueueSave(this);
        }
    }

    public void SetLevel(int level)
    {
        // Only caps at MaxLevel; there is no lower bound, and no save or multiplier recalculation
        // happens here.
        m_level = Mathf.Min(level, MaxLevel);
    }

    public bool IsLevelMaxed()
    {
        bool MaxLevel = (m_level >= this.MaxLevel);
        return MaxLevel;
    }

    #region ISpellCaster

    public Teams Team
    {
        // Evaluated on every access, so the team follows whichever dungeon is current at cast
        // time. A card is cast with the raiders, so its team is theirs (Raider.Team).
        get { return ManagerCollection.Get<CharacterManager>().InOwnDungeon ? Teams.Enemy : Teams.Player; }
    }

    public bool IsAllowedToCastSpells()
    {
        return true;
    }

    public bool ShouldAutoCastCastableSpells()
    {
        return false;
    }

    public bool IsAlive()
    {
        return true;
    }

    public int MaxHealth
    {
        // Example: base health 100 with multiplier 1.5 gives 150; fractions are floored.
        get { return Mathf.FloorToInt(m_definition.BaseSpellHealth * GetLevelData().SpellHealthMultiplier); }
    }

    public void OnSpellCast(ISpell spell)
    {
    }

    public void OnSpellEffectApplied(OngoingEffect effect, ISpellTarget target)
    {
    }
    #endregion

    #region ISpellTarget

    public int GenerateRandomUnmodifiedAttackDamage()
    {
        // The integer Range excludes its upper bound, so adding 1 lets the max be rolled. Example:
        // min 5, max 8 gives 5 to 8.
        return UnityEngine.Random.Range(DetermineMinDamage(), DetermineMaxDamage() + 1);
    }

    public int DetermineMinDamage()
    {
        int dmg = m_definition.BaseSpellDamageMin;

        SpellCardLevelDefinition levelData = GetLevelData();
        // Without level data the unscaled base value is used. Example: base 10 with multiplier
        // 1.25 gives 12 after flooring.
        if (levelData != null)
        {
            dmg = Mathf.FloorToInt(m_definition.BaseSpellDamageMin * levelData.SpellDamageMinMultiplier);
        }
        return dmg;
    }

    public int DetermineMaxDamage()
    {
        int dmg = m_definition.BaseSpellDamageMax;

        SpellCardLevelDefinition levelData = GetLevelData();
        if (levelData != null)
        {
            dmg = Mathf.FloorToInt(m_definition.BaseSpellDamageMax * levelData.SpellDamageMaxMultiplier);
        }

        return dmg;
    }

    public float ModifyAttackDamage(float baseDamage)
    {
        return baseDamage;
    }
    #endregion

    #region ISpellLocation
    public float RoomPosition
    {
        get { return 0f; }
    }

    public int RoomIndex
    {
        get { return 0; }
    }

    public int EnvironmentIndex
    {
        get { return 0; }
    }
    #endregion

    #region SpellCardSpecific
    public SpellCardLevelDefinition GetLevelData()
    {
        // The cache is refreshed whenever the level changes, so it never serves data for a stale
        // level.
        if (m_levelData == null || m_levelData.Level != m_level)
        {
            m_levelData = m_manager.SpellCardLevelDatabase.GetDataForLevel(m_level);
        }

        // May still return null after logging; callers that dereference it must handle that case.
        if (m_levelData == null)
        {
            DKCLog.Error("No level data for level " + m_level);
        }

        return m_levelData;
    }

    public override string ToString()
    {
        return string.Format("SpellCard {0}", Definition.ID);
    }

    public float DeterminePowerLevel()
    {
        SpellCardLevelDefinition levelData = GetLevelData();

        // Example: base power 20 with multiplier 1.5 gives 30.
        var powerLevel = m_definition.BasePowerLevel * levelData.PowerLevelMultiplier;
        return powerLevel;
    }
    #endregion

    public void CastSpell()
    {
        m_activeSpell.PlayerCast();
        ManagerCollection.Get<SoundManager>().PlaySoundType(m_visualsDefinition.AttackSound);
        ManagerCollection.Get<CollectionSoundManager>().PlaySound(CollectionAudioKey.Attack, this);
    }

    public void MarkSeenInCollection()
    {
        // Applies only while the card is new and not yet seen, so a save is queued only on an
        // actual change.
        if (!m_isNew || m_hasSeenInCollection)
        {
            return;
        }

        m_hasSeenInCollection = true;
        SingletonInstance<Profile>.Instance.QueueSave(this);
    }

    public void ClearNewFlag()
    {
        if (m_isNew)
        {
            // Clearing the new flag also marks the card as seen, so MarkSeenInCollection will not
            // act afterwards.
            m_hasSeenInCollection = true;
            m_isNew = false;
            if (NewStatusChanged != null)
            {
                NewStatusChanged();
            }

            SingletonInstance<Profile>.Instance.QueueSave(this);
        }
    }
}
