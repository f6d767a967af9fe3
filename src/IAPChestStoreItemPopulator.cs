/*
 * Fills one store tile for a purchasable chest, either a plain store product or a
 * limited-time-offer bundle, and forwards taps to the purchase manager. Populate must run first:
 * it stores the product, manager and offer, builds a chest from the product's chest ID, and drives
 * the child displays (rarity widgets, titles, countdown, currency bonuses, featured character,
 * price, online and offline buttons) from that chest's combined content. After that, Update only
 * redraws the countdown. When an offer is set, Purchase rebuilds a fresh chest from the same chest
 * ID. OnClose passes through to the character display.
 */
using MelriLor;
using MelriLor.Store;
using MelriLor.Core;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;

public class IAPChestStoreItemPopulator : MonoBehaviour
{
    /// <summary>
    /// Origin used by the parameterless _Purchase; the store origin is sent to the purchase manager
    /// as a null origin string.
    /// </summary>
    [SerializeField]
    private LimitedTimeOfferPopup.Origin m_defaultPurchaseOrigin = LimitedTimeOfferPopup.Origin.store;
    [SerializeField]
    private OfferCharacterPopulator m_characterPopulator = null;
    [SerializeField]
    private MelriLor.Localisation.LocaliseText m_titleText = null;
    [SerializeField]
    private MelriLor.Localisation.LocaliseText m_chestText = null;
    [SerializeField]
    private Text m_timerText = null;
    [SerializeField]
    private MelriLor.UI.SmartText m_additionalTimerText;
    [SerializeField]
    private StoreItemText m_costText = null;

    [Header("Hiring bonus")]
    [SerializeField]
    private GameObject m_premiumCurrencyBonus = null;
    [SerializeField]
    private MelriLor.UI.SmartText m_premiumText = null;
    [SerializeField]
    private Text m_premiumTextOnlyText = null;
    [SerializeField]
    private GameObject m_keysCurrencyBonus = null;
    [SerializeField]
    private Text m_keysTextOnlyText = null;
    [SerializeField]
    private GameObject m_poisonCurrencyBonus = null;
    [SerializeField]
    private Text m_poisonTextOnlyText = null;
    [SerializeField]
    private GameObject m_softCurrencyBonus = null;
    [SerializeField]
    private MelriLor.UI.SmartText m_softText = null;
    [SerializeField]
    private Text m_softTextOnlyText = null;

    private MelriLor.Store.StoreProduct m_product = null;
    private PurchaseManager m_store = null;
    private Chest m_chest;
    private LimitedTimeOffer m_offer = null;
    /// <summary>
    /// Whole seconds last shown by the countdown, so Update redraws only when the floored value
    /// changes.
    /// </summary>
    private int m_prevSecondsRemaining;
    /// <summary>
    /// Combined chest content cached by Populate and read for the currency bonuses and the featured
    /// reward lookup.
    /// </summary>
    private RewardContent m_combinedContent;

    /// <summary>
    /// Filled once in Awake with the MonsterChestRarity components under this object; each one is
    /// initialised with the chest definition on every Populate.
    /// </summary>
    private List<MonsterChestRarity> m_chestRaritys = new System.Collections.Generic.List<MonsterChestRarity>();

    /// <summary>
    /// Chest built by Populate; null until a Populate call has made one.
    /// </summary>
    public Chest RewardChest
    {
        get
        {
            return m_chest;
        }
    }

    public StoreProduct Product
    {
        get
        {
            return m_product;
        }
    }

    public LimitedTimeOffer Offer
    {
        get
        {
            return m_offer;
        }
    }

    /// <summary>
    /// Components added under this object after Awake are not collected, so they never receive the
    /// chest definition.
    /// </summary>
    void Awake()
    {
        GetComponentsInChildren(m_chestRaritys);
    }

