/*
 * Turns reward definitions into concrete reward contents and applies them to the player's profile.
 * CreateRewardContents rolls currency amounts from each definition's ranges and scales part of the
 * soft currency by current generator output. It then picks characters, traps and spells through
 * GetCharacterRewards and GenerateCollectableRewards, which choose unlocked, unmaxed collectables
 * of the requested rarity and merge repeated IDs. ApplyRewardContents credits the wallets, unlocks
 * and upgrades each rewarded item, and processes the profile's save queue. LoadData fills the ID
 * lookup used by FindReward, and Initialise caches the managers that CreateRewardContents reads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Clicker.Core;

public class RewardManager : MonoBehaviour, IDataLoadable, IInitialised 
{
    private CharacterManager              m_characterManager;
    private SpellCardManager              m_spellCardManager;
    private TrapManager                   m_trapManager;

    private RewardDatabase                m_database;
    private RewardDefinition              m_defaultReward;
    private Dictionary<string, RewardDefinition> m_rewardLookup = new Dictionary<string, RewardDefinition>();
    /// <summary>
    /// Used only for the two continuous soft-currency rolls. Integer amounts, duplicate counts and
    /// chance rolls come from UnityEngine.Random instead.
    /// </summary>
    private System.Random m_random;

    public Dictionary<string, RewardDefinition> RewardLookup => m_rewardLookup;

    void Awake()
    {
        // Seeds from the current UTC tick count truncated to int, so each run gets a different
        // sequence.
        m_random = new System.Random((int)DateTime.UtcNow.Ticks);
    }

    /// <summary>
    /// CreateRewardContents reads these cached managers, so it relies on Initialise having run. The
    /// Apply methods fetch their managers from ManagerCollection on every call instead.
    /// </summary>
    public void Initialise()
    {
        m_characterManager       = ManagerCollection.Get<CharacterManager>();
        m_spellCardManager       = ManagerCollection.Get<SpellCardManager>();
        m_trapManager            = ManagerCollection.Get<TrapManager>();
    }

    /// <summary>
    /// Credits four wallets with the given context and applies the character, trap, spell and pet
    /// lists in that order. It then processes the profile save queue right away instead of leaving
    /// it queued.
    /// </summary>
    public void ApplyRewardContents(RewardContent contents, EconomyTracking.Context context)
    {
        SingletonInstance<Profile>.Instance.GetWallet(Currency.SoftCurrency).Add(contents.SoftCurrency, context);
        SingletonInstance<Profile>.Instance.GetWallet(Currency.PremiumCurrency).Add(contents.PremiumCurrency, context);
        SingletonInstance<Profile>.Instance.GetWallet(Currency.PrestigeCurrency).Add(contents.PrestigeCurrency, context);
        SingletonInstance<Profile>.Instance.GetWallet(Currency.RaidKeyCurrency).Add(contents.RaidKeysCurrency, context);

        for (int i = 0; i < contents.Characters.Count; i++)
        {
            var reward = contents.Characters[i];
            ApplyCharacterReward(reward);
        }

        for (int i = 0; i < contents.Traps.Count; i++)
        {
            var reward = contents.Traps[i];
            ApplyTrapReward(reward);
        }

        for (int i = 0; i < contents.Spells.Count; i++)
        {
            var reward = contents.Spells[i];
            ApplySpellReward(reward);
        }

        for (int i = 0; i < contents.Pets.Count; i++) 
        {
            var reward = contents.Pets[i];
            ApplyPetReward(reward); 
        }

        SingletonInstance<Profile>.Instance.ProcessSaveQueueNow();
    }

    /// <summary>
    /// An ID with no matching defender is ignored. A locked defender is unlocked first, so a reward
    /// with zero duplicates and zero levels still unlocks it.
    /// </summary>
    private void ApplyCharacterReward(CharacterReward reward)
    {
        Defender defender = ManagerCollection.Get<CharacterManager>().GetDefenderByStringId(reward.ID);

        if (defender == null)
        {
            return;
        }

        if (!defender.IsUnlocked)
        {
            defender.Unlock();
        }

        // Add mode stacks on the current values. For example, 2 duplicates and 3 levels on a level
        // 5 defender add 2 duplicates and set level 8.
        if (reward.Type == CharacterReward.RewardType.Add)
        {
            if (reward.Duplicates > 0)
            {
                defender.AddDuplicates(reward.Duplicates);
            }

            if (reward.Levels > 0)
            {
                defender.SetLevel(defender.Level + reward.Levels);
            }
        }
        else if (reward.Type == CharacterReward.RewardType.Set)
        {
            // Set mode aims at absolute values. Duplicates are raised by the difference to the
            // target, so a target of 5 with 3 owned adds 2, and the level is set straight to
            // reward.Levels. In both modes a value of 0 leaves that stat unchanged.
            if (reward.Duplicates > 0)
            {
                defender.AddDuplicates(reward.Duplicates - defender.Duplicates);
            }

            if (reward.Levels > 0)
            {
                defender.SetLevel(reward.Levels);
            }
        }
    }

    /// <summary>
    /// Applies the same unlock, Add and Set rules as ApplyCharacterReward to the trap found by the
    /// reward ID.
    /// </summary>
    private void ApplyTrapReward(CharacterReward reward)
    {
        Trap trap = ManagerCollection.Get<TrapManager>().GetTrapByStringId(reward.ID);

        if (trap == null)
        {
            return;
        }

        if (!trap.IsUnlocked)
        {
            trap.Unlock();
        }

        if (reward.Type == CharacterReward.RewardType.Add)
        {
            if (reward.Duplicates > 0)
            {
                trap.AddDuplicates(reward.Duplicates);
            }

            if (reward.Levels > 0)
            {
                trap.SetLevel(trap.Level + reward.Levels);
            }
        }
        else if (reward.Type == CharacterReward.RewardType.Set)
        {
            if (reward.Duplicates > 0)
            {
                trap.AddDuplicates(reward.Duplicates - trap.Duplicates);
            }

            if (reward.Levels > 0)
            {
                trap.SetLevel(reward.Levels);
            }
        }
    }

    /// <summary>
    /// Applies the same unlock, Add and Set rules as ApplyCharacterReward to the spell card found
    /// by the reward ID.
    /// </summary>
    private void ApplySpellReward(CharacterReward reward)
    {
        SpellCard spell = ManagerCollection.Get<SpellCardManager>().GetSpellCardByStringId(reward.ID);

        if (spell == null)
        {
            return;
        }

        if (!spell.IsUnlocked)
        {
            spell.Unlock();
        }

        if (reward.Type == CharacterReward.RewardType.Add)
        {
            if (reward.Duplicates > 0)
            {
                spell.AddDuplicates(reward.Duplicates);
            }

            if (reward.Levels > 0)
            {
                spell.SetLevel(spell.Level + reward.Levels);
            }
        }
        else if (reward.Type == CharacterReward.RewardType.Set)
        {
            if (reward.Duplicates > 0)
            {
                spell.AddDuplicates(reward.Duplicates - spell.Duplicates);
            }

            if (reward.Levels > 0)
            {
                spell.SetLevel(reward.Levels);
            }
        }
    }

    /// <summary>
    /// Pets only go through UnlockPet by ID. The reward's duplicates, levels and type are not used
    /// here.
    /// </summary>
    private void ApplyPetReward(CharacterReward reward)
    {
        ManagerCollection.Get<PetManager>().UnlockPet(reward.ID);
    }

    /// <summary>
    /// Rolls fresh random contents from the definition on each call, so applying the same
    /// definition twice can grant different amounts.
    /// </summary>
    public void ApplyReward(RewardDefinition reward, Clicker.Core.MultiplierTypes multiplierFilter, EconomyTracking.Context context)
    {
        RewardContent contents = CreateRewardContents(reward, multiplierFilter);
        ApplyRewardContents(contents, context);
    }

    /// <summary>
    /// created RewardContent object based on definition (random stuff going on here)
    /// </summary>
    public RewardContent CreateRewardContents(string rewardId, Clicker.Core.MultiplierTypes multiplierFilter, LimitedTimeOffer offer = null)
    {
        return CreateRewardContents(FindReward(rewardId), multiplierFilter, offer);
    }

    /// <summary>
    /// Expects a non-null definition. The string overload passes on FindReward's result, which is
    /// null when the ID is unknown and no fallback was loaded.
    /// </summary>
    public RewardContent CreateRewardContents(RewardDefinition rewardDefinition, Clicker.Core.MultiplierTypes multiplierFilter, LimitedTimeOffer offer = null)
    {
        // NextDouble is in [0, 1), so each value falls between its Min (inclusive) and Max
        // (exclusive). With Min 100 and Max 200, a roll of 0.25 gives 125.
        double softcurrency = m_random.NextDouble() * (rewardDefinition.SoftCurrencyMax - rewardDefinition.SoftCurrencyMin) + rewardDefinition.SoftCurrencyMin;
        double boostMins    = m_random.NextDouble() * (rewardDefinition.SoftCurrencyMinutesMax - rewardDefinition.SoftCurrencyMinutesMin) + rewardDefinition.SoftCurrencyMinutesMin;

        // Per-second generator output for the filter times 60 gives output per minute, which is
        // multiplied by the rolled boost minutes and added to the flat roll. For example, 10 per
        // second is 600 per minute, and 2.5 minutes plus a flat 125 gives 1625.
        double micSeconds = ManagerCollection.Get<Clicker.Core.CurrencyGeneratorManager>().CalculateTotalMultipliedOutputPerSecond(multiplierFilter) * 60.0;
        double mixSoftCurrency = micSeconds * boostMins + softcurrency;
        // UnityEngine.Random.Range with int arguments excludes its maximum, so the +1 makes each
        // range inclusive. Min 1 and Max 3 can yield 1, 2 or 3.
        int premiumeCurrency = UnityEngine.Random.Range(rewardDefinition.PremiumCurrencyMin, rewardDefinition.PremiumCurrencyMax + 1);
        int prestigeCurrency = UnityEngine.Random.Range(rewardDefinition.PrestigeCurrencyMin, rewardDefinition.PrestigeCurrencyMax + 1);
        int raidKeyCurrency = UnityEngine.Random.Range(rewardDefinition.RaidKeysCurrencyMin, rewardDefinition.RaidKeysCurrencyMax + 1);
        int poisonCurrency = UnityEngine.Random.Range(rewardDefinition.PoisonCurrencyMin, rewardDefinition.PoisonCurrencyMax + 1);

        // Characters, traps and spells share one selection path. They differ only in the offer
        // reward type, the offer option lookup and the manager whose unmaxed collectables are
        // drawn from.
        var ids = GetCharacterRewards(
            rewardDefinition.CreateListOfCharacterRewardOptions(),
            offer,
            LimitedTimeOfferDefinition.LimitedTimeOfferType.Monster,
            rewardDefinition.GetEventCharacterRewardOption,
            m_characterManager,
            rewardDefinition
        );

        var trapRewardIds = GetCharacterRewards(
            rewardDefinition.CreateListOfTrapRewardOptions(),
            offer,
            LimitedTimeOfferDefinition.LimitedTimeOfferType.Trap,
            rewardDefinition.GetEventTrapRewardOption,
            m_trapManager,
            rewardDefinition
        );

        var spellRewardIds = GetCharacterRewards(
            rewardDefinition.CreateListOfSpellRewardOptions(),
            offer,
            LimitedTimeOfferDefinition.LimitedTimeOfferType.SpellCard,
            rewardDefinition.GetEventSpellRewardOption,
            m_spellCardManager,
            rewardDefinition
        );

        // Pets skip the chance, rarity and availability checks and take every option as given.
        var petRewardIds = GetPetCharacterRewards(rewardDefinition.CreateListOfPetRewardOptions());

        var rewardContent = new RewardContent(
            mixSoftCurrency, 
            premiumeCurrency, 
            prestigeCurrency, 
            raidKeyCurrency,
            poisonCurrency,
            ids, 
            trapRewardIds, 
            spellRewardIds, 
            petRewardIds);

        // These checks only log. When a definition demands at least one collectable of a kind,
        // unmaxed ones exist, and yet none was picked, a custom exception is recorded with the
        // reward ID and the contents are still returned.
        if (rewardContent.Characters.Count == 0 && rewardDefinition.MinimumMonsterCollectableRewards > 0 && m_characterManager.GetUnmaxedCollectablesCount() > 0) 
        {
            Fabric.Crashlytics.Crashlytics.RecordCustomException("CreateChestContentsMonsterWarning", String.Format("Too few characters added to reward contents. RewardID: {0}", rewardDefinition.ID), new System.Diagnostics.StackTrace(true));
        }
        
        if (rewardContent.Spells.Count == 0 && rewardDefinition.MinimumSpellCardCollectableRewards > 0 && m_spellCardManager.GetUnmaxedCollectablesCount() > 0) 
        {
            Fabric.Crashlytics.Crashlytics.RecordCustomException("CreateChestContentsSpellsWarning", String.Format("Too few spells added to reward contents. RewardID: {0}", rewardDefinition.ID), new System.Diagnostics.StackTrace(true));
        }

        if (rewardContent.Traps.Count == 0 && rewardDefinition.MinimumTrapCollectableRewards > 0 && m_trapManager.GetUnmaxedCollectablesCount() > 0) 
        {
            Fabric.Crashlytics.Crashlytics.RecordCustomException("CreateChestContentsTrapsWarning", String.Format("Too few traps added to reward contents. RewardID: {0}", rewardDefinition.ID), new System.Diagnostics.StackTrace(true));
        }

        return rewardContent;
    }

    /// <summary>
    /// Maps an offer's reward ID and that collectable's rarity to an extra reward option, or to
    /// null when the definition provides none.
    /// </summary>
    public delegate RewardDefinition.CharacterRewardOption GetOfferRewardsFunction(string id, Rarity rarity);

    public List<CharacterReward> GetCharacterRewards(
        List<RewardDefinition.CharacterRewardOption> rewardOptions, 
        LimitedTimeOffer offer, LimitedTimeOfferDefinition.LimitedTimeOfferType characterType, 
        GetOfferRewardsFunction offerRewardsFunc,
        ICollectableManager manager,
        RewardDefinition def)
    {
        // A limited-time offer adds one extra option only when its event data names this kind of
        // reward. The rarity comes from the collectable with that ID, and a non-null option is
        // appended to the list passed in.
        if (offer != null && 
            offer.EventData != null && 
            offer.EventData.RewardType == characterType)
        {
            var character = manager.GetCollectableById(offer.EventData.RewardID);
            var reward = offerRewardsFunc(offer.EventData.RewardID, character.Rarity);

            if (reward != null)
            {
                rewardOptions.Add(reward);
            }
        }

        var characterRewards = new List<CharacterReward>();
        // Only unmaxed collectables are candidates for random picks. Options that name a specific
        // character bypass this list.
        var collectables = manager.GetUnmaxedCollectables();

        GenerateCollectableRewards(rewardOptions, collectables, def, ref characterRewards);
        return characterRewards;
    }

    /// <summary>
    /// Each option yields a duplicate count in its inclusive Min to Max range and no levels.
    /// Options with the same ID are merged into one entry.
    /// </summary>
    public List<CharacterReward> GetPetCharacterRewards(List<RewardDefinition.CharacterRewardOption> rewardOptions)
    {
        var characterRewards = new List<CharacterReward>();
        
        for (int i = 0; i < rewardOptions.Count; ++i)
        {
            var option = rewardOptions[i];
            var duplicates = UnityEngine.Random.Range(option.MinDuplicates, option.MaxDuplicates + 1);

            AppendCharacterRewardToList(characterRewards, new CharacterReward(option.ID, option.Origin, duplicates, 0, CharacterReward.RewardType.Add));
        }
        return characterRewards;
    }

    /// <summary>
    /// For each option, a chance below 1 is rolled against UnityEngine.Random.value, so a Chance of
    /// 0.3 keeps the option about 30 percent of the time. Values of 1 or more always pass.
    /// </summary>
    void GenerateCollectableRewards(
        List<RewardDefinition.CharacterRewardOption> rewardOptions, 
        List<ICollectable> availableCollectables, 
        RewardDefinition def,
        ref List<CharacterReward> characterRewards)
    {
        var characterRewardsIds = new HashSet<ICollectable>();
        for (int i = 0; i < rewardOptions.Count; ++i)
        {
            var option = rewardOptions[i];

            if (option.Chance < 1.0f && UnityEngine.Random.value > option.Chance)
            {
                DKCLog.Debug("Missed Chance");
                continue;
            }

            // A specified character is granted by ID without checking whether it is unlocked or
            // unmaxed. It is also not recorded in characterRewardsIds, so it does not affect later
            // random picks.
            if (option.HasSpecifiedCharacter)
            {
                var duplicates = UnityEngine.Random.Range(option.MinDuplicates, option.MaxDuplicates + 1);
                AppendCharacterRewardToList(characterRewards, new CharacterReward(option.ID, option.Origin, duplicates, 0, CharacterReward.RewardType.Add));
            }
            else
            {

                // Random picks consider only unlocked collectables of the option's rarity and
                // prefer ones not yet picked in this call. Already picked ones are reused only
                // when every eligible one has been picked. So three options of one rarity with two
                // eligible collectables award both, then one of them again, and the repeat's
                // duplicates are merged into its existing entry.
                var unchosenPool = new List<ICollectable>();
                var alreadyChosenPool = new List<ICollectable>();

                for (int j = 0; j < availableCollectables.Count; ++j)
                {
                    var collectable = availableCollectables[j];

                    if (!collectable.IsUnlocked)
                    {
                        continue;
                    }

                    if (collectable.Rarity != option.Rarity)
                    {
                        continue;
                    }

                    var alreadyAwarded = characterRewardsIds.Contains(collectable);

                    if (alreadyAwarded)
                    {
                        alreadyChosenPool.Add(collectable);
                    }
                    else
                    {
                        unchosenPool.Add(collectable);
                    }
                }

                var pool = unchosenPool.Count > 0 ? unchosenPool : alreadyChosenPool;

                // Duplicates are rolled before the pool is checked, so the roll is consumed even
                // when nothing is awarded.
                var duplicatesForCollectable = UnityEngine.Random.Range(option.MinDuplicates, option.MaxDuplicates + 1);
                if (pool.Count > 0)
                {
                    var chosenCollectable = ICollectableUtils.GetRandom(pool);
                    if (chosenCollectable != null)
                    {
                        AppendCharacterRewardToList(characterRewards, new CharacterReward(chosenCollectable.Id, option.Origin, duplicatesForCollectable, 0, CharacterReward.RewardType.Add));
                        characterRewardsIds.Add(chosenCollectable);
                    }
                    else
                    {
                        // When GetRandom returns null from a non-empty pool, the option grants
                        // nothing and a custom exception lists the pool sizes, the rarity and the
                        // available IDs.
                        var availableIds = availableCollectables.Stringify((ICollectable a) => a.Id);
                        Fabric.Crashlytics.Crashlytics.RecordCustomException("FailedToPickCollectableFromPool", String.Format("Could not get a collectable from pool for reward {0} with {1} items in unchosenPool and {2} in alreadyChosenPool of rarity {3} and availableCollectables {4}", def.ID, unchosenPool.Count, alreadyChosenPool.Count, option.Rarity.ToString(), availableIds), new System.Diagnostics.StackTrace(true));
                    }
                }
                else
                {
                    // An empty pool means no unlocked, unmaxed collectable of this rarity is
                    // available. The option grants nothing and a custom exception records the
                    // details.
                    var availableIds = availableCollectables.Stringify((ICollectable a) => a.Id);
                    Fabric.Crashlytics.Crashlytics.RecordCustomException("NoCollectablesAvailableToReward", String.Format("Could not get a collectable from pool for reward {0} with {1} items in unchosenPool and {2} in alreadyChosenPool of rarity {3} and availableCollectables {4}", def.ID, unchosenPool.Count, alreadyChosenPool.Count, option.Rarity.ToString(), availableIds), new System.Diagnostics.StackTrace(true));
                }
            }
        }
    }

    /// <summary>
    /// Merges by ID: a matching entry gets the new duplicates and levels added to it in place, and
    /// otherwise the reward is appended. As a result the list holds at most one entry per ID.
    /// </summary>
    void AppendCharacterRewardToList(List<CharacterReward> characterRewards, CharacterReward reward)
    {
        for (int i = 0; i < characterRewards.Count; ++i)
        {
            if (characterRewards[i].ID == reward.ID)
            {
                characterRewards[i].Duplicates += reward.Duplicates;
                characterRewards[i].Levels += reward.Levels;
                return;
            }
        }
        characterRewards.Add(reward);
    }

    /// <summary>
    /// Dictionary.Add throws on a repeated reward ID. The first entry becomes the fallback reward,
    /// and an empty database leaves any earlier fallback in place.
    /// </summary>
    public void LoadData(IDataLoader loader)
    {
        loader.Load("Data/RewardDatabase", ref m_database);
        m_rewardLookup.Clear();
        for (int i = 0; i < m_database.Count; ++i)
        {
            var current = m_database[i];
            m_rewardLookup.Add(current.ID, current);

            if (i == 0)
            {
                m_defaultReward = current;
            }
        }
    }
    /// <summary>
    /// Looks the ID up through the RewardManager registered in ManagerCollection. An unknown ID
    /// returns the first database entry, logged at debug level, or null when no entry was loaded.
    /// </summary>
    public RewardDefinition FindReward(string rewardId)
    {
        // Pull the definition for this chest.
        if (!ManagerCollection.Get<RewardManager>().RewardLookup.TryGetValue(rewardId, out RewardDefinition chestDefinition))
        {
            if (m_defaultReward != null)
            {
                DKCLog.Debug("Could not find reward {0}. A fallback one was used.", rewardId);
                chestDefinition = m_defaultReward;
            }
            else
            {
                DKCLog.Debug("Could not find chest {0}. And no fallbacks were available!", rewardId);
                chestDefinition = null;
            }
        }
        return chestDefinition;
    }

    public void Shutdown()
    {
    }
}
