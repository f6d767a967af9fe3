/*
 * Tracks one monthly-card product that grants a daily chest for a counted number of days and runs
 * three spells from its subscription definition. The caller sets ProcessedTime, and
 * RewardAllDailyChestsDue then counts the days from NextRewardTime up to that time. It moves
 * NextRewardTime past those days and posts one inbox message per reward, lowering the remaining
 * count each time. The definition is looked up lazily from the store catalogue and cached, and
 * both the reward messages and Cast use it. The timestamps and count are saved to and loaded from
 * key-value storage under a key built from the product id.
 */
using System;

using MelriLor.Core.Storage;
using MelriLor.PCubed;
using MelriLor.Store;
using MelriLor.Localisation;
using MelriLor.Core;

using UnityEngine;

public class MonthlyCard
{
  /// <summary>
  /// Passed to the inbox message builder for each daily-chest message in RewardDailyChest.
  /// </summary>
  private static readonly int MESSAGE_DURATION = 30;
  private DateTime m_processedTimeStamp;
  private DateTime m_nextRewardTimeStamp;
  private int m_rewardsRemaining;
  private SubscriptionDefinition m_definition;
  /// <summary>
  /// Three spell slots that Stop, UpdateTime and AddTime iterate without null checks; the
  /// constructor fills each one from an empty definition id before any Cast.
  /// </summary>
  private ISpell[] m_spell = new ISpell[3];
  private MonthlyCard()
  {
    m_spell[0] = SpellFactory.CreateFromDefinitionID(null, string.Empty);
    m_spell[1] = SpellFactory.CreateFromDefinitionID(null, string.Empty);
    m_spell[2] = SpellFactory.CreateFromDefinitionID(null, string.Empty);
  }

  public string ProductID { get; private set;  }

  public DateTime ProcessedTime
  {
    get
    {
      return m_processedTimeStamp;
    }
    set
    {
      m_processedTimeStamp = value;
    }
  }
  public DateTime NextRewardTime
  {
    get
    {
      return m_nextRewardTimeStamp;
    }
    set
    {
      m_nextRewardTimeStamp = value;
    }
  }
  public int DailyRewardsRemaining
  {
    get
    {
      return m_rewardsRemaining;
    }
    set
    {
      m_rewardsRemaining = value;
    }
  }

  private static DateTime ConvertTimeStampToDate(long timeStamp)
  {
    return timeStamp.EpochTimeToUTCTime();
  }
  private static long ConvertDateToTimeStamp(DateTime date)
  {
    long timestamp = (long)(date - Helpers.EpochTimeStamp).TotalSeconds;
    return timestamp;
  }

  /// <summary>
  /// Starts a card with a full month of rewards. NextRewardTime is one day after ProcessedTime, so
  /// CheckRewardsDue returns 0 until ProcessedTime moves forward a full day. Server time is used
  /// only when DKCTime reports it can be trusted; otherwise local UTC is used.
  /// </summary>
  public static MonthlyCard ConstructFromID(string productID)
  {
    DateTime timenow = DKCTime.GetCurrentServerTime();

    if (!DKCTime.ShouldTrustServerTime())
    {
      timenow = DKCTime.UtcNow;
    }

    MonthlyCard card = new MonthlyCard
    {
      ProductID = productID,
      m_processedTimeStamp = timenow,
      m_nextRewardTimeStamp = timenow.AddDays(1),
      m_rewardsRemaining = MonthlyCardManager.DAYS_IN_MONTH,
    };
    return card;
  }

  
  /// <summary>
  /// Returns null when no stored profile exists for the product id; in that case the defaults
  /// loaded into the card are thrown away with it.
  /// </summary>
  public static MonthlyCard ConstructFromProfile(string productID)
  {
    MonthlyCard card = new MonthlyCard {
      ProductID = productID,
    };

    if (card.TryLoadProfile())
    {
      return card;
    }
    else
    {
      return null;
    }
  }

  /// <summary>
  /// Changes only the remaining reward count; the timestamps stay as they are.
  /// </summary>
  public void ExtendByMonth()
  {
    m_rewardsRemaining += MonthlyCardManager.DAYS_IN_MONTH;
  }

  public void ShortenByMonth()
  {
    m_rewardsRemaining -= MonthlyCardManager.DAYS_IN_MONTH;
  }