    /// <summary>
    /// Returns false when no chest ID is found or the chest manager cannot make the chest. The
    /// product, manager and offer are stored before these checks, so they stay set even on failure.
    /// Passing an offer switches the tile to offer mode: the countdown is shown, the chest ID comes
    /// from the offer bundle, the featured reward is matched by the offer's reward ID, and the
    /// price is taken from the offer's bundle.
    /// </summary>
    public bool Populate(MelriLor.Store.StoreProduct product, PurchaseManager storeManager, LimitedTimeOffer offer = null)
    {
        m_store = storeManager;
        m_product = product;
        m_offer = offer;

        string chestId = GetChestID();
        if (chestId == null)
        {
            DKCLog.Error("Could not find chest_id property in {0}", m_product.name);
            return false;
        }

        m_chest = ManagerCollection.Get<ChestManager>().MakeChest(chestId);
        if (m_chest == null)
        {
            DKCLog.Error("Missing chest {0}", chestId);
            return false;
        }

        // Contents are generated here, before any display reads them through GetCombinedContent
        // below.
        m_chest.CreateChestContents(EconomyTracking.Context.Debug, offer);
        for (int i = 0; i < m_chestRaritys.Count; i++)
        {
            m_chestRaritys[i].Initialise(m_chest.Definition);
        }

        // name text
        if (m_titleText != null && product.Properties.ContainsKey("key"))
        {
            // The title uses the product's "key" property as a localisation key; without that
            // property the title keeps its current text.
            m_titleText.SetKey(product.Properties["key"]);
        }

        // chest text
        if (m_chestText != null)
        {
            m_chestText.SetKey(LocalisationStrings.GetChestNameFull(m_chest.Definition.Type));
        }

        // timer text
        string timerText = string.Empty;
        // The countdown is formatted once here, and m_prevSecondsRemaining is seeded with its
        // floor so the first Update does not redraw the same second. Example: 90.4 seconds stores
        // 90. Unlike Update, a negative remainder is not clamped here.
        if (m_offer != null)
        {
            double secondsRemaining = m_offer.SecondsRemaining;
            timerText = TimeFormatterExtensions.TimeToString(secondsRemaining);
            m_prevSecondsRemaining = (int)Math.Floor(secondsRemaining);
        }

        if (m_timerText != null)
        {
            // Without an offer, both timer fields are hidden and receive an empty string.
            m_timerText.gameObject.SetActive(m_offer != null);
            m_timerText.SetText(timerText);
        }

        if (m_additionalTimerText != null)
        {
            m_additionalTimerText.gameObject.SetActive(m_offer != null);
            m_additionalTimerText.SetLocalisedTextParams(timerText);
        }

        // currency bonus text
        m_combinedContent = m_chest.GetCombinedContent();
        // The four currencies follow the same rule. A positive amount shows its bonus group and
        // writes the amount; zero or less hides the group and leaves its texts as they were.
        // SmartText fields get the amount after an inline image tag, and plain Text fields get the
        // bare amount.
        if (m_combinedContent.PremiumCurrency > 0)
        {
            if (m_premiumCurrencyBonus != null)
                m_premiumCurrencyBonus.Show();
            if (m_premiumText != null)
                m_premiumText.SetText("<img=premium/>" + m_combinedContent.PremiumCurrency.CurrencyToString());
            if (m_premiumTextOnlyText != null)
                m_premiumTextOnlyText.SetText(m_combinedContent.PremiumCurrency.CurrencyToString());
        }
        else if (m_premiumCurrencyBonus != null)
        {
            m_premiumCurrencyBonus.Hide();
        }

        if (m_combinedContent.RaidKeysCurrency > 0)
        {
            if (m_keysCurrencyBonus != null)
                m_keysCurrencyBonus.Show();
            if (m_keysTextOnlyText != null)
                m_keysTextOnlyText.SetText(m_combinedContent.RaidKeysCurrency.CurrencyToString());
        }
        else if (m_keysCurrencyBonus != null)
        {
            m_keysCurrencyBonus.Hide();
        }

        if (m_combinedContent.PoisonCurrency > 0)
        {
            if (m_poisonCurrencyBonus != null)
                m_poisonCurrencyBonus.Show();
            if (m_poisonTextOnlyText != null)
                m_poisonTextOnlyText.SetText(m_combinedContent.PoisonCurrency.CurrencyToString());
        }
        else if (m_poisonCurrencyBonus != null)
        {
            m_poisonCurrencyBonus.Hide();
        }

        if (m_combinedContent.SoftCurrency > 0)
        {
            if (m_softCurrencyBonus != null)
                m_softCurrencyBonus.Show();
            if (m_softText != null)
                m_softText.SetText("<img=soft/>" + m_combinedContent.SoftCurrency.CurrencyToString());
            if (m_softTextOnlyText != null)
                m_softTextOnlyText.SetText(m_combinedContent.SoftCurrency.CurrencyToString());
        }
        else if (m_softCurrencyBonus != null)
        {
            m_softCurrencyBonus.Hide();
        }

        // character info
        if (m_characterPopulator != null)
        {
            // With an offer, the reward list searched depends on the offer's reward type (monster,
            // trap, spell card, pet), and the match is made by the offer's reward ID; any other
            // type leaves the reward null. Without an offer, the first character in the content is
            // featured.
            CharacterReward characterReward = null;
            if (m_offer != null)
            {
                switch (offer.EventData.RewardType)
                {
                    case LimitedTimeOfferDefinition.LimitedTimeOfferType.Monster:
                        characterReward = GetRewardWithID(m_combinedContent.Characters, m_offer.EventData.RewardID);
                        break;
                    case LimitedTimeOfferDefinition.LimitedTimeOfferType.Trap:
                        characterReward = GetRewardWithID(m_combinedContent.Traps, m_offer.EventData.RewardID);
                        break;
                    case LimitedTimeOfferDefinition.LimitedTimeOfferType.SpellCard:
                        characterReward = GetRewardWithID(m_combinedContent.Spells, m_offer.EventData.RewardID);
                        break;
                    case LimitedTimeOfferDefinition.LimitedTimeOfferType.Pet:
                        characterReward = GetRewardWithID(m_combinedContent.Pets, m_offer.EventData.RewardID);
                        break;
                }
            }
            else if (m_combinedContent.Characters != null && m_combinedContent.Characters.Count > 0)
            {
                characterReward = m_combinedContent.Characters[0];
            }

            // When no reward matches, the character display is hidden instead of keeping what it
            // showed before.
            if (characterReward == null)
            {
                DKCLog.Info("Could not find character property in this reward", m_chest.Definition.RewardID);
                m_characterPopulator.Hide();
            }
            else
            {
                m_characterPopulator.Populate(characterReward, offer);
            }
        }

        // cost text
        if (m_costText != null)
        {
            // The price comes from the offer bundle's purchasing entry, looked up by bundle name.
            m_costText.PopulateText(m_product, m_offer.BundleName);
        }


        // Connectivity gates input. While offline, both the HitArea and any DKCButton on the same
        // object are disabled, and the online and offline objects are swapped.
        bool isOnline = ManagerCollection.Get<OnlineServiceManager>().IsInternetConnected(true);
        if (buyBtn != null)
        {
            buyBtn.enabled = isOnline;
            DKCButton myButton = buyBtn.gameObject.GetComponent<DKCButton>();
            if (myButton != null) {
                myButton.enabled = isOnline;
            }
        }
        if (onlineBtn != null)
        {
            onlineBtn.SetActive(isOnline);
        }
        if (offlineBtn != null)
        {
            offlineBtn.SetActive(!isOnline);
            // Whenever an offline object is assigned, the cost spinners are switched off, whether
            // online or not.
            if (m_costText != null)
            {
                m_costText.EnableSpinners(false);
            }
        }

        return true;
    }

