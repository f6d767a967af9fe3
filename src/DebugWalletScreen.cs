/*
 * Debug tab for editing wallet balances and inspecting currency income. Start caches the four
 * wallets and Update pushes their values to a CurrencyDisplay each frame; the amount and exponent
 * sliders combine into one amount that the add, subtract and set buttons apply to the wallet
 * picked by an integer currency index. A bitmask of MultiplierTypes, toggled by six buttons, feeds
 * an earnings preview over a chosen number of seconds that UpdateGPS recomputes on enable, every
 * frame and on each toggle. SaveOfflineEarnings stores a snapshot of away earnings and generator
 * multipliers that LoadProfile reads back for RefreshOfflineEarnings to show, while SaveProfile
 * and LoadProfile persist the tab's own settings.
 */
using System;
using MelriLor;
using UnityEngine;
using UnityEngine.UI;
using MelriLor.UI;
using MelriLor.Localisation;
using Clicker.Core;
using MelriLor.Core.Storage;
using Random = UnityEngine.Random;
using MelriLor.Core;

public class DebugWalletScreen : DebugMenuTab
{
    /// <summary>
    /// Snapshot of away earnings as read back by LoadProfile; both arrays hold value multipliers in
    /// their first half and speed multipliers in their second, one slot per MultiplierTypes value.
    /// </summary>
    [Serializable]
    public struct OfflineEarnings
    {
        public double AmountEarned;
        public double TimeAway;
        public double OldAmount;
        public double CurAmount;
        public double EarnRate;
        public System.DateTime DateGiven;

        public Clicker.Core.MultiplierTypes[] MultiplierFlags;
        public double[] Multipliers;
    }

    [SerializeField] private Slider m_amountSlider = null;
    [SerializeField] private Slider m_exponentSlider = null;

    [SerializeField] private Text m_amountText = null;
    [SerializeField] private Text m_exponentText = null;
    [SerializeField] private SmartText m_editedCurrencyText = null;
    [SerializeField] private SmartText m_perSecondCurrencyText = null;
    [SerializeField] private SmartText m_setOfflineTimeText = null;

    [SerializeField] private UberButton m_currencyTypeButton = null;

    [SerializeField] private CurrencyDisplay m_currencyDisplay = null;

    [SerializeField] private UberButton m_spellMultiplierButton = null;
    [SerializeField] private UberButton m_trophyMultiplierButton = null;
    [SerializeField] private UberButton m_wheelMultiplierButton = null;
    [SerializeField] private UberButton m_presentMultiplierButton = null;
    [SerializeField] private UberButton m_offlineMultiplierButton = null;
    [SerializeField] private UberButton m_onlineMultiplierButton = null;
    [SerializeField] private InputField m_gpsInput = null;
    [SerializeField] private InputField m_setOfflineTimeInput = null;

    [SerializeField] private SmartText m_offlineEarningsAmountEarned = null;
    [SerializeField] private SmartText m_offlineEarningsTimeAway = null;
    [SerializeField] private SmartText m_offlineEarningsOldAmount = null;
    [SerializeField] private SmartText m_offlineEarningsCurAmount = null;
    [SerializeField] private SmartText m_offlineEarningsEarnRate = null;
    [SerializeField] private SmartText m_offlineEarningsDateGiven = null;
    [SerializeField] private Text m_offlineEarningsMultipliers = null;

    [SerializeField] private Text m_currencyGeneratorMultipliersText = null;
    
    /// <summary>
    /// Currency whose icon the type button shows; ToggleType cycles it.
    /// </summary>
    Currency m_currencyType;
    /// <summary>
    /// Bitmask of MultiplierTypes flags passed to the earnings preview; set and cleared by
    /// ToggleMultiplier and persisted as "GeneratorMultipliers".
    /// </summary>
    int m_generatorType = 0;
    Wallet m_softWallet;
    Wallet m_premWallet;
    Wallet m_prestigeWallet;
    Wallet m_keyWallet;

