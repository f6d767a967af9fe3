/*
 * Lays out the rewards gathered from opening a chest. Character-style rewards become cards
 * instantiated under the grid, currencies fill fixed containers, and one sound plays for the whole
 * batch. Initialise hides the containers, walks the pending list once, reveals only what it uses
 * and tracks the highest-ranked SoundType seen. Afterwards it hides the card or currency section
 * when nothing was added to it, and PlayRewardSound maps the chosen rank to a chest-flow sound
 * effect.
 */
using System.Collections.Generic;
using MelriLor;
using MelriLor.UI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One reward awaiting display. A non-null CharacterReward sends it down the card path; otherwise
/// Type and CurrencyReward select a currency container.
/// </summary>
public struct PendingReward
{
    public PendingRewardType Type;
    public CharacterReward CharacterReward;
    public double CurrencyReward;

    public PendingReward(PendingRewardType type, CharacterReward reward, double currencyReward)
    {
        this.Type = type;
        this.CharacterReward = reward;
        this.CurrencyReward = currencyReward;
    }
}

public class ChestOpenSummary : MonoBehaviour
{
    [SerializeField]
    private GameObject m_collectionParent;

    [SerializeField]
    private GameObject m_collectionGridParent;

    [SerializeField]
    private ChestOpenSpellCard m_spellCardTemplate;

    [SerializeField]
    private ChestOpenMonster m_monsterTemplate;

    [SerializeField]
    private ChestOpenTrap m_trapTemplate;

    [SerializeField]
    private ChestOpenPet m_petTemplate;

    [SerializeField]
    private GameObject m_currencyParent;

    [SerializeField]
    private GameObject m_premiumCurrencyContainer;

    [SerializeField]
    private SmartText m_premiumCurrencyText;

    [SerializeField]
    private GameObject m_softCurrencyContainer;

    [SerializeField]
    private SmartText m_softCurrencyText;

    [SerializeField]
    private GameObject m_prestigeCurrencyContainer;

    [SerializeField]
    private SmartText m_prestigeCurrencyText;

    [SerializeField]
    private GameObject m_raidKeyCurrencyContainer;

    [SerializeField]
    private SmartText m_raidKeyCurrencyText;

    /// <summary>
    /// Cap on card entries. Character rewards beyond it are skipped, while currency rewards later
    /// in the list are still shown.
    /// </summary>
    public int MaxDisplayCards = 6;
    private SoundManager m_soundManager;

    /// <summary>
    /// Order matters: the summary keeps the highest value seen, so a later member outranks an
    /// earlier one. Example: a spell card followed by soft currency resolves to Soft.
    /// </summary>
    private enum SoundType
    {
        None,
        Character,
        SpellCard,
        Trap,
        Soft,
        Premium,
        Prestige,
        RaidKey,
        Pet
    }