  public int CheckRewardsDue()
  {
    return CheckRewardsDueInternal(CheckRewardsBehaviour.Get);
  }

  private enum CheckRewardsBehaviour
  {
    Get,
    Commit
  }
  /// <summary>
  /// Counts the due days by stepping a copy of NextRewardTime one day at a time while it is not
  /// after ProcessedTime. Example: next = day 1 00:00, processed = day 3 12:00, 30 remaining gives
  /// day 1, day 2 and day 3 counted, so it returns 3 with the copy at day 4 00:00.
  /// </summary>
  private int CheckRewardsDueInternal(CheckRewardsBehaviour behaviour)
  {
    int count = 0;
    DateTime nextRewardTimeStamp = NextRewardTime;
    // The loop is bounded by the rewards left, so no more than m_rewardsRemaining days are counted
    // however far ProcessedTime has run ahead; the count itself is not changed here.
    for (int iValue = m_rewardsRemaining; iValue > 0; --iValue)
    {
      if (nextRewardTimeStamp > ProcessedTime)
      {
        break;
      }
      ++count;
      nextRewardTimeStamp = nextRewardTimeStamp.AddDays(1);
    }

    // Get leaves NextRewardTime untouched, so CheckRewardsDue can be called repeatedly with the
    // same answer; Commit moves it past the counted days.
    if (behaviour == CheckRewardsBehaviour.Commit)
    {
      NextRewardTime = nextRewardTimeStamp;
    }

    return count;
  }

  /// <summary>
  /// ProcessedTime must already hold the current time; each counted day produces one
  /// RewardDailyChest call, and that call lowers the remaining count.
  /// </summary>
  public void RewardAllDailyChestsDue(SubscriptionDatabase subDatabase)
  {
    int count = CheckRewardsDueInternal(CheckRewardsBehaviour.Commit);
    if (count > 0)
    {
      DKCLog.Log("MonthlyCard: Days due: {0}", count);
      DKCLog.Log("MonthlyCard: Rewards given at {0}", ProcessedTime);

      for (int i = 0; i < count; ++i)
      {
        RewardDailyChest(subDatabase);
      }
    }
  }
    
  /// <summary>
  /// Resolves the definition through the catalogue product's sub_id property, using "UNDEFINED"
  /// when the product or the property is missing. A found definition is cached, and a null result
  /// is looked up again on the next call.
  /// </summary>
  void CacheDefinition(SubscriptionDatabase subDatabase)
  {
    if (m_definition == null)
    {
      StoreProduct storeProduct;
      ManagerCollection.Get<PurchaseManager>().Catalogue.TryGetProduct(ProductID, out storeProduct);

      string subscription_id = null;

      if (storeProduct != null)
      {
        storeProduct.Properties.TryGetValue("sub_id", out subscription_id);
      }

      if (subscription_id == null)
      {
        subscription_id = "UNDEFINED";
      }
      m_definition = subDatabase.GetDefinitionByStringId(subscription_id, true);
    }
  }
    
  public void RewardDailyChest(SubscriptionDatabase subDatabase)
  {
    // Lowered before the message is built so the text shows the days left after this reward; this
    // happens even when no message is sent.
    m_rewardsRemaining--;
    CacheDefinition(subDatabase);

    if (m_definition != null && !string.IsNullOrEmpty(m_definition.DailyChestId))
    {
      string title = Localisation.Instance.Translate("STORE_IAP_NAME_MONTHLY_CARD");
      string message = Localisation.Instance.Translate("DAYS_REMAINING");
      // With 2 remaining before this reward the count becomes 1 and the singular text is used,
      // giving "1 <text>."; 0 and counts above 1 use the plural text.
      if(m_rewardsRemaining == 1)
        message = Localisation.Instance.Translate("SINGLEDAY_REMAINING");
      message = string.Format("{0} {1}.", m_rewardsRemaining, message);

      // At or below the upsell threshold the expiring-soon text is appended, and once the count
      // reaches 0 the top-up text is appended instead.
      if (m_rewardsRemaining <= MonthlyCardManager.UPSELL_DAYS)
      {
        string UpsellAddition = Localisation.Instance.Translate("MONTHLY_CARD_EXPIRE_SOON");
        if (m_rewardsRemaining == 0)
          UpsellAddition = Localisation.Instance.Translate("MONTHLY_CARD_TOP_UP");
        message = message + " " + UpsellAddition;
      }

      ClientOnlyInboxMessage monthlyCardMessage = InboxManagerHelpers.MonthlyCardMessage(title, message, m_definition.DailyChestId, MESSAGE_DURATION);
      ManagerCollection.Get<InboxManager>().AddClientOnlyMessage(monthlyCardMessage);
    }

    DKCLog.Debug("MonthlyCard: {0} sent! {1} rewards remaining", ProductID, m_rewardsRemaining);
  }
    