    /// <summary>
    /// Linear search that returns the first reward whose ID equals id, or null for a null list or
    /// no match.
    /// </summary>
    private CharacterReward GetRewardWithID(List<CharacterReward> rewards, string id)
    {
        if (rewards != null)
        {
            for (int i = 0; i < rewards.Count; ++i)
            {
                if (rewards[i].ID == id)
                {
                    return rewards[i];
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Limited-time-offer products take the chest ID from the offer's bundle data when it is
    /// present; otherwise they ask the offer manager, which also happens when no offer is set. Any
    /// other product reads its "chest_id" property. TryGetValue leaves null when that property is
    /// absent, and Populate treats null as failure.
    /// </summary>
    private string GetChestID()
    {
        string chestId = null;
        if (m_product.Category == "LimitedTimeOfferEvent")
        {
            if (m_offer == null || m_offer.BundleData == null)
            {
                LimitedTimeOfferManager ltMan = ManagerCollection.Get<LimitedTimeOfferManager>();
                chestId = ltMan.GetChestID(m_offer, m_product);
            }
            else
            {
                chestId = m_offer.BundleData.ChestID;
            }
        }
        else
        {
            m_product.Properties.TryGetValue("chest_id", out chestId);
        }

        return chestId;
    }

    /// <summary>
    /// Clamps a negative remainder to 0 so an expired offer settles on zero. Example: 12.7 and then
    /// 12.2 seconds both floor to 12 and cause one redraw; 11.9 floors to 11 and triggers the next.
    /// </summary>
    void Update()
    {
        if (m_offer != null)
        {
            double secondsRemaining = m_offer.SecondsRemaining;
            if (secondsRemaining < 0)
            {
                secondsRemaining = 0;
            }
            int secondsInt = (int)Math.Floor(secondsRemaining);
            if (m_prevSecondsRemaining != secondsInt)
            {
                m_prevSecondsRemaining = secondsInt;
                string timerText = TimeFormatterExtensions.TimeToString(secondsRemaining);
                if (m_timerText != null)
                {
                    m_timerText.SetText(timerText);
                }

                if (m_additionalTimerText != null)
                {
                    m_additionalTimerText.SetLocalisedTextParams(timerText);
                }
            }
        }
    }

    /// <summary>
    /// Parameterless entry point for UI events, using the serialized default origin.
    /// </summary>
    public void _Purchase()
    {
        Purchase(m_defaultPurchaseOrigin);
    }

    /// <summary>
    /// Does nothing until Populate has stored a manager and a product. Non-store origins are passed
    /// by their enum name.
    /// </summary>
    public void Purchase(LimitedTimeOfferPopup.Origin origin)
    {
        if (m_store == null || m_product == null)
        {
            return;
        }

        string originString = origin != LimitedTimeOfferPopup.Origin.store ? origin.ToString() : null;
        // Without an offer, the product is bought with no chest and no bundle name.
        if (m_offer == null)
        {
            m_store.PurchaseProductWithChest(m_product, null, null, originString);
        }
        else
        {
            // A new chest is made here rather than reusing m_chest; if it cannot be made, nothing
            // is purchased. After the purchase call, an acquisition funnel event carrying the
            // duplicate count is sent when the offer's reward resolves to a collectable.
            Chest chest = ManagerCollection.Get<ChestManager>().MakeChest(GetChestID());
            if (chest != null)
            {
                m_store.PurchaseProductWithChest(m_product, chest, m_offer.BundleName, originString);
                ICollectable collectable = ICollectableUtils.GetCollectable(m_offer.EventData.RewardType, m_offer.EventData.RewardID);
                if (collectable != null)
                   Singleton<Tracking>.Instance.SendFunnelEvent(FunnelData.FunnelType.LTEAcquire, collectable.CalculateTotalDuplicatesAcquired(), 0, collectable.Id, m_offer.GetTrackingFunnelVersionOverride());
            }
        }
    }

    public void OnClose()
    {
        if (m_characterPopulator != null)
        {
            m_characterPopulator.OnClose();
        }
    }
    /// <summary>
    /// Purchase hit area, enabled only while online (see Populate).
    /// </summary>
    [SerializeField]
    private HitArea buyBtn;
    /// <summary>
    /// Shown while offline; its presence also turns off the cost spinners.
    /// </summary>
    [SerializeField]
    private GameObject offlineBtn;
    /// <summary>
    /// Shown only while online.
    /// </summary>
    [SerializeField]
    private GameObject onlineBtn;
}