    /// <summary>
    /// Set only when LoadProfile finds a saved snapshot; until then the multiplier arrays are null
    /// and RefreshOfflineEarnings stops before reading them.
    /// </summary>
    bool m_loadedOfflineEarnings = false;
    OfflineEarnings m_offlineEarnings = new OfflineEarnings();

    void OnEnable()
    {
        UpdateGPS();
        UpdateGeneratorText();
    }

    // Start is called before the first frame update
    void Start()
    {
        m_softWallet = Profile.Instance.GetWallet(Currency.SoftCurrency);
        m_premWallet = Profile.Instance.GetWallet(Currency.PremiumCurrency);
        m_prestigeWallet = Profile.Instance.GetWallet(Currency.PrestigeCurrency);
        m_keyWallet = Profile.Instance.GetWallet(Currency.RaidKeyCurrency);

        RefreshEditedAmount();

        RefreshOfflineEarnings();
    }

    void Update()
    {
        if(m_currencyDisplay != null && m_softWallet != null && m_premWallet != null && m_prestigeWallet != null)
        {
            // Uses the four-currency Populate overload, which forwards each value through
            // CurrencyDisplay.SetCurrency.
            m_currencyDisplay.Populate(m_softWallet.Value, m_premWallet.Value, m_prestigeWallet.Value, m_keyWallet.Value);
        }

        UpdateGPS();
    }

    public void UpdateGPS()
    {
        // The seconds field must parse as a double or double.Parse throws; the preview starts from
        // the cached UtcNowTimestamp and uses the current multiplier mask.
        double seconds = double.Parse(m_gpsInput.text);
        double val = CurrencyGeneratorManager.Instance.CalculateOutputOverTime(seconds, TimeManager.Instance.UtcNowTimestamp, (MultiplierTypes)m_generatorType);

        m_perSecondCurrencyText.text = string.Format("{0}{1} after {2}", "<img=soft/>", val.CurrencyToString(3, false, false), GetFullTimeString(seconds));
    }

    public void UpdateSetOfflineTime()
    {
        int time = int.Parse(m_setOfflineTimeInput.text);
        Profile.Instance.SaveAll();
    }

    void RefreshOfflineEarnings()
    {
        m_offlineEarningsAmountEarned.text = string.Format("{0} {1}", "<img=soft/>", m_offlineEarnings.AmountEarned.CurrencyToString(3, false, false));
        m_offlineEarningsTimeAway.text = string.Format("{0} or {1}s", GetFullTimeString(m_offlineEarnings.TimeAway), m_offlineEarnings.TimeAway);
        m_offlineEarningsOldAmount.text = string.Format("{0} {1}", "<img=soft/>", m_offlineEarnings.OldAmount.CurrencyToString(3, false, false));
        m_offlineEarningsCurAmount.text = string.Format("{0} {1}", "<img=soft/>", m_offlineEarnings.CurAmount.CurrencyToString(3, false, false));
        m_offlineEarningsEarnRate.text = string.Format("{0} {1}", "<img=soft/>", m_offlineEarnings.EarnRate.CurrencyToString(3, false, false));

        
        // Written whether or not a snapshot was loaded; without one, DateGiven is the default
        // DateTime and prints as its minimum value.
        m_offlineEarningsDateGiven.text = string.Format("{0}@{1}", m_offlineEarnings.DateGiven.ToLongDateString(), m_offlineEarnings.DateGiven.ToLongTimeString());

        if(!m_loadedOfflineEarnings)
        {
            return;
        }

        // The flattened arrays are read as two blocks of totalTypeCount entries, block 0 labelled
        // value and block 1 speed; if there were 6 types, entry 8 would be type index 2 of the
        // speed block. A multiplier of 0 is shown red, exactly 1 green and anything else white.
        int totalTypeCount = Enum.GetValues(typeof(MultiplierTypes)).Length;

        string fullString = string.Empty;

        for (int j = 0; j < 2; j++)
        {
            for (int i = 0; i < totalTypeCount; i++)
            {
                double val = m_offlineEarnings.Multipliers[i + (j * totalTypeCount)];
                MultiplierTypes type = m_offlineEarnings.MultiplierFlags[i + (j * totalTypeCount)];
                string typeStr = j == 0 ? "Value Modifier" : "Speed Modifier";

                string offlineTypeStr = type.ToString();
                string color = val == 0.0 ? "red" : val == 1.0 ? "green" : "white";
                fullString += string.Format("<color='{3}'>{0} {1}: {2}</color>\n", offlineTypeStr, typeStr, val, color);
            }
        }

        m_offlineEarningsMultipliers.text = fullString;
    }

