using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class ChestInfoPopup : Popup
{
	#region Variables
	[SerializeField]
	private BasicTopBar m_topbar = null;
	[SerializeField]
	private DKCButton m_gemBuyButton = null;
	[SerializeField]
	private DKCButton m_keyBuyButton = null;

	[SerializeField]
	private ChestImagePopulator m_chestPopulator = null;
	[SerializeField]
	private Text m_nameText = null;
	[SerializeField]
	private GameObject m_monsterIcon = null;
	[SerializeField]
	private GameObject m_spellIcon = null;
	[SerializeField]
	private GameObject m_trapIcon = null;
	[SerializeField]
	private Text m_goldGemsText = null;
	[SerializeField]
	private CollectablePopulator m_collectablePopulator = null;

	[SerializeField]
	private List<MonsterChestRarity> m_chestRaritys = new List<MonsterChestRarity>();

	[SerializeField]
	private GameObject m_chestPurchaseLimit = null;

	/// <summary>
	/// This callback will be invoked if the chest has been successfully purchased.
	/// </summary>
	private Action purchasedCallback = null;

	private Chest m_chest;
	private ICollectable m_collectable;
	private ChestInfoDisplayType m_displayType;
	#endregion

	#region Public functions
	/// <summary>
	/// Plays sound at start of popup
	/// </summary>
	private void Start()
	{
		ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.UI_Generic_PopupOpen);
	}

	/// <summary>
	/// Show a chest info popup.
	/// This function requires the chest type (that determines the appearance and behaviour of the popup), the chest definition (allows the popup to unbox the chest to determine its rewards) and a possible collectible to show
	/// inside the popup.
	/// The chest purchased callback need only be filled in if this pop up will be purchasing the chest.
	/// </summary>
	public static void ShowPopup(MonoBehaviour coroutineRunner, Chest chest, ChestInfoDisplayType displayType, Action purchasedCallback = null, ICollectable collectable = null)
	{
		coroutineRunner.StartCoroutine( ShowCoroutine( coroutineRunner, chest,displayType, purchasedCallback, collectable ) );
	}

	/// <summary>
	/// Coroutine for showing a chest info popup.
	/// </summary>
	public static IEnumerator ShowCoroutine(MonoBehaviour coroutineRunner, Chest chest, ChestInfoDisplayType displayType, Action purchasedCallback, ICollectable collectable )
	{
		SceneTransitionManager sceneManager = ManagerCollection.Get<SceneTransitionManager>();

		// Waits for the popup scene to load before looking the popup up.
		yield return coroutineRunner.StartCoroutine( sceneManager.LoadPopupAysnc( PopupType.ChestInfo ) );

		ChestInfoPopup popup = sceneManager.GetCurrentPopup<ChestInfoPopup>();
		// If loading produced no popup of this type, nothing is shown and the coroutine ends.
		if ( popup != null )
		{
			sceneManager.SetUIState( PopupType.GemsToGold );

			// A null callback leaves the existing value in place rather than clearing it.
			if ( purchasedCallback != null )
			{
				popup.purchasedCallback = purchasedCallback;
			}

			// Display type and collectable must be set before Populate, which reads both from the
			// popup.
			popup.m_displayType = displayType;
			popup.m_collectable = collectable;
			popup.Populate( chest );

			// Keeps the coroutine running until the popup closes, so callers can yield on it.
			yield return popup.WaitForClose();
		}
	}

	/// <summary>
	/// This function populates the chest info popup with data from the chest database. It should be used for when want the chest owned sprite.
	/// The chest must be specified; the collectable to show is taken from the popup.
	/// </summary>
	/// <param name="chest">The chest to show.</param>
	public void Populate( Chest chest )
	{
        m_chest = chest;
		ChestDefinition chestDef = m_chest.Definition;
		// A chest with no definition or reward closes the popup at once instead of showing partial
		// data.
		if ( chestDef == null )
		{
			DKCLog.Warning( "Chest specified for monster chest is invalid" );
			Close();
			return;
		}

		RewardDefinition chestRewardDef = ManagerCollection.Get<RewardManager>().FindReward( chestDef.RewardID );
		if ( chestRewardDef == null )
		{
			DKCLog.Warning( "Chest specified for monster chest is invalid" );
			Close();
			return;
		}

		m_chestPopulator.SetChest( chestDef.Type );
		m_nameText.text = LocalisationStrings.GetFullChestName( chestDef );

		Color textColour = ManagerCollection.Get<ChestManager>().Visuals.GetColourForChestType( chestDef.Type );
		m_nameText.color = textColour;

		// Each icon shows only when the reward guarantees at least one of that card type.
		m_monsterIcon.SetActive( chestRewardDef.MinimumMonsterCollectableRewards > 0 );
		m_spellIcon.SetActive( chestRewardDef.MinimumSpellCardCollectableRewards > 0 );
		m_trapIcon.SetActive( chestRewardDef.MinimumTrapCollectableRewards > 0 );

		// Picks one label from the two minimums, for example a gem minimum of 5 and a gold minimum
		// of 0 shows the gems-only text.
		if ( chestRewardDef.PremiumCurrencyMin > 0 && chestRewardDef.SoftCurrencyMin > 0 )
		{
			m_goldGemsText.SetLocalisedText( "POPUP_GOLD_AND_GEMS" );
			m_goldGemsText.gameObject.SetActive( true );
		}
		else if ( chestRewardDef.PremiumCurrencyMin > 0 )
		{
			m_goldGemsText.SetLocalisedText( "POPUP_GEMS" );
			m_goldGemsText.gameObject.SetActive( true );
		}
		else if ( chestRewardDef.SoftCurrencyMin > 0 )
		{
			m_goldGemsText.SetLocalisedText( "POPUP_GOLD" );
			m_goldGemsText.gameObject.SetActive( true );
		}
		else
		{
			m_goldGemsText.gameObject.SetActive(false);
		}

		for ( int idx = 0; idx < m_chestRaritys.Count; ++idx )
		{
			m_chestRaritys[idx].Initialise( chestDef );
		}

		if( m_chestPurchaseLimit != null )
		{
			// Hidden by default so that only the premium branch can show it.
			m_chestPurchaseLimit.SetActive(false);
		}

		// Show nothing
		// Show chest purchase gem button
		// Show chest purchase raid key button
		if ( m_displayType == ChestInfoDisplayType.InfoOnly )
		{
			m_gemBuyButton.gameObject.SetActive( false );
			m_keyBuyButton.gameObject.SetActive( false );
		}
		else if ( chestDef.PurchaseCurrency == Currency.PremiumCurrency )
		{
			m_gemBuyButton.SetSpecifiedText( string.Format( "{0} {1}", "<img=premium/>", chestDef.PurchaseCost.ToStringStandard() ) );

			ChestCapManager chestCapManager = ManagerCollection.Get<ChestCapManager>();
			// The button is disabled only when capping is enabled and the cap is reached; a
			// missing manager counts as not capped.
			bool isChestCapped = ( chestCapManager != null && chestCapManager.IsCapEnabled && chestCapManager.IsCapped );
			if ( m_chestPurchaseLimit != null )
			{
				// The limit notice shows whenever capping is enabled, even if the cap has not yet
				// been reached.
				m_chestPurchaseLimit.SetActive( chestCapManager != null && chestCapManager.IsCapEnabled );
			}

			Wallet wallet = Profile.Instance.GetWallet( Currency.PremiumCurrency );
			// The cap check comes before affordability, so a capped chest stays disabled even when
			// the player has enough gems.
			if ( isChestCapped )
			{
				m_gemBuyButton.SetState( DKCButton.ButtonStates.Disabled );
			}
			else if ( wallet.CanAfford( chestDef.PurchaseCost ) )
			{
				m_gemBuyButton.SetState( DKCButton.ButtonStates.CTA );
			}
			else
			{
				m_gemBuyButton.SetState( DKCButton.ButtonStates.Normal );
			}

			m_gemBuyButton.gameObject.SetActive( true );
			m_keyBuyButton.gameObject.SetActive( false );
		}
		else if ( chestDef.PurchaseCurrency == Currency.RaidKeyCurrency )
		{
			m_keyBuyButton.SetSpecifiedText( string.Format( "{0} {1}", "<img=attack_key/>", chestDef.PurchaseCost.ToStringStandard() ) );

			Wallet wallet = Profile.Instance.GetWallet( Currency.RaidKeyCurrency );
			if ( wallet.CanAfford( chestDef.PurchaseCost ) )
			{
				m_keyBuyButton.SetState( DKCButton.ButtonStates.CTA );
			}
			else
			{
				m_keyBuyButton.SetState( DKCButton.ButtonStates.Normal );
			}

			m_keyBuyButton.gameObject.SetActive( true );
			m_gemBuyButton.gameObject.SetActive( false );
		}

		if ( m_collectable == null )
		{
			m_collectablePopulator.SetVisible( false );
		}
		else
		{
			m_collectablePopulator.SetVisible( true );
			m_collectablePopulator.Populate( m_collectable );
		}

		m_topbar.Initialize( this );
	}

	/// <summary>
	/// Callback from the action button
	/// </summary>
	public void _PurchasedPressed()
	{
		if ( m_chest == null )
		{
			return;
		}
		
		// Without a callback the button does nothing and the popup stays open.
		if ( purchasedCallback != null )
		{
			// Closes before the callback runs; the coroutine below must still be able to run on
			// this object after Close.
			Close();
			StartCoroutine( DelayedPurchaseCallback() );
		}
	}

	private IEnumerator DelayedPurchaseCallback()
	{
		// Waits until the end of the frame, after Close has run, so the callback runs once the
		// popup has begun closing.
		yield return new WaitForEndOfFrame();
		purchasedCallback();
	}

    public override void Close()
    {
		// Play closing sound
		ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.UI_Generic_PopupOpen);
		base.Close();
	}
	#endregion
}
