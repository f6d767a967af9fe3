/*
 * A debug tab that lists spell cards in a dropdown, owned cards first and then by definition ID,
 * and shows the selected card's level, duplicates and spell. Awake takes a sorted copy of the
 * manager's cards, and the dropdown's value indexes that copy. Populate rebuilds every option
 * label on each call, so the owned markers stay current, and then fills the detail texts. The
 * button handlers read counts from the input fields, change cards, and call Populate. The selected
 * index is persisted between sessions.
 */
using System.Collections.Generic;

using MelriLor;
using MelriLor.UI;
using MelriLor.Core.Storage;

using UnityEngine;
using UnityEngine.UI;

using MelriLor.Localisation;

using MelriLor.Store;

public class DebugSpellCardsScreen : DebugMenuTab 
{
	[SerializeField] private Dropdown   m_spellCardNameDropdown   = null;

	[SerializeField] private Text       m_idText                  = null;
	[SerializeField] private Text       m_spellIDText             = null;
	[SerializeField] private SmartText  m_spellDescText           = null;
	[SerializeField] private Text       m_ownedText               = null;
	[SerializeField] private Text       m_unlockedText            = null;
	[SerializeField] private Text       m_levelText               = null;
	[SerializeField] private InputField m_duplicatesInput         = null;
	[SerializeField] private Text       m_duplicatesText          = null;
	[SerializeField] private InputField m_levelsInput             = null;

	/// <summary>
	/// Sorted once in Awake and never re-sorted. Bulk actions iterate m_manager.SpellCards instead,
	/// where order does not matter.
	/// </summary>
	private List<SpellCard>  m_spellCards;
	private SpellCardManager m_manager = null;

	#region Init Functions

	override public void Awake()
	{
		base.Awake();

		m_manager = ManagerCollection.Get<SpellCardManager>();

		// The List constructor copies the elements, so sorting here leaves the manager's own list
		// in its order.
		m_spellCards = new List<SpellCard>(m_manager.SpellCards);
		m_spellCards.Sort(SortDropDown);

		Populate();
	}

	#endregion

	#region Update Functions

	void Update()
	{
		SpellCard card = CurrentSpellCard();
		if(card == null) { return; }

	}

	#endregion

	#region Main Functions

	public void Populate()
	{
		List<string> options = new List<string>();

		for(int i = 0; i < m_spellCards.Count; ++i)
		{
			SpellCard card = m_spellCards[i];

			// The label is the marker plus the translated name: "[X]" for an owned card, "[]"
			// otherwise.
			string   ownedText    = card.IsOwned ? "[X]" : "[]";
			string   text         = string.Format("{0}{1}", ownedText, Localisation.Instance.Translate(LocalisationStrings.GetSpellCardName(card.Definition.ID)));
			
			options.Add(text);
		}

		// AddOptions appends, so the options are cleared first; without this, every Populate would
		// add a second copy of the list.
		m_spellCardNameDropdown.options.Clear();
		m_spellCardNameDropdown.AddOptions(options);
		
		SpellCard card2 = CurrentSpellCard();
		if(card2 == null) { return; }

		m_idText.text          = card2.Definition.ID;
		m_ownedText.text       = card2.IsOwned      ? "Yes" : "No";
		m_unlockedText.text    = card2.IsUnlocked   ? "Yes" : "No";
		m_levelText.text       = string.Format("{0} / {1}", card2.Level, card2.MaxLevel);
		// Shows the current duplicates against the number the card needs for its next level.
		m_duplicatesText.text  = string.Format("{0} / {1}", card2.Duplicates, card2.DuplicatesRequiredForNextLevel());
		m_spellIDText.text     = card2.Definition.SpellID.ToString();
		m_spellDescText.text   = LocalisationStrings.GetFullSpellDescription(card2, card2.ActiveSpell.Definition, -1, 3, 0);
	}
	
	private SpellCard CurrentSpellCard()
	{
		return m_spellCards[m_spellCardNameDropdown.value];
	}

	#endregion

	#region Debug Button Functions
	