  public void Cast(SubscriptionDatabase database, ISpellCaster caster)
  {
    // Stops whatever the current spells are running before the slots are replaced.
    if (m_spell[0] != null)
    {
      Stop();
    }

    CacheDefinition(database);
    if (m_definition != null)
    {
      // start no matter what; the effect may not be of the same type as the
      // one we are currently running
      m_spell[0] = SpellFactory.CreateFromDefinitionID(caster, m_definition.SpellId1);
      m_spell[1] = SpellFactory.CreateFromDefinitionID(caster, m_definition.SpellId2);
      m_spell[2] = SpellFactory.CreateFromDefinitionID(caster, m_definition.SpellId3);
    }
    else
    {
      // Without a definition the slots get spells built from an empty id, as in the constructor,
      // and an error is logged.
      m_spell[0] = SpellFactory.CreateFromDefinitionID(caster, string.Empty);
      m_spell[1] = SpellFactory.CreateFromDefinitionID(caster, string.Empty);
      m_spell[2] = SpellFactory.CreateFromDefinitionID(caster, string.Empty);
      DKCLog.Error(string.Format("MonthlyCard: No spell definition found for product '{0}', sub_id '{1}'", ProductID, string.Empty));
    }

    DKCLog.Debug(string.Format("MonthlyCard: Casting {0}", ProductID));
    // Each newly created spell gets one OnTimer call straight away.
    for (int i = 0; i < m_spell.Length; ++i)
    {
      m_spell[i].OnTimer();
    }
  }

  public void Stop()
  {
    DKCLog.Debug(string.Format("MonthlyCard: Stopping {0}", ProductID));
    for (int i = 0; i < m_spell.Length; ++i)
    {
      m_spell[i].StopAllEffects();
    }
  }

  public void UpdateTime(double deltaTime)
  {
    // Every spell is advanced before any OnTimer call runs, both here and in AddTime.
    for (int i = 0; i < m_spell.Length; ++i)
    {
      m_spell[i].UpdateTime(deltaTime);
    }
    for (int i = 0; i < m_spell.Length; ++i)
    {
      m_spell[i].OnTimer();
    }
  }

  public void AddTime(double deltaTime)
  {
    foreach (ISpell spell in m_spell)
    {
      spell.AddTime(deltaTime);
    }
    foreach (ISpell spell in m_spell)
    {
      spell.OnTimer();
    }
  }

  // == PROFILE CONTROL ==
  public void SaveProfile()
  {
    // The key includes the product id, which is not stored as a field, so TryLoadProfile and
    // ClearProfile build the same key. BulkClear drops fields from any earlier save before the
    // three fields are written.
    DictionaryValue dict = KeyValueStorage.GrabDictionary("monthlyCards:card:" + ProductID);
    dict.BulkClear();
    dict.BulkSet("processedTimeStamp", m_processedTimeStamp);
    dict.BulkSet("nextRewardTimeStamp", m_nextRewardTimeStamp);
    dict.BulkSet("rewardsRemaining", (int)m_rewardsRemaining);
    dict.FinishBulk();

  }

  private bool TryLoadProfile()
  {
    DictionaryValue dict;
    bool success = KeyValueStorage.TryGetKeyValue("monthlyCards:card:" + ProductID, out dict);
    // Missing fields default to the current UTC time and zero rewards.
    m_processedTimeStamp = dict.SafeGet("processedTimeStamp", DKCTime.UtcNow);
    m_nextRewardTimeStamp = dict.SafeGet("nextRewardTimeStamp", DKCTime.UtcNow);
    m_rewardsRemaining = dict.SafeGet<int>("rewardsRemaining", 0);
    return success;
  }
  public static void ClearProfile(string productID)
  {
    DictionaryValue dict;
    bool success = KeyValueStorage.TryGetKeyValue("monthlyCards:card:" + productID, out dict);
    if(success)
    {
      dict.Clear();
    }
  }
  // == END OF PROFILE CONTROL ==
}