    /// <summary>
    /// Returns the name of the first MultiplierTypes value, in Enum.GetValues order, whose bits are
    /// all set in flag, or "Unknown" followed by the number when none match.
    /// </summary>
    string MultiplierTypeString(int flag)
    {
        Array values = Enum.GetValues(typeof(MultiplierTypes));
        foreach (MultiplierTypes value in values)
        {
            int intValue = (int)value;
            if ((flag & intValue) == intValue)
            {
                return value.ToString();
            }
        }

        return "Unknown" + flag;
    }

    /// <summary>
    /// Splits a second count into days, hours, minutes and whole seconds using floor and modulo,
    /// and omits zero parts: 90061 gives "1d 1h 1m 1s", 3600 gives "1h " and 0 gives an empty
    /// string.
    /// </summary>
    string GetFullTimeString(double time)
    {
        int days = (int)Math.Floor(time / (60.0 * 60.0 * 24.0));
        int hours = (int)Math.Floor(time % (60.0 * 60.0 * 24.0) / (60.0 * 60.0));
        int minutes = (int)Math.Floor(time % (60.0 * 60.0) / (60.0));
        int seconds = (int)Math.Floor(time % (60.0));

        string str = string.Empty;

        if(days > 0)
        {
            str += days + "d ";
        }

        if(hours > 0)
        {
            str += hours + "h ";
        }
        
        if(minutes > 0)
        {
            str += minutes + "m ";
        }

        if(seconds > 0)
        {
            str += seconds + "s";
        }

        return str;
    }
    
    public void ToggleType()
    {
        // Steps the currency index by one and wraps at 5, so index 4 goes to (4+1+5)%5 = 0; the
        // button text changes only for the four currencies handled below.
        int count = 5;
        int curType = (int)m_currencyType;

        m_currencyType = (Currency)((curType + 1 + count) % count);

        switch(m_currencyType)
        {
            case Currency.SoftCurrency:
            {
                m_currencyTypeButton.SetText("<img=soft/>");
                break;
            }
            
            case Currency.PremiumCurrency:
            {
                m_currencyTypeButton.SetText("<img=premium/>");
                break;
            }
            
            case Currency.PrestigeCurrency:
            {
                m_currencyTypeButton.SetText("<img=prestige/>");
                break;
            }

            case Currency.RaidKeyCurrency:
            {
                m_currencyTypeButton.SetText("<img=attack_key/>");
                break;
            }
        }
        
        RefreshEditedAmount();
    }

    double GetExponentAmount()
    {
        return m_exponentSlider.value * 3.0;
    }

    double GetAmountEntered()
    {
        // The exponent slider is scaled by 3 so it moves in powers of a thousand: exponent slider
        // 2 and amount slider 1.5 give 10^6 × 1.5 = 1,500,000.
        double amount = Math.Pow(10, GetExponentAmount()) * m_amountSlider.value;
        return amount;
    }

    /// <summary>
    /// type is the integer value of a Currency member; anything other than the four cached wallet
    /// currencies returns null, which the add, subtract and set methods then ignore.
    /// </summary>
    Wallet GetWallet(int type)
    {
        switch(type)
        {
            case (int)Currency.SoftCurrency:
            {
                return m_softWallet;
            }

            case (int)Currency.PremiumCurrency:
            {
                return m_premWallet;
            }

            case (int)Currency.PrestigeCurrency:
            {
               return m_prestigeWallet;
            }

            case (int)Currency.RaidKeyCurrency:
            {
                return m_keyWallet;
            }
        }

        return null;
    }

