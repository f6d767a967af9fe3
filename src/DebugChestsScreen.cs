/*
 * Debug tab that lists every chest as a cloned row with a text filter, and runs a statistics pass
 * over generated reward contents. Awake clones one row per chest from a hidden template and caches
 * the rows, so the filter button can toggle them later without rebuilding. The filter text is kept
 * through the profile hooks, and base Awake restores it before the rows are built. The reward test
 * coroutine samples reward contents and hands them to ToString, which tallies them per item and
 * per rarity through AddReward and AppendCollectableInfo.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using MelriLor.Core.Storage;

public class DebugChestsScreen : DebugMenuTab {

    [SerializeField]
    private GameObject m_contentContainer;

    [SerializeField]
    private DebugChestItem m_template;

    [SerializeField]
    private InputField m_filterInput;

    /// <summary>
    /// Every row created in Awake, in the chest manager's order; FilterButtonPressed works only
    /// through this list.
    /// </summary>
    private List<DebugChestItem> m_cachedChestElements = new List<DebugChestItem>();

    #region IProfileDelegate implementation

    /// <summary>
    /// Stored trimmed, so a filter typed as "  gold " comes back as "gold" on the next load.
    /// </summary>
    public override void SaveProfile() {
        KeyValueStorage.SetValue("DebugChests.FilterText", m_filterInput.text.Trim());
    }

    public override void LoadProfile() {
        // Falls back to an empty filter, which matches every chest because any string contains the
        // empty string.
        m_filterInput.text = (string)KeyValueStorage.GetValue("DebugChests.FilterText", string.Empty);
    }

    #endregion

    /// <summary>
    /// base.Awake runs LoadProfile first, so the saved filter is already in the input field when
    /// rows are matched below.
    /// </summary>
    public override void Awake() {
        base.Awake();

        m_template.Hide();
        m_cachedChestElements.Clear();

        List<Chest> chests = ManagerCollection.Get<ChestManager>().AllChests;
        for (int i = 0; i < chests.Count; ++i) {
            Chest chest = chests[i];

            DebugChestItem chestElement = Instantiate(m_template, m_contentContainer.transform);
            chestElement.Populate(chest);

            // The raw input text is matched here, untrimmed; rows that do not match are left as
            // cloned from the hidden template.
            if (chest.Definition.ID.Contains(m_filterInput.text)) {
                chestElement.Show();
            }

            m_cachedChestElements.Add(chestElement);
        }
    }

    #region Test Reward Gen

    /// <summary>
    /// Entry point for a UI button; the work runs as a coroutine so the sampling is spread over
    /// frames.
    /// </summary>
    public void _TestRewardStats() {
        StartCoroutine(TestRewardStatsCoroutine());
    }

    private IEnumerator TestRewardStatsCoroutine() {
        var manager = ManagerCollection.Get<RewardManager>();
        // Each definition is sampled 100000 times; the list is preallocated to that size and
        // cleared and reused for each definition.
        const int testCount = 100000;
        var rewards = new List<RewardContent>(testCount);

        foreach (var rewardDef in manager.RewardLookup.Values) {
            rewards.Clear();

            DKCLog.Debug("Generating rewards for " + rewardDef.ID);
            
            for (int i = 0; i < testCount; i++) {
                var reward = manager.CreateRewardContents(rewardDef, Clicker.Core.MultiplierTypes.OnlyOnline, null);
                rewards.Add(reward);

                // Yields once per 1000 samples, starting at i = 0, so there are 100 frame breaks
                // per definition.
                if (i % 1000 == 0) {
                    DKCLog.Debug("Generated " + i);
                    yield return 0;
                }
            }

            DKCLog.Debug(ToString(rewards));
            yield return 0;

            // This break ends the loop after the first definition in the lookup's enumeration
            // order, so only that one is sampled and reported.
            break;
        }
    }

    /// <summary>
    /// Builds a plain-text report with one section each for characters, traps and spells: a line of
    /// totals per rarity, then one line per item ID giving its share of its rarity's total.
    /// </summary>
    public string ToString(List<RewardContent> contents) {
        var characterCollectionManager = ManagerCollection.Get<CharacterManager>();
        var trapCollectionManager = ManagerCollection.Get<TrapManager>();
        var spellCollectionManager = ManagerCollection.Get<SpellCardManager>();

        var charactersGeneratedDuplicates = new Dictionary<string, int>();
        var trapsGeneratedDuplicates = new Dictionary<string, int>();
        var spellsGeneratedDuplicates = new Dictionary<string, int>();

        // Indexed by the integer value of Rarity; index 0 is counted but only indices 1 to 3
        // appear in the report.
        var charactersTotalGeneratedPerRarity = new int[4];
        var trapsTotalGeneratedPerRarity = new int[4];
        var spellsTotalGeneratedPerRarity = new int[4];

        foreach (var content in contents) {
            foreach (var reward in content.Characters) {
                AddReward(charactersGeneratedDuplicates, charactersTotalGeneratedPerRarity, characterCollectionManager, reward);
            }
            foreach (var reward in content.Traps) {
                AddReward(trapsGeneratedDuplicates, trapsTotalGeneratedPerRarity, trapCollectionManager, reward);
            }
            foreach (var reward in content.Spells) {
                AddReward(spellsGeneratedDuplicates, spellsTotalGeneratedPerRarity, spellCollectionManager, reward);
            }
        }

        var sb = new StringBuilder();

        sb.AppendLine("Characters");
        for (int i = 1; i < 4; i++) {
            sb.Append(charactersTotalGeneratedPerRarity[i] + " " + ((Rarity)i).ToString() + " ");
        }
        sb.AppendLine("generated");

        foreach (var reward in charactersGeneratedDuplicates) {
            AppendCollectableInfo(sb, reward, characterCollectionManager, charactersTotalGeneratedPerRarity);
        }
        sb.AppendLine("=================");

        sb.AppendLine("Traps");
        for (int i = 1; i < 4; i++) {
            sb.Append(trapsTotalGeneratedPerRarity[i] + " " + ((Rarity)i).ToString() + " ");
        }
        sb.AppendLine("generated");

        foreach (var reward in trapsGeneratedDuplicates) {
            AppendCollectableInfo(sb, reward, trapCollectionManager, trapsTotalGeneratedPerRarity);
        }
        sb.AppendLine("=================");

        sb.AppendLine("Spells");
        for (int i = 1; i < 4; i++) {
            sb.Append(spellsTotalGeneratedPerRarity[i] + " " + ((Rarity)i).ToString() + " ");
        }
        sb.AppendLine("generated");

        foreach (var reward in spellsGeneratedDuplicates) {
            AppendCollectableInfo(sb, reward, spellCollectionManager, spellsTotalGeneratedPerRarity);
        }

        return sb.ToString();
    }

    /// <summary>
    /// Adds a reward's duplicate count both to its rarity total and to its running per-ID total.
    /// TryGetValue leaves originalDuplicates at 0 for a new ID, so the first sighting stores just
    /// reward.Duplicates; for example 3 and then 2 for the same ID gives 5.
    /// </summary>
    private void AddReward(Dictionary<string, int> duplicatesGenerated, int[] totalsPerRarity, ICollectableManager collectableManager, CharacterReward reward) {
        var collectable = collectableManager.GetCollectableById(reward.ID);
        // The Rarity value is used directly as an array index, so it has to fall in 0 to 3.
        totalsPerRarity[(int)collectable.Rarity] += reward.Duplicates;

        int originalDuplicates;
        duplicatesGenerated.TryGetValue(reward.ID, out originalDuplicates);
        duplicatesGenerated[reward.ID] = originalDuplicates + reward.Duplicates;
    }

    /// <summary>
    /// The share is the item's duplicates over its rarity's total, times 100; for example 250 of
    /// 1000 duplicates prints 25%. If a rarity's total is zero, the float division prints NaN. The
    /// expected figure is the raw weight chosen by GetWeight, with ownership read at report time.
    /// </summary>
    private void AppendCollectableInfo(StringBuilder sb, KeyValuePair<string, int> reward, ICollectableManager collectableManager, int[] totalDuplicatesGenerated) {
        var collectable = collectableManager.GetCollectableById(reward.Key);
        sb.AppendLine(reward.Key + ": " + ((float)reward.Value / totalDuplicatesGenerated[(int)collectable.Rarity]) * 100f + "% (" + reward.Value + ") expected " + GetWeight(collectable) + "% (for " + OwnedString(collectable) + ")");
    }

    /// <summary>
    /// Owned collectables use Weight and the others use FirstTimeWeight; OwnedString labels the
    /// same choice.
    /// </summary>
    private static int GetWeight(ICollectable collectable) {
        return collectable.IsOwned ? collectable.Weight : collectable.FirstTimeWeight;
    }

    private static string OwnedString(ICollectable collectable) {
        return collectable.IsOwned ? "repeat" : "first-time";
    }

    #endregion
        
    public void FilterButtonPressed() {
        // Trimmed here and matched against each row's ChestID; an empty filter shows every row.
        var filter = m_filterInput.text.Trim();

        for (int i = 0; i < m_cachedChestElements.Count; i++) {
            var enabled = m_cachedChestElements[i].ChestID.Contains(filter);
            m_cachedChestElements[i].SetVisible(enabled);
        }

        // Queues a profile save so that SaveProfile keeps the filter text.
        Profile.Instance.QueueSave(this);
    }
}