    public void Initialise(List<PendingReward> rewards, LeaderboardDailyReward dailyReward)
    {
        // Cached for PlayRewardSound, so Initialise must run before any sound plays.
        m_soundManager = App.Get<SoundManager>();

        // Everything starts hidden, so only containers touched by this batch are shown.
        m_raidKeyCurrencyContainer.SetActive(false);
        m_prestigeCurrencyContainer.SetActive(false);
        m_premiumCurrencyContainer.SetActive(false);
        m_softCurrencyContainer.SetActive(false);
        m_collectionGridParent.SetActive(false);

        int numDisplayed = 0;
        SoundType soundType = SoundType.None;
        int numCurrenciesReward = 0;

        for (int i = 0; i < rewards.Count; i++)
        {
            PendingReward reward = rewards[i];
            if (reward.CharacterReward != null)
            {
                // Cards past the cap are skipped without being counted.
                if (numDisplayed >= MaxDisplayCards)
                {
                    continue;
                }
                // Counted before the switch, so a reward whose type matches no case below still
                // uses a slot.
                numDisplayed++;

                switch (reward.Type)
                {
                    case PendingRewardType.NewCharacter:
                    case PendingRewardType.DuplicateCharacter:
                        m_collectionGridParent.SetActive(true);
                        // worldPositionStays false lets the copy take the grid's layout instead of
                        // keeping the template's world position.
                        ChestOpenMonster monster = Instantiate(m_monsterTemplate, m_collectionGridParent.transform, false);
                        // The New* variant shows the new-hire title; duplicates show only the
                        // quantity.
                        monster.ShowMonster(reward.CharacterReward, reward.Type == PendingRewardType.NewCharacter);

                        // Mathf.Max keeps the strongest sound so far. Example: Character (1) after
                        // None (0) gives Character, but Character after Soft stays Soft.
                        soundType = (SoundType) Mathf.Max((int) soundType, (int) SoundType.Character);
                        break;
                    case PendingRewardType.NewTrap:
                    case PendingRewardType.DuplicateTrap:
                        m_collectionGridParent.SetActive(true);
                        ChestOpenTrap trap = Instantiate(m_trapTemplate, m_collectionGridParent.transform, false);
                        trap.ShowTrap(reward.CharacterReward, reward.Type == PendingRewardType.NewTrap);
                        soundType = (SoundType) Mathf.Max((int) soundType, (int) SoundType.Trap);
                        break;
                    case PendingRewardType.NewSpellCard:
                    case PendingRewardType.DuplicateSpellCard:
                        m_collectionGridParent.SetActive(true);
                        ChestOpenSpellCard spellCard = Instantiate(m_spellCardTemplate, m_collectionGridParent.transform, false);
                        spellCard.ShowSpellCard(reward.CharacterReward, reward.Type == PendingRewardType.NewSpellCard);
                        soundType = (SoundType) Mathf.Max((int) soundType, (int) SoundType.SpellCard);
                        break;
                    case PendingRewardType.NewPet:
                        m_collectionGridParent.SetActive(true);
                        ChestOpenPet pet = Instantiate(m_petTemplate, m_collectionGridParent.transform, false);
                        pet.ShowPet(reward.CharacterReward);
                        // Pets share the Character sound rank.
                        soundType = (SoundType) Mathf.Max((int) soundType, (int) SoundType.Character);
                        break;
                }
            }
            else
            {
                // Each currency has one fixed container, so a second reward of the same currency
                // overwrites the text instead of adding to it.
                if (reward.Type == PendingRewardType.PremiumCurrency)
                {
                    numCurrenciesReward++;
                    m_currencyParent.SetActive(true);
                    m_premiumCurrencyContainer.SetActive(true);
                    m_premiumCurrencyText.text = "+<img=premium/>" + NumberFormatterExtensions.CurrencyToString(reward.CurrencyReward);
                    soundType = (SoundType) Mathf.Max((int) soundType, (int) SoundType.Premium);
                }
                else if (reward.Type == PendingRewardType.SoftCurrency)
                {
                    numCurrenciesReward++;
                    m_currencyParent.SetActive(true);
                    m_softCurrencyContainer.SetActive(true);
                    // Soft currency is formatted with decimals; the other currencies use the
                    // default format.
                    m_softCurrencyText.text = "+<img=soft/>" + NumberFormatterExtensions.CurrencyToString(reward.CurrencyReward, NumberFormatterOptions.Decimals);
                    soundType = (SoundType) Mathf.Max((int) soundType, (int) SoundType.Soft);
                }
                else if (reward.Type == PendingRewardType.PrestigeCurrency)
                {
                    numCurrenciesReward++;
                    m_currencyParent.SetActive(true);
                    m_prestigeCurrencyContainer.SetActive(true);
                    m_prestigeCurrencyText.text = "+<img=prestige/>" + NumberFormatterExtensions.CurrencyToString(reward.CurrencyReward);
                    soundType = (SoundType) Mathf.Max((int) soundType, (int) SoundType.Prestige);
                }
                else if (reward.Type == PendingRewardType.RaidKeyCurrency && m_raidKeyCurrencyText != null)
                {
                    numCurrenciesReward++;
                    m_currencyParent.SetActive(true);
                    m_raidKeyCurrencyContainer.SetActive(true);
                    m_raidKeyCurrencyText.text = "+<img=attack_key/>" + NumberFormatterExtensions.CurrencyToString(reward.CurrencyReward);
                    soundType = (SoundType) Mathf.Max((int) soundType, (int) SoundType.RaidKey);
                }
            }
        }

        // With no cards, the whole collection section is hidden, not just the grid.
        if (numDisplayed == 0)
        {
            m_collectionParent.SetActive(false);
        }

        if (numCurrenciesReward == 0)
        {
            m_currencyParent.SetActive(false);
        }

        // A daily reward is only logged as a warning and adds nothing to the screen.
        if (dailyReward != null)
        {
            DKCLog.Warning("WARN: Daily reward of Chest Open Summary is not null. This feature is not yet implemented. Doing nothing.");
        }

        PlayRewardSound(soundType);
    }

    /// <summary>
    /// Prestige and RaidKey reuse the premium sound, while None, SpellCard, Trap and Pet match no
    /// case and play nothing.
    /// </summary>
    void PlayRewardSound(SoundType soundType)
    {
        switch (soundType)
        {
            case SoundType.Character:
                m_soundManager.PlaySoundType(SFXAudioKey.ChestFlow_MonsterCard);
                break;
            case SoundType.Soft:
                m_soundManager.PlaySoundType(SFXAudioKey.ChestFlow_SoftCurrency);
                break;
            case SoundType.Premium:
                m_soundManager.PlaySoundType(SFXAudioKey.ChestFlow_PremiumCurrency);
                break;
            case SoundType.Prestige:
                m_soundManager.PlaySoundType(SFXAudioKey.ChestFlow_PremiumCurrency);
                break;
            case SoundType.RaidKey:
                m_soundManager.PlaySoundType(SFXAudioKey.ChestFlow_PremiumCurrency);
                break;
        }
    }
}