	public void ChangeSpellCard(bool increment)
	{
		int currentValue = m_spellCardNameDropdown.value;
		int maxValue     = m_spellCardNameDropdown.options.Count;

		if (increment)
		{
			// Wraps around the ends: with 10 options, 9 moving up gives 0 and 0 moving down gives
			// 9.
			m_spellCardNameDropdown.value = (currentValue + 1 + maxValue) % maxValue;
		}
		else
		{
			m_spellCardNameDropdown.value = (currentValue - 1 + maxValue) % maxValue;
		}
		
		Populate();
	}

	// ONCHANGE EVENTS FOR UI

	public void SetSpellCard(int index)
	{
		Populate();
	}

	public void PromoteSpellCard()
	{
		int levels = 0;

		// Input that does not parse does nothing, not even a refresh. Zero or a negative number
		// parses, but the loop below does not run.
		if(int.TryParse(m_levelsInput.text, out levels))
		{
			SpellCard card = CurrentSpellCard();

			// Unowned cards are never levelled here.
			if(card.IsOwned)
			{
				for(int i = 0; i < levels; ++i)
				{		
					card.LevelUp();
				}
			}

			Populate();
		}
	}

	public void LevelAllSpellCards()
	{
		int levels = 0;

		if(int.TryParse(m_levelsInput.text, out levels))
		{
			for(int j = 0; j < m_manager.SpellCards.Count; ++j)
			{
				SpellCard card = m_manager.SpellCards[j];

				if(card.IsOwned)
				{
					for(int i = 0; i < levels; ++i)
					{		
						card.LevelUp();
					}
				}
			}

			Populate();
		}
	}

	public void AddDuplicatesAll()
	{
		int duplicates = 0;

		if(int.TryParse(m_duplicatesInput.text, out duplicates))
		{
			for(int i = 0; i < m_manager.SpellCards.Count; ++i)
			{
				SpellCard card = m_manager.SpellCards[i];

				// Unowned cards are skipped, unlike AddDuplicates, which adds to the selected card
				// whether it is owned or not.
				if(card.IsOwned == false)
				{
					continue;
				}

				AddDuplicatesToSpellCard(card, duplicates);
			}

			Populate();
		}
	}

	private void AddDuplicatesToSpellCard(SpellCard spellCard, int amount)
	{
		spellCard.AddDuplicates(amount);
	}

	public void AddDuplicates()
	{
		int duplicates = 0;

		if(int.TryParse(m_duplicatesInput.text, out duplicates))
		{
			AddDuplicatesToSpellCard(CurrentSpellCard(), duplicates);

			Populate();
		}
	}

	public void UnlockAllSpellCards()
	{
		for(int i = 0; i < m_manager.SpellCards.Count; ++i)
		{
			SpellCard card = m_manager.SpellCards[i];
			
			if(card.CanBeUnlocked)
			{
				card.Unlock();
			}
		}

		Populate();
	}

	public void BuyAllSpellCards()
	{
		for(int i = 0; i < m_manager.SpellCards.Count; ++i)
		{
			SpellCard card = m_manager.SpellCards[i];
			
			if(card.CanBeUnlocked)
			{
				card.Unlock();
			}
			
			// IsOwned is checked after any unlock, and each card still not owned gets one
			// duplicate.
			if(!card.IsOwned)
			{
				card.AddDuplicates(1);
			}
		}

		Populate();
	}

	public void BuySpellCard()
	{
		SpellCard card = CurrentSpellCard();
		card.Adopt();
		
		Populate();
	}

	#endregion

	#region Helper Functions

	override public void SaveProfile()
	{
		KeyValueStorage.SetValue("DebugSpellCards.SelectedSpellCard", m_spellCardNameDropdown.value);
	}

	override public void LoadProfile()
	{
		m_spellCardNameDropdown.value      = (int)KeyValueStorage.GetValue("DebugSpellCards.SelectedSpellCard", 0);
	}
	
	/// <summary>
	/// Comparator: an owned card sorts before an unowned one, and cards of the same ownership are
	/// ordered by string comparison of their IDs. For example, an owned "b" comes before an unowned
	/// "a".
	/// </summary>
	static private int SortDropDown(SpellCard a, SpellCard b)
	{
		if(a.IsOwned != b.IsOwned)
		{
			if(a.IsOwned)
			{
				return -1;
			}
			else
			{
				return 1;
			}
		}

		return a.Definition.ID.CompareTo(b.Definition.ID);
	}

	#endregion
}
