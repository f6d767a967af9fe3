using UnityEngine;
using UnityEngine.UI;
using MelriLor.CloudSave;
using MelriLor;

/// <summary>
/// A UI display for a CloudProfile.
/// </summary>
public class CloudProfileUI : MonoBehaviour
{
    [SerializeField]
    private Text m_timeText;

    [SerializeField]
    private Text m_premiumCurrencyText;

    [SerializeField]
    private Text m_cashText;

    /// <summary>
    /// Updates the UI to display the given cloud profile (or an empty, null profile!)
    /// </summary>
    /// <param name="profile">The profile to display (or null)</param>
    public void SetProfile(CloudProfile profile)
    {
        // A null profile shows dashes in every field instead of values.
        if(profile == null)
        {
            m_timeText.text = "--";
            m_premiumCurrencyText.text = "--";
            m_cashText.text = "--";
        } 
        else
        {
            // Assumes the identifier is a DKCCloudSaveIdentifier; any other type leaves identifier
            // null and the next line fails.
            DKCCloudSaveIdentifier identifier = profile.CloudIdentifier as DKCCloudSaveIdentifier;

            m_timeText.text = TimeFormatterExtensions.TimeToString(identifier.TotalSeconds);
            m_premiumCurrencyText.text = NumberFormatter.NumberToString(identifier.CurrentPremiumCurrency);
            // Soft currency uses decimal formatting, while premium currency does not.
            m_cashText.text = NumberFormatter.NumberToString(identifier.CurrentSoftCurrency, NumberFormatterOptions.Decimals);
        }
    }
}
