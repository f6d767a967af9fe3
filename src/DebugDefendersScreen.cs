/*
 * Debug tab for inspecting and editing the defenders held by CharacterManager. Awake copies the
 * defenders into a list sorted owned-first and then by ID. The dropdown's index is an index into
 * that list, read through CurrentDefender. Populate rebuilds the dropdown labels from the same
 * list and refreshes the detail texts for the selected defender. Each action changes defender or
 * manager state and then calls Populate, while Update refreshes only health and revive time each
 * frame. The profile hooks keep the selected index and the duplicates field text.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using MelriLor.UI;
using MelriLor.Core.Storage;
using MelriLor.Localisation;
using Clicker.Core;

public class DebugDefendersScreen : DebugMenuTab
{
	[SerializeField]
	private Dropdown m_defenderNameDropdown;

	[SerializeField]
	Text m_idText;

	[SerializeField]
	Text m_activeSpellIDText;

	[SerializeField]
	Text m_passiveSpellIDText;

	[SerializeField]
	SmartText m_spellActiveDescriptionText;

	[SerializeField]
	SmartText m_spellPassiveDescriptionText;

	[SerializeField]
	Text m_ownedText;

	[SerializeField]
	Text m_unlockedText;

	[SerializeField]
	Text m_assignedRoomText;

	[SerializeField]
	Text m_healthText;

	[SerializeField]
	private InputField m_duplicatesInput;

	[SerializeField]
	private InputField m_levelsInput;

	[SerializeField]
	private Text m_duplicatesText;

	[SerializeField]
	private Text m_levelText;

	[SerializeField]
	private Text m_damageText;

	[SerializeField]
	private Text m_damageMultiplierText;

	[SerializeField]
	private Text m_cooldownText;

	[SerializeField]
	private Text m_attackRangeText;

	[SerializeField]
	private Text m_ReviveTimeText;

	[SerializeField]
	private Text m_movementSpeedText;

	[SerializeField]
	private Text m_healthRegenText;

	[SerializeField]
	private UberButton m_immortalButton;

	/// <summary>
	/// Sorted once in Awake and never re-sorted, so dropdown indices stay stable when ownership
	/// changes later.
	/// </summary>
	List<Defender> defenders;

	CharacterManager m_manager;


	public override void Awake ()
	{
		base.Awake ();

		m_manager = ManagerCollection.Get<CharacterManager> ();
		// A copy, so sorting does not reorder the manager's own list.
		defenders = new List<Defender>(m_manager.Defenders);
		defenders.Sort(SortDropDown);
		// base.Awake has already restored the saved dropdown index, so this first Populate shows
		// the remembered defender as soon as the list exists.
		Populate ();
	}

	void Update()
	{
		Defender defender = CurrentDefender();

		if (defender == null) {
			return;
		}

        m_healthText.text = string.Format ("{0} ~ {1}", defender.Health, defender.MaxHealth);

		// For a dead defender, TimeSpan.Seconds gives only the 0 to 59 seconds component of the
		// wait, so 75 seconds left shows as 15, next to the definition's full revive time.
		if (!defender.IsAlive ()) {
			System.TimeSpan remainingTime = defender.ReviveTime - System.DateTime.UtcNow;
			m_ReviveTimeText.text = string.Format ("{0} / {1}", remainingTime.Seconds.ToString(), defender.Definition.ReviveTime.ToString());
		} else {
			m_ReviveTimeText.text = defender.Definition.ReviveTime.ToString();
		}
    }

	public void Populate()
	{
		List<string> names = new List<string> ();

		// Labels follow the sorted list's order and are prefixed [X] when owned, so option i names
		// defenders[i].
		for(int i = 0; i < defenders.Count; i++)
		{
			var defender = defenders[i];
			string ownedString = (defender.IsOwned ? "[X]" : "[]");
			string name = string.Format("{0}{1}", ownedString, Localisation.Instance.Translate(LocalisationStrings.GetCharacterName(defender.Definition.ID)));
			names.Add(name);
		}

		// Options are cleared and re-added on every call, so the ownership marks stay current.
		m_defenderNameDropdown.options.Clear ();
		m_defenderNameDropdown.AddOptions (names);

		var currentDefender = CurrentDefender ();

		// Only the dropdown is rebuilt when the selected entry is null.
		if (currentDefender == null) {
			return;
		}
		
		m_idText.text = currentDefender.Definition.ID;
		m_ownedText.text = currentDefender.IsOwned ? "Yes" : "No";
		m_unlockedText.text = currentDefender.IsUnlocked ? "Yes" : "No";
		m_levelText.text = currentDefender.Level.ToString ();

		m_assignedRoomText.text = currentDefender.IsAssigned () ? LocalisationStrings.GetRoomName (currentDefender.EnvironmentIndex, currentDefender.RoomIndex) : "Not Assigned";

		UpdateSpellText (currentDefender);

		m_duplicatesText.text = string.Format ("{0} / {1}", currentDefender.Duplicates, currentDefender.DuplicatesRequiredForNextLevel());
		// ModifyAttackDamage applied to 1.0 yields the multiplier itself; a result of 1.5 shows as
		// x1.5.
		m_damageMultiplierText.text = string.Format ("x{0}", currentDefender.ModifyAttackDamage(1.0f));
		m_damageText.text = string.Format ("{0} ~ {1}", currentDefender.Definition.MinDamage, currentDefender.Definition.MaxDamage);
		m_cooldownText.text = currentDefender.DetermineAttackCooldownTime().ToString ();
		m_attackRangeText.text = currentDefender.Definition.AttackRange.ToString();
		m_movementSpeedText.text = currentDefender.Definition.MovementSpeed.ToString();
		m_healthRegenText.text = currentDefender.Definition.HealthRegenPerSecond.ToString();

		// The button's highlighted state mirrors the manager's immortality flag;
		// ToggleDefenderImmortality reads it back.
		m_immortalButton.IsCTA = ManagerCollection.Get<CharacterManager>().DefendersImmortal;
	}

	void UpdateSpellText(Defender defender)
	{
		UpdateSpellText (m_activeSpellIDText, defender.ActiveSpell);
		UpdateSpellText (m_passiveSpellIDText, defender.PassiveSpell);

		m_spellActiveDescriptionText.text = LocalisationStrings.GetFullSpellDescription(defender, defender.ActiveSpell.Definition, -1, 3, 0);
		m_spellPassiveDescriptionText.text = LocalisationStrings.GetFullSpellDescription(defender, defender.PassiveSpell.Definition, -1, 3, 0);
	}

	void UpdateSpellText(Text textControl, ISpell spell)
	{
		textControl.text = spell.Definition.ID;
	}

	//Defender Functions
	public void KillAllDefenders()
	{
		for(int i = 0; i < m_manager.Defenders.Count; i++)
		{
			// Only defenders assigned to a room are killed.
			if(m_manager.Defenders[i].IsAssigned())
			{
				m_manager.Defenders[i].Kill();
			}
		}
		Populate();
	}

	public void PromoteDefender()
	{
		int levelAmount;
		
		// Non-numeric text does nothing; zero or a negative number runs no level-ups but still
		// repopulates.
		if(int.TryParse(m_levelsInput.text, out levelAmount))
		{
			var defender = CurrentDefender();
			for(int i = 0; i < levelAmount; i++)
			{
				defender.LevelUp();
			}
			Populate();
		}
	}

	public void ReviveAllDefenders()
	{
		for(int i = 0; i < m_manager.Defenders.Count; i++)
		{
			m_manager.Defenders[i].Revive();
		}
		Populate();
	}

	public void AddDuplicatesAll()
	{
		int duplicateAmount;
		
		if(int.TryParse(m_duplicatesInput.text, out duplicateAmount))
		{
			// Only the defenders the manager reports as owned receive duplicates.
			var owned = m_manager.GetOwnedDefenders();
			
			for(int i = 0; i < owned.Count; i++)
			{
				AddDuplicatesToDefender(owned[i], duplicateAmount);
			}
			Populate();
		}
	}
	
	public void AddLevelAll()
	{
		int levelAmount;
		
		if(int.TryParse(m_levelsInput.text, out levelAmount))
		{
			var owned = m_manager.GetOwnedDefenders();
			
			for(int i = 0; i < owned.Count; i++)
			{
				for(int j = 0; j < levelAmount; j++)
				{
					owned[i].LevelUp();
				}
			}
			Populate();
		}
	}

	public void UnlockAllDefenders()
	{
		for(int i = 0; i < m_manager.Defenders.Count; i++)
		{
			var defender = m_manager.Defenders[i];

			if(defender.CanBeUnlocked)
			{
				defender.Unlock();
			}
		}
		
		Populate();
	}
	
	public void BuyAllDefenders()
	{
		for(int i = 0; i < m_manager.Defenders.Count; i++)
		{
			var defender = m_manager.Defenders[i];
			
			// Unlock runs before the ownership check, and any defender not yet owned gets a single
			// duplicate.
			if(defender.CanBeUnlocked)
			{
				defender.Unlock();
			}
			
			if(!defender.IsOwned)
			{
				defender.AddDuplicates(1);
			}
		}
		
		Populate();
	}

	public void ChangeDefender(bool increment)
	{
		int currentIndex = m_defenderNameDropdown.value;
		int maxIndex = m_defenderNameDropdown.options.Count;
		
		if (increment) {            
			// Adding maxIndex before the modulo keeps the left operand non-negative, since C# %
			// keeps the sign of the dividend. With 5 options, moving forward from 4 gives
			// (4+1+5)%5 = 0, and moving back from 0 gives (0-1+5)%5 = 4.
			m_defenderNameDropdown.value = (currentIndex + 1 + maxIndex)%maxIndex;
		} else {            
			m_defenderNameDropdown.value = (currentIndex - 1 + maxIndex)%maxIndex;
		}

		Populate();
	}

	/// <summary>
	/// The index is unused; the dropdown has already taken the new value, which Populate reads.
	/// </summary>
	public void SetDefender(int index)
	{
		Populate();
	}

	public void ChangeHealth(bool increment)
	{
		Defender defender = CurrentDefender ();

		if (increment) {
			// Heals or damages by a fixed 50 points with DamageType.None.
			defender.Heal(new DamageInfo(50, DamageType.None));
		} else {
			defender.Damage(new DamageInfo(50, DamageType.None));
		}

		Populate();
	}

	public void AddDuplicates()
	{
		int duplicateAmount;

		if(int.TryParse(m_duplicatesInput.text, out duplicateAmount))
		{
			AddDuplicatesToDefender(CurrentDefender(), duplicateAmount);
			Populate();
		}
	}

	void AddDuplicatesToDefender(Defender defender, int amount)
	{
		defender.AddDuplicates(amount);
	}

	public void ToggleDefenderImmortality()
	{
		// The button state is flipped first and is the value written to the manager, which then
		// saves its profile at once.
		m_immortalButton.IsCTA = !m_immortalButton.IsCTA;
		ManagerCollection.Get<CharacterManager>().DefendersImmortal = m_immortalButton.IsCTA;
		ManagerCollection.Get<CharacterManager>().SaveProfile();
	}

	public void BuyDefender()
	{
		Defender m_defender = CurrentDefender ();
		m_defender.Adopt();
		Populate ();
	}

	public void RandomAssignDefender()
	{
		// Random.Range with ints excludes the upper bound, so the environment is one of the
		// unlocked groups.
		int environmentIndex = Random.Range(0, CurrencyGeneratorManager.Instance.GeneratorGroupsUnlocked);

		if(CurrencyGeneratorManager.Instance.GetCurrencyGeneratorGroup(environmentIndex).IsPurchased)
		{
			// The room is drawn from environmentIndex up to, but not including, the unlocked
			// generator count of group 0. Nothing is assigned unless that generator is owned.
			int roomIndex = Random.Range(environmentIndex, CurrencyGeneratorManager.Instance.GetCurrencyGeneratorGroup(0).CountUnlockedGenerators());

			if(CurrencyGeneratorManager.Instance.IsGeneratorOwned(environmentIndex, roomIndex))
			{
				var defenseSetup = ManagerCollection.Get<DefenseSetupManager>().GetDefenseSetup(DefenseSetupType.OwnAuditDefense);
				defenseSetup.AssignCharacter(CurrentDefender(), environmentIndex, roomIndex);
			}
		}

		Populate();
	}

	/// <summary>
	/// Places each unassigned defender, in random order, into free rooms scanned from environment
	/// 0, room 0 onwards.
	/// </summary>
	public void RandomAssignAll()
	{
		int environmentsUnlocked = CurrencyGeneratorManager.Instance.GeneratorGroupsUnlocked;
		Dictionary<int, List<int>> subOrdinatesPerEnvironment = new Dictionary<int, List<int>>();

		// Maps each unlocked environment to the indices of its unlocked rooms; rooms already held
		// by assigned defenders are struck out below.
		for (int j = 0; j < CurrencyGeneratorManager.Instance.GeneratorGroupsUnlocked; ++j)
		{
			List<int> roomsUnlockedForEnvironment = new List<int>();
			for (int i = 0; i < CurrencyGeneratorManager.Instance.GetCurrencyGeneratorGroup(j).CountUnlockedGenerators(); i++) {
				roomsUnlockedForEnvironment.Add(i);
			}

			subOrdinatesPerEnvironment.Add (j, roomsUnlockedForEnvironment);
		}

		// This local copy from the manager shadows the sorted field, so shuffling it leaves the
		// dropdown order alone.
		List<Defender> defenders = new List<Defender> (ManagerCollection.Get<CharacterManager> ().Defenders);
		for(int i = 0; i < defenders.Count; i++) 
		{
			var defender = defenders[i];

			if(defender.IsAssigned())
			{
				subOrdinatesPerEnvironment[defender.EnvironmentIndex].Remove(defender.RoomIndex);
			}
		}
		var defenseSetup = ManagerCollection.Get<DefenseSetupManager>().GetDefenseSetup(DefenseSetupType.OwnAuditDefense);

		int environmentIndex = 0;
		int roomIndex = 0;

		defenders.Shuffle ();

		// A single cursor (environmentIndex, roomIndex) only moves forward, so each free room is
		// used at most once even though assigned rooms stay in the lists. Example: environment 0
		// has 3 rooms and room 1 is taken, leaving [0, 2]. The first defender gets (0,0), the
		// second skips room 1 and gets (0,2), and the cursor wraps to (1,0).
		while(defenders.Count > 0 && environmentIndex < environmentsUnlocked)
		{
			// Defenders are taken from the end of the shuffled list; ones already assigned are
			// skipped.
			var defender = defenders[defenders.Count-1];
			defenders.RemoveAt(defenders.Count - 1);

			if (defender.IsAssigned()) 
			{
				continue;
			}

			while(true)
			{
				if(subOrdinatesPerEnvironment.ContainsKey(environmentIndex))
				{
					// An environment with no free rooms is passed over at once.
					if (subOrdinatesPerEnvironment[environmentIndex].Count == 0) 
					{
						environmentIndex++;
						continue;
					}

					if(subOrdinatesPerEnvironment[environmentIndex].Contains(roomIndex))
					{
						defenseSetup.AssignCharacter(defender, environmentIndex, roomIndex);
						roomIndex++;

						if(roomIndex >= CurrencyGeneratorManager.Instance.GetCurrencyGeneratorGroup(environmentIndex).CountUnlockedGenerators())
						{
							roomIndex = 0;
							environmentIndex++;
						}

						break;
					}
					else
					{
						roomIndex++;

						if(roomIndex >= CurrencyGeneratorManager.Instance.GetCurrencyGeneratorGroup(environmentIndex).CountUnlockedGenerators())
						{
							roomIndex = 0;
							environmentIndex++;
						}
					}
				}
				else
				{
					roomIndex = 0;
					environmentIndex++;
				}
				
				// When the cursor passes the last unlocked environment, the current defender is
				// left unassigned and the outer loop ends.
				if(environmentIndex >= environmentsUnlocked)
				{
					break;
				}
			}

		}

		Populate();
	}

	#region Spell Functions
	public void ResetSpell()
	{
	}

	public void ReduceCooldown()
	{
	}


	#endregion
    #region Core Functions

    /// <summary>
    /// The dropdown value is used as is, as an index into the sorted list the options were built
    /// from.
    /// </summary>
    Defender CurrentDefender()
	{
		return defenders [m_defenderNameDropdown.value];
	}

    #endregion

    List<Defender> OwnedDefenders()
	{
		var list = new List<Defender> ();

		for(int i = 0; i < m_manager.Defenders.Count; i++)
		{
			if(m_manager.Defenders[i].IsOwned)
			{
				list.Add(m_manager.Defenders[i]);
			}
		}

		return list;
	}

    #region IProfileDelegate implementation

    public override void SaveProfile()
    {
        // The index refers to the sorted order, so after ownership changes between sessions it may
        // select a different defender.
        KeyValueStorage.SetValue("DebugDefenders.SelectedDefender", m_defenderNameDropdown.value);
        KeyValueStorage.SetValue("DebugDefenders.DuplicateAmount", m_duplicatesInput.text);
    }

    public override void LoadProfile()
    {
        m_defenderNameDropdown.value = (int)KeyValueStorage.GetValue("DebugDefenders.SelectedDefender", 0);
        // Defaults to the first entry and a duplicates amount of 25; the levels field is not
        // stored.
        m_duplicatesInput.text = (string)KeyValueStorage.GetValue("DebugDefenders.DuplicateAmount", "25");
    }

    #endregion



	/// <summary>
	/// Owned defenders sort before unowned ones. Within each group, IDs are compared with
	/// string.CompareTo, which is culture-sensitive.
	/// </summary>
	static int SortDropDown(Defender A, Defender B)
	{
		if(A.IsOwned != B.IsOwned)
		{
			return A.IsOwned ? -1 : 1;
		}

		return A.Definition.ID.CompareTo(B.Definition.ID);
	}
}
