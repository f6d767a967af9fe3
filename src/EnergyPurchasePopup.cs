/*
 * Popup offering a premium-currency refill of PvP energy. It shows the refill cost while the
 * energy timer runs, or a FREE label otherwise, and redraws when the timer expires. The reset
 * button checks the player's premium wallet, then asks the online event service to reset energy in
 * a coroutine. The purchase is applied through EnergyManager only if the server confirms and the
 * timer is still active. PopupResult tells the opener whether the popup ended by back, continue or
 * purchase.
 */
using System.Collections;
using MelriLor.Core;
using MelriLor.Localisation;
using MelriLor.UI;
using UnityEngine;
using UnityEngine.UI;


public class EnergyPurchasePopup : Popup
{
	public enum Result
	{
		Back,
		Continue,
		Purchase,
		CantAffordPurchase,
		MAX
	}
	
	[SerializeField] private SmartText m_priceText;
	[SerializeField] private SmartText m_priceCtaText;
	private Result m_result;
	private EnergyManager m_energy;
	
	public Result PopupResult => m_result;
	
	#region Unity
	protected override void Awake()
	{
		base.Awake();
		
		// Back is the default, so any close that doesn't go through a button path reports Back.
		m_result = Result.Back;
		m_energy = ManagerCollection.Get<EnergyManager>();
		Refresh();
	}
	
	private void OnEnable()
	{
		m_energy.EnergyTimerExpired += OnTimerExpired;
	}

	private void OnDisable()
	{
		m_energy.EnergyTimerExpired -= OnTimerExpired;
	}
	
	private void OnTimerExpired()
	{
		Refresh();
	}
	#endregion

	private void Refresh()
	{
		if( m_energy.IsTimerActive ) {
			m_priceText.SetText("<img=premium/> " + m_energy.RefillCost);
			m_priceCtaText.SetText("<img=premium/> " + m_energy.RefillCost); 
		} else {
			m_priceText.SetText("<img=premium/> " + Singleton<MelriLor.Localisation.Localisation>.Instance.Translate("FREE"));
			m_priceCtaText.SetText("<img=premium/> " + Singleton<MelriLor.Localisation.Localisation>.Instance.Translate("FREE")); 
		}
	}

    public void _ResetButtonPressed()
    {
        Wallet wallet = SingletonInstance<Profile>.Instance.GetWallet(Currency.PremiumCurrency);
        // If the player can't afford it, the not-enough-gems popup opens, and this popup stays
        // open with its result unchanged.
        if (ManagerCollection.Get<EnergyManager>().CanAffordEnergyReset(wallet))
        {
            StartCoroutine(ResetEnergyCoroutine(wallet)); 
        }
        else
        {
            ManagerCollection.Get<SceneTransitionManager>().ShowPopup(PopupType.NotEnoughGems);
            ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.UI_Button_Generic);
        }
    }

	public IEnumerator ResetEnergyCoroutine(Wallet wallet)
	{
		var asyncOp = ManagerCollection.Get<OnlineServiceManager>().GetService<EventService>().ResetEnergy();
        // The coroutine waits for the request to finish via RetryableWait before reading the
        // result.
        yield return StartCoroutine(asyncOp.RetryableWait());
		
		// A failed request, or a server answer without Reset, still closes the popup, with the
		// result left at Back.
		if (asyncOp.IsSuccessful)
		{
			if (asyncOp.Data.Reset)
			{

				m_result = Result.Purchase;

                // The EnergyManager purchase runs only while the timer is active, so a refill that
                // became free during the request isn't recorded as a purchase, though the result
                // is still Purchase.
                if( m_energy.IsTimerActive ) {
                    ManagerCollection.Get<EnergyManager>().PurchaseEnergyReset(wallet);
                }
			}
		}
		
		Close();
	}

    public void _ContinueButtonPressed()
    {
        m_result = Result.Continue;
        Close();
    }
}
