/*
 * A debug tab that lists every artifact from the ArtifactManager in a dropdown by its translated
 * name and shows the selected artifact's state. The dropdown's value is the only selection state:
 * it indexes straight into m_manager.Artifacts. Each button handler changes one artifact or all of
 * them, then calls Populate to redraw. Awake must run first, because it caches the manager that
 * every other method reads. SaveProfile and LoadProfile keep the selected index between sessions.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using MelriLor.UI;
using MelriLor.Core.Storage;

using MelriLor.Localisation;

public class DebugRelicsScreen : DebugMenuTab 
{
	[SerializeField] private Dropdown  m_changeRelicDropdown  = null;
	
	[SerializeField] private Text      m_isUnlockedText       = null;
	[SerializeField] private Text      m_spellIDText          = null;
	[SerializeField] private SmartText m_spellDescText        = null;
	[SerializeField] private Text      m_unlockWeightText     = null;
	[SerializeField] private Text      m_levelText            = null;
	[SerializeField] private Text      m_baseUpgradeCostText  = null;
	[SerializeField] private Text      m_upgradeCostMultiplierText = null;
	
	/// <summary>
	/// Cached in Awake; every handler and CurrentArtifact read it, so none of them works before
	/// Awake has run.
	/// </summary>
	private ArtifactManager m_manager = null;

	#region Init Functions

	override public void Awake()
	{
		base.Awake();
		
		m_manager = ManagerCollection.Get<ArtifactManager>();

		List<string> optionNames = new List<string>();
		// Options are added in the same order as Artifacts, so option i names Artifacts[i], and
		// CurrentArtifact relies on that match.
		for(int i = 0; i < m_manager.Artifacts.Count; ++i)
		{
			optionNames.Add(Localisation.Instance.Translate(LocalisationStrings.GetArtifactName(m_manager.Artifacts[i].Definition.ID)));
		}
		
		m_changeRelicDropdown.AddOptions(optionNames);
		
		Populate();
	}

	#endregion

	#region Main Functions

	public void Populate()
	{
		Artifact artifact = CurrentArtifact();
		if(artifact == null) { return; }

		m_isUnlockedText.text       = artifact.IsUnlocked ? "Yes" : "No";
		m_spellIDText.text          = artifact.Definition.SpellID.ToString();

		SpellDefinition spellDef    = App.Get<CharacterManager>().SpellDatabase.GetDefinitionByStringId(artifact.Definition.SpellID, true);
		m_spellDescText.text        = LocalisationStrings.GetFullSpellDescription(artifact, spellDef, -1, 3, 0);

		m_unlockWeightText.text     = artifact.Definition.UnlockWeight.ToString();
		m_levelText.text            = string.Format("{0} / {1}", artifact.Level, artifact.Definition.MaxLevel);
		m_baseUpgradeCostText.text  = artifact.NextUpgradeCost.ToString();
		m_upgradeCostMultiplierText.text  = artifact.NextUpgradeCost.ToString();

	}
	
	#endregion

	#region Debug Button Functions
	
	public void ChangeRelic(bool increment)
	{
		int currentValue = m_changeRelicDropdown.value;
		int maxValue     = m_changeRelicDropdown.options.Count;

		if (increment)
		{
			// Adding maxValue keeps the left side non-negative, because C# % keeps the dividend's
			// sign. With 5 options, 4 moving up gives (4+1+5)%5 = 0 and 0 moving down gives
			// (0-1+5)%5 = 4. With no options the modulo divides by zero and throws.
			m_changeRelicDropdown.value = (currentValue + 1 + maxValue) % maxValue;
		}
		else
		{
			m_changeRelicDropdown.value = (currentValue - 1 + maxValue) % maxValue;
		}
		
		Populate();
	}

	public void ResetPressed()
	{
		m_manager.ResetArtifact(CurrentArtifact());

		Populate();
	}

	public void UnlockPressed()
	{
		Artifact artifact = CurrentArtifact();
		// Credits exactly the next artifact cost in prestige currency, tagged as debug, so the
		// wallet holds at least that amount when PurchaseArtifact runs.
		Profile.Instance.GetWallet(Currency.PrestigeCurrency).Add(ManagerCollection.Get<ArtifactManager>().NextArtifactCost, EconomyTracking.Context.Debug);
		ManagerCollection.Get<ArtifactManager>().PurchaseArtifact(artifact);

		Populate();
	}

	public void LevelPressed()
	{
		Artifact artifact = CurrentArtifact();
		// The cost is read before UpgradeArtifact runs, so the amount credited is the cost of the
		// artifact's current level.
		Profile.Instance.GetWallet(Currency.PrestigeCurrency).Add(artifact.NextUpgradeCost, EconomyTracking.Context.Debug);
		ManagerCollection.Get<ArtifactManager>().UpgradeArtifact(CurrentArtifact());

		Populate();
	}

	public void UnlockAllButton()
	{
		m_manager.DEBUG_UnlockAll();

		Populate();
	}

	public void LevelAllButton()
	{
		// Calls LevelUp on each artifact directly, so no currency is added or spent.
		for(int i = 0; i < m_manager.Artifacts.Count; ++i)
		{
			Artifact artifact = m_manager.Artifacts[i];

			artifact.LevelUp();
		}

		Populate();
	}
	
	public void ResetAllButton()
	{
		m_manager.DEBUG_ResetAll();

		Populate();
	}

	// ONCHANGE EVENTS FOR UI

	public void SetRelic(int index)
	{
		Populate();
	}

	#endregion

	#region Helper Functions

	override public void SaveProfile()
	{
		// Stores the dropdown index, not an artifact ID, so the saved value is only meaningful
		// while Artifacts keeps the same order.
		KeyValueStorage.SetValue("DebugRelics.SelectedRelic", m_changeRelicDropdown.value);
	}

	override public void LoadProfile()
	{
		// A missing key gives 0, which selects the first artifact.
		m_changeRelicDropdown.value      = (int)KeyValueStorage.GetValue("DebugRelics.SelectedRelic", 0);
	}
	
	private Artifact CurrentArtifact()
	{
		return m_manager.Artifacts[m_changeRelicDropdown.value];
	}

	#endregion
}
