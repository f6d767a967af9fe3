/*
 * Debug menu tab with button handlers that buy currency generator groups and their generators,
 * save or wipe the local profile, delete cloud saves and spawn presents. The purchase handlers
 * work through CurrencyGeneratorManager. UnlockAllLocations and BuyAllRooms fetch it as a
 * singleton, while UnlockLocation gets it from ManagerCollection.
 */
using Clicker.Core;

using MelriLor.CloudSave;
using MelriLor.Core.Storage;
using MelriLor.PCubed.Services;

using UnityEngine;
using UnityEngine.UI;

public class DebugProfileScreen : DebugMenuTab
{
	[SerializeField]
	private UberButton m_chineseButton;
	
	[SerializeField]
	private UberButton m_subsButton;

	[SerializeField]
	private UberButton m_gemsForIVIButton;

	[SerializeField]
	private Text m_restrictedIDText;

	private RestrictionsManager m_restrictionManager;

	public override void Awake()
	{
		base.Awake ();
		m_restrictionManager = ManagerCollection.Get<RestrictionsManager> ();

		Populate();
	}

	public void Populate()
	{
	}

	/// <summary>
	/// Only groups not yet bought also get their first generator bought; groups already owned are
	/// left untouched.
	/// </summary>
	public void UnlockAllLocations()
	{
		CurrencyGeneratorManager manager = SingletonInstance<CurrencyGeneratorManager>.Instance;
		for( int i = 0; i < manager.MaxGeneratorGroups; ++i ) {
			CurrencyGeneratorGroup group = manager.GetCurrencyGeneratorGroup( i );
			if( !group.IsPurchased ) {
				group.Purchase();
				group.GetGenerator( 0 ).Purchase();
			}
		}
	}

	/// <summary>
	/// Calls Purchase on every group and on every generator slot up to MaxGeneratorsPerGroup,
	/// without checking what is already owned.
	/// </summary>
	public void BuyAllRooms()
	{
		CurrencyGeneratorManager manager = SingletonInstance<CurrencyGeneratorManager>.Instance;

		for( int i = 0; i < manager.MaxGeneratorGroups; ++i ) {
			CurrencyGeneratorGroup group = manager.GetCurrencyGeneratorGroup( i );
			group.Purchase();
			for( int j = 0; j < manager.MaxGeneratorsPerGroup; ++j ) {
				group.GetGenerator( j ).Purchase();
			}
		}
	}

	public void SaveProfilePressed()
	{
		SingletonInstance<Profile>.Instance.SaveAll();
	}

	public void DeleteCloudSaves()
	{
		ICloudSavePlatform platform = CloudSaveManager.Platform;
		if(platform != null)
		{
			platform.DeleteAllSaves();
		}
	}

	public void DeleteProfilePressed()
	{
		//disable saving
		SingletonInstance<Profile>.Instance.DebugDisableSaveLoad();

		//Delete all known save keys
		PlayerPrefs.DeleteAll();
		PlayerPrefs.Save();
		Application.Quit();

		KeyValueStorage.Clear();
		KeyValueStorage.Flush();

		DKCLog.Log("Profile deleted");
	}

	/// <summary>
	/// Buys every group below index together with all of its generators. Group index itself is
	/// bought with only its first generator, and only if it isn't owned yet. For example, index 2
	/// fully buys groups 0 and 1 and opens group 2.
	/// </summary>
	public void UnlockLocation (int index)
	{
		CurrencyGeneratorManager manager = ManagerCollection.Get<CurrencyGeneratorManager>();
		for (int i = 0; i < index; ++i)
		{
			CurrencyGeneratorGroup group = manager.GetCurrencyGeneratorGroup (i);
			var gens = group.Generators;
			if (!group.IsPurchased)
            {
                group.Purchase ();
            }

			for (int j = 0; j < gens.Count; ++j)
            {
				if (!gens[j].IsPurchased)
				{
					gens[j].Purchase ();
                }
            }
        }

        CurrencyGeneratorGroup group2 = manager.GetCurrencyGeneratorGroup (index);
		// Group index gets its first generator only when the group itself was just bought here.
		if (!group2.IsPurchased)
        {
            group2.Purchase ();
			group2.Generators[0].Purchase();
		}
	}

	public void SpawnStandaredPresent()
	{
		ManagerCollection.Get<PresentManager>().SpawnBasicPresent();
	}

	public void SpawnIVIPresent()
	{
		ManagerCollection.Get<PresentManager>().SpawnIVIPresents (true);
	}

	public void ForceSubActive()
	{
	}

	public void ChineseVersionButtonPressed()
	{
	}

	public void ForceIVIGems()
	{
	}

	public void AddMonthlyCard()
	{
	}

	public void RemoveMonthlyCard()
	{
	}

	public override void SaveProfile ()
	{

	}
	
	public override void LoadProfile ()
	{

	}
}