    public void DebugAddMoney(int type)
    {
        double val = GetAmountEntered();
        Wallet wallet = GetWallet(type);
        if(wallet != null)
        {
            wallet.Add(val, EconomyTracking.Context.Debug);
        }
    }

    public void DebugSubtractMoney(int type)
    {
        double val = GetAmountEntered();
        Wallet wallet = GetWallet(type);
        if(wallet != null)
        {
            wallet.Spend(val, EconomyTracking.Context.Debug);
        }
    }

    public void DebugSetMoney(int type)
    {
        double val = GetAmountEntered();
        Wallet wallet = GetWallet(type);
        if(wallet != null)
        {
            wallet.Set(val);
        }
    }
    
    public void SliderValueChanged()
    {
        RefreshEditedAmount();
    }

    public void RefreshEditedAmount()
    {
        double number = GetAmountEntered();

        // Formats with 2 decimals and splits the result so the number and its suffix fill separate
        // labels and the full text fills a third.
        NumberComponents numCom = NumberFormatter.GetNumberComponents(number, 2, false, false);
        m_amountText.text = numCom.Number;
        m_exponentText.text = numCom.Suffix;
        m_editedCurrencyText.SetText(numCom.Full);
    }

    public void AddTime(int seconds)
    {
        SingletonInstance<UpdatableManager>.Instance.AddTime(seconds);
    }

    public override void SaveProfile()
    {
        // Clears the stored dictionary and rewrites all keys in one bulk pass. The exponent slider
        // is written under "Value" and the amount slider under "Exponent", and LoadProfile reads
        // them back under the same keys. The seconds field must hold an integer here because of
        // int.Parse.
        DictionaryValue dict = KeyValueStorage.GrabDictionary("DebugWallet");
        dict.BulkClear();
        dict.BulkSet("Value", m_exponentSlider.value);
        dict.BulkSet("Exponent", m_amountSlider.value);
        dict.BulkSet("GeneratorMultipliers", m_generatorType);
        int seconds = int.Parse(m_gpsInput.text);
        dict.BulkSet("EarningsCalculator", seconds);
        dict.FinishBulk();
    }

