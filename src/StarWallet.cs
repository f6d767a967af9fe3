/*
 * Wraps the profile's RaidKeyCurrency wallet with an unlock time that gates adding, a tier marker
 * for an anticipated chest, and the value last shown. Add credits only once the current UTC time
 * has reached the unlock date, then queues a save on the owning manager and raises StarsAdded.
 * Spend checks affordability and then resets the marker and the unlock date to now. The unlock
 * date and the tier are saved under the manager's profile key, and the wallet saves itself.
 */
using System;
using UnityEngine;
using MelriLor.Core;
using MelriLor.Core.Storage;

/// <summary>
/// The wallet for the StarsCurrency currency
/// Extends the wallet owned by the StarsManager
/// Trigger actions with specific amounts of StarsCurrency added
/// </summary>
public sealed class StarWallet
{
	public StarWallet(StarManager manager)
	{
		m_manager = manager;
        // Starting at now means Add works at once, until a later unlock date is set or loaded.
        m_unlockDate = DKCTime.UtcNow; // mark as unlocked by default
        m_wallet = Profile.Instance.GetWallet(Currency.RaidKeyCurrency);
	}
    
    public DateTime UnlockDate { get { return m_unlockDate; } }
    
    public double Value { get { return m_wallet.Value; } }
    
    public double PreviouslyDisplayedValue { get { return m_previouslyDisplayedValue; } }
    
    public int AnticipatingChestForTier { get { return m_anticipatingChestForTier; } set { m_anticipatingChestForTier = value; } }
    
    public bool Add(int amount, EconomyTracking.Context context, string lteID)
    {
        bool result = false;
        // Before the unlock date the amount is dropped and false is returned; nothing is queued or
        // raised.
        if (DKCTime.UtcNow >= m_unlockDate)
        {
            result = true;
            m_wallet.Add(amount, context, lteID);
            Profile.Instance.QueueSave(m_manager);
            
            StarsAdded?.Invoke(amount);
        }
    
        return result;
    }
    
    /// <summary>
    /// Later reads of PreviouslyDisplayedValue then lag Value by whatever has been added since.
    /// </summary>
    public void Displayed() {	m_previouslyDisplayedValue = Value; }
    
    public bool CanAfford(double amountRequired) { return m_wallet.CanAfford(amountRequired); }
    
	public void Clear(DateTime unlockDate)
    {
        m_anticipatingChestForTier = -1; // reset ready for the next chest

        SetUnlockDate(unlockDate);
    }
    
    public void SetUnlockDate(DateTime unlockDate)
    {
        m_unlockDate = unlockDate;
        Profile.Instance.QueueSave(m_manager);
    }
    
    
	/// <summary>
	/// Returns true when the cost is affordable and then reopens adding from now; returns false and
	/// changes nothing otherwise.
	/// </summary>
	public bool Spend(double cost)
    {
        bool result = false;
        if (CanAfford(cost) == true)
        {
            result = true;
            Clear(DKCTime.UtcNow); // reset the timer and stars etc.
        }
        
        return result;
    }
	
	public void SaveProfile(DictionaryValue profileData, String profileKey)
    {
        // The date is stored through ToBinary so its Kind is kept, and LoadProfile reads it back
        // with FromBinary.
        long unlockDateBinary = m_unlockDate.ToBinary();
        profileData.BulkSet(profileKey + ".UnlockTime", unlockDateBinary);
        
        profileData.BulkSet(profileKey + ".AnticipatingChestForTier", m_anticipatingChestForTier);
        
        m_wallet.SaveProfile();
    }
	
	public void LoadProfile(DictionaryValue profileData, String profileKey)
    {
        if(profileData != null)
        {
            long unlockDateBinary = profileData.Get<long>(profileKey + ".UnlockTime");
            m_unlockDate = DateTime.FromBinary(unlockDateBinary);
            
            // The tier defaults to -1, meaning no chest is anticipated, when the key is absent.
            m_anticipatingChestForTier = profileData.Get<int>(profileKey + ".AnticipatingChestForTier", -1);
        }
        else
        {
            m_unlockDate = DKCTime.UtcNow;
            m_anticipatingChestForTier = -1;
        }
        
        // Set on every load so the displayed baseline starts equal to the loaded value.
        m_previouslyDisplayedValue = m_wallet.Value;
    }
	
	private double m_previouslyDisplayedValue;
	
    /// <summary>
    /// add a listener to be notified when a certain amount of StarsCurrency has been added
    /// </summary>
    public Action<int> StarsAdded = (amount) => {};

	private DateTime m_unlockDate;

    private int m_anticipatingChestForTier = -1;

	private StarManager m_manager;
	private Wallet m_wallet;
}
