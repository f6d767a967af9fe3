/*
 * Reward amounts parsed from a JSON string: soft currency, premium currency and a chest reward
 * name, with 0 or an empty string passed as the lookup defaults. A null or empty string, or the
 * parameterless constructor, leaves the values at 0, 0 and null.
 */
using MelriLor.Core;
using MelriLor.PCubed;
using System.Collections.Generic;

public class TopEmployeeReward
{
    public TopEmployeeReward()
    {
    }

    public TopEmployeeReward(string data)
    {
        if (!string.IsNullOrEmpty(data))
        {
            var rewardData = JSON.Deserialise(data) as Dictionary<string, object>;
            int softCurrency = 0;
            Helpers.TryGetTypedValue(rewardData, "SoftCurrency", 0, out softCurrency);
            SoftCurrency = softCurrency;
            // The softCurrency local is reused as the out target for the premium value.
            Helpers.TryGetTypedValue(rewardData, "PremiumCurrency", 0, out softCurrency);
            PremiumCurrency = softCurrency;
            string chestReward;
            Helpers.TryGetTypedValue(rewardData, "ChestReward", string.Empty, out chestReward);
            ChestReward = chestReward;
        }
    }

    #region PROPERTIES

    public int SoftCurrency { get; private set; }
    public int PremiumCurrency { get; private set; }
    public string ChestReward { get; private set; }

    #endregion
}