    public override void LoadProfile()
    {
        DictionaryValue dict;
        if(KeyValueStorage.TryGetKeyValue("DebugWallet", out dict))
        {
            m_exponentSlider.value = dict.SafeGet("Value", 0.0f);
            m_amountSlider.value = dict.SafeGet("Exponent", 0.0f);
            
            // Restoring the seconds also recomputes the earnings preview, before the multiplier
            // mask below is loaded.
            ChangeGPSSeconds(dict.SafeGet("EarningsCalculator", 0));
        }

        if(dict != null)
        {
            m_generatorType = dict.SafeGet("GeneratorMultipliers", 0);
        }
        
        // Each button's highlighted state mirrors one bit of the mask, so the buttons match the
        // saved flags without going through ToggleMultiplier.
        m_spellMultiplierButton.IsCTA = (m_generatorType & (int)MultiplierTypes.Spell) == (int)MultiplierTypes.Spell;
        m_trophyMultiplierButton.IsCTA = (m_generatorType & (int)MultiplierTypes.Trophy) == (int)MultiplierTypes.Trophy;
        m_wheelMultiplierButton.IsCTA = (m_generatorType & (int)MultiplierTypes.Wheel) == (int)MultiplierTypes.Wheel;
        m_presentMultiplierButton.IsCTA = (m_generatorType & (int)MultiplierTypes.Present) == (int)MultiplierTypes.Present;
        m_onlineMultiplierButton.IsCTA = (m_generatorType & (int)MultiplierTypes.OnlyOnline) == (int)MultiplierTypes.OnlyOnline;
        m_offlineMultiplierButton.IsCTA = (m_generatorType & (int)MultiplierTypes.OnlyOffline) == (int)MultiplierTypes.OnlyOffline;

        DictionaryValue awayEarnings;
        if(KeyValueStorage.TryGetKeyValue<DictionaryValue>("DebugWallet.awayEarnings", out awayEarnings))
        {
            m_offlineEarnings.AmountEarned = awayEarnings.Get<double>("amountEarned", 0.0);
            m_offlineEarnings.TimeAway = awayEarnings.Get<double>("timeAway", 0.0);
            m_offlineEarnings.OldAmount = awayEarnings.Get<double>("oldAmount", 0.0);
            m_offlineEarnings.CurAmount = awayEarnings.Get<double>("curAmount", 0.0);
            m_offlineEarnings.EarnRate = awayEarnings.Get<double>("earnRate", 0.0);
            m_offlineEarnings.DateGiven = awayEarnings.Get<DateTime>("dateGiven", DateTime.MaxValue);

            int totalTypeCount = Enum.GetValues(typeof(MultiplierTypes)).Length;
            m_offlineEarnings.Multipliers = new double[totalTypeCount * 2];
            m_offlineEarnings.MultiplierFlags = new MultiplierTypes[totalTypeCount * 2];

            for (int j = 0; j < 2; j++)
            {
                for (int i = 0; i < totalTypeCount; i++)
                {
                    // Each slot is stored as "type,multiplier" under the key "multipliers{j},{i}";
                    // a missing key yields "-1,-1", which parses to type -1 and multiplier -1.
                    string[] values = awayEarnings.Get<string>("multipliers" + j + "," + i, "-1,-1").Split(',');
                    double val = double.Parse(values[1]);
                    MultiplierTypes type = (MultiplierTypes)int.Parse(values[0]);
                    m_offlineEarnings.MultiplierFlags[i + (j * totalTypeCount)] = type;
                    m_offlineEarnings.Multipliers[i + (j * totalTypeCount)] = val;
                }
            }

            m_loadedOfflineEarnings = true;
        }
    }

    public void ToggleSpellMultiplier()
    {
        // The button's highlight doubles as the on/off state passed to ToggleMultiplier.
        m_spellMultiplierButton.IsCTA = !m_spellMultiplierButton.IsCTA;
        ToggleMultiplier(MultiplierTypes.Spell, m_spellMultiplierButton.IsCTA);
    }

    public void ToggleWheelMultiplier()
    {
        m_wheelMultiplierButton.IsCTA = !m_wheelMultiplierButton.IsCTA;
        ToggleMultiplier(MultiplierTypes.Wheel, m_wheelMultiplierButton.IsCTA);
    }

    public void ToggleTrophyMultiplier()
    {
        m_trophyMultiplierButton.IsCTA = !m_trophyMultiplierButton.IsCTA;
        ToggleMultiplier(MultiplierTypes.Trophy, m_trophyMultiplierButton.IsCTA);
    }

    public void TogglePresentMultiplier()
    {
        m_presentMultiplierButton.IsCTA = !m_presentMultiplierButton.IsCTA;
        ToggleMultiplier(MultiplierTypes.Present, m_presentMultiplierButton.IsCTA);
    }

    public void ToggleOfflineMultiplier()
    {
        m_offlineMultiplierButton.IsCTA = !m_offlineMultiplierButton.IsCTA;
        ToggleMultiplier(MultiplierTypes.OnlyOffline, m_offlineMultiplierButton.IsCTA);
    }

    public void ToggleOnlineMultiplier()
    {
        m_onlineMultiplierButton.IsCTA = !m_onlineMultiplierButton.IsCTA;
        ToggleMultiplier(MultiplierTypes.OnlyOnline, m_onlineMultiplierButton.IsCTA);
    }

    /// <summary>
    /// Sets or clears the flag's bits in m_generatorType: mask 0 with a type turned on becomes that
    /// flag's value, and turning it off again ANDs with its complement to return to 0; the preview
    /// is then recomputed.
    /// </summary>
    public void ToggleMultiplier(MultiplierTypes type, bool on)
    {
        int intType = (int)type;
        if(!on)
        {
            m_generatorType &= ~intType;
        }
        else
        {
            m_generatorType |= intType;
        }

        UpdateGPS();
    }

    /// <summary>
    /// The seconds go into the input field first because UpdateGPS reads its value from the field
    /// text.
    /// </summary>
    public void ChangeGPSSeconds(int seconds)
    {
        string newGPS = seconds.ToString();
        m_gpsInput.text = newGPS;

        UpdateGPS();
    }

    /// <summary>
    /// The field text is parsed by UpdateSetOfflineTime, which then saves the whole profile through
    /// Profile.Instance.SaveAll.
    /// </summary>
    public void ChangeOfflineTime(int seconds)
    {
        m_setOfflineTimeInput.text = seconds.ToString();

        UpdateSetOfflineTime();
    }

    public void ResetSetOfflineTime()
    {
        ChangeOfflineTime(0);
    }

    /// <summary>
    /// Static, so it runs without an instance of this tab; it overwrites the
    /// "DebugWallet.awayEarnings" dictionary with the given away earnings, the current local time,
    /// and the value and speed multipliers evaluated now for each MultiplierTypes value. The slot
    /// index i follows Enum.GetValues order, the same order LoadProfile uses to rebuild the arrays.
    /// </summary>
    public static void SaveOfflineEarnings(Profile.AwayEarnings awayEarnings)
    {
        DictionaryValue awayEarningsDict = KeyValueStorage.GrabDictionary("DebugWallet.awayEarnings");
        awayEarningsDict.BulkClear();

        awayEarningsDict.BulkSet("amountEarned", awayEarnings.earnings);
        awayEarningsDict.BulkSet("timeAway", awayEarnings.timeAway);
        awayEarningsDict.BulkSet("oldAmount", awayEarnings.beforeCurrency);
        awayEarningsDict.BulkSet("curAmount", awayEarnings.curCurrency);
        awayEarningsDict.BulkSet("earnRate", awayEarnings.offlineCurrencyPerSecond);
        awayEarningsDict.BulkSet("dateGiven", TimeManager.Instance.UtcNow.ToLocalTime());

        //Save all multipliers
        Array types = Enum.GetValues(typeof(MultiplierTypes));
        CurrencyGeneratorManager generatorManager = CurrencyGeneratorManager.Instance;

        for (int j = 0; j < 2; j++)
        {
            int i = 0;
            // j = 0 reads value multipliers and j = 1 speed multipliers, matching the two halves
            // LoadProfile fills.
            MultiplierCollection multipliers = j == 0 ? generatorManager.ValueMultipliers : generatorManager.SpeedMultipliers;
            foreach(object typeObj in types)
            {
                int type = (int)typeObj;
                double multiplier = multipliers.GetMultiplier(TimeManager.Instance.UtcNowTimestamp, (MultiplierTypes)typeObj);
                awayEarningsDict.BulkSet("multipliers" + j + "," + i, type + "," + multiplier);
                i++;
            }
        }

        awayEarningsDict.FinishBulk();
    }

    void UpdateGeneratorText()
    {
        // Uses the same file name that GetGeneratorInfoButtonPressed saves to, so the two stay in
        // step; each key is printed in yellow above its value.
        InboxManagerHelpers.GeneratorInfo generatorInfo = InboxManagerHelpers.GetSavedGeneratorInfo(@"GeneratorInfo.data");
         
        if(generatorInfo == null)
        {
            m_currencyGeneratorMultipliersText.text = "No information recorded.";
            return;
        }

        string toSet = string.Empty;

        foreach(string str in generatorInfo.Keys)
        {
            toSet += string.Format("<color='yellow'>{0}</color>\n{1}\n\n", str, generatorInfo[str]);
        }

        m_currencyGeneratorMultipliersText.text = toSet;
    }

    public void GetGeneratorInfoButtonPressed()
    {
        InboxManagerHelpers.SaveGeneratorInfoLocally(@"GeneratorInfo.data");
        UpdateGeneratorText();
    }
}
