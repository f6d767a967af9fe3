/*
 * Detail panel for one spell card, showing its frame, duplicates, skill and rarity, with buttons
 * to level up, assign or remove, share, and step through a list. Initialise stores the list,
 * select callback and selected spells, finds the card's index, and calls Populate. Populate sets
 * m_spell and refreshes every button state, and the arrows reuse Populate for neighbouring cards.
 * Level-ups add to a "+n" counter that stays until RefreshLevel resets it.
 */
using System;
using System.Collections.Generic;
using MelriLor.Core;
using UnityEngine;
using UnityEngine.UI;

public class SpellInfo : MonoBehaviour {
	private SpellCard m_spell;
	private SelectMenu m_selectMenu;
	/// <summary>
	/// -1 marks a card that is not in the list.
	/// </summary>
	private int m_index = -1;
	private List<SpellCard> m_allSpells;
	private List<SpellCard> m_selectedSpells;
	public Action<SpellCard> m_selectAction;
	[SerializeField]
	private CollectableInfoPopup m_parentPopup;
	[SerializeField]
	private SpellCardFrameDisplay m_frameDisplay;
	[SerializeField]
	private CollectableDuplicateDisplay m_duplicateDisplay;
	[SerializeField]
	private CollectableFramePopulator m_rarityDisplay;
	[SerializeField]
	private SkillDescriptionBox m_skillsDisplay;
	[SerializeField]
	private Animator m_levelUpAnimator;

	[Header("UI")]
	[SerializeField]
	private DKCButton m_promoteButton;
	[SerializeField]
	private DKCButton m_assignButton;
	[SerializeField]
	private GameObject m_maxButton;
	[SerializeField]
	private DKCButton m_shareButton;
	[SerializeField]
	private GameObject m_previewLabel;
	[SerializeField]
	private Text m_rarityTabText;
	[SerializeField]
	private GameObject m_needMoreDuplicates;
	[SerializeField]
	private GameObject m_levelUpNA;
	[SerializeField]
	private GameObject m_leftArrow;
	[SerializeField]
	private GameObject m_rightArrow;
	[SerializeField]
	private Text m_levelUpIncreasedText;

	private int m_levelIncreased;

	private void OnEnable() {
		ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.UI_Generic_PopupOpen);
	}

	public void Initialise(List<SpellCard> allSpells, SpellCard spell, SelectMenu selectMenu, Action<SpellCard> selectAction, List<SpellCard> selectedSpells) {
		m_selectMenu = selectMenu;
		m_selectAction = selectAction;
		m_allSpells = allSpells;
		m_selectedSpells = selectedSpells;
		// With a null list m_index keeps its previous value, but the arrows stay hidden because
		// RefreshNavigationButtons requires a list.
		if (allSpells != null)
			m_index = allSpells.Contains(spell) ? allSpells.IndexOf(spell) : -1;
		m_levelIncreased = 0;
		Populate(spell);
		Singleton<Tracking>.Instance.SendButtonActionEvent(FunnelData.FunnelType.Social, Tracking.Button.AbleToAccessButton);
	}

	private void Populate(SpellCard spell) {
		m_spell = spell;
		// Every displayed card has its new flag cleared, including cards reached through the
		// arrows.
		m_spell.ClearNewFlag();
		m_frameDisplay.SetSpellCard(m_spell, m_spell.Level);
		m_duplicateDisplay.Initialise(m_spell, -1);
		m_skillsDisplay.SetSpellSkill(m_spell);
		m_rarityDisplay.Populate(m_spell);
		if (m_rarityTabText != null) {
			var type = Singleton<MelriLor.Localisation.Localisation>.Instance.Translate("SPELL");
			m_rarityTabText.SetLocalisedText(LocalisationStrings.GetRarityItem(m_spell.Rarity), type);
		}

		// Owned cards show the duplicate counter and unowned cards show the preview label instead.
		// Only owned cards get a share button.
		if (m_spell.IsOwned) {
			m_duplicateDisplay.gameObject.Show();
			m_duplicateDisplay.Initialise(m_spell, -1);
			m_previewLabel.Hide();
		}
		else {
			m_duplicateDisplay.gameObject.Hide();
			m_previewLabel.Show();
		}

		m_shareButton.gameObject.SetActive(m_spell.IsOwned);

		RefreshPromoteButton();
		RefreshAssignButton();
		RefreshNavigationButtons();
	}

	private void RefreshPromoteButton() {
		// Promote shows while the card can level and the max button once it is maxed. Otherwise
		// promote is hidden and max follows IsLevelMaxed.
		if (m_spell.CanLevelUp()) {
			m_maxButton.SetActive(false);
			m_promoteButton.gameObject.SetActive(true);
			m_promoteButton.SetState(DKCButton.ButtonStates.CTA);
		}
		else if (m_spell.IsLevelMaxed()) {
			m_promoteButton.gameObject.SetActive(false);
			m_maxButton.SetActive(true);
		}
		else {
			m_promoteButton.gameObject.SetActive(false);
			m_maxButton.SetActive(m_spell.IsLevelMaxed());
		}
	}

	private void RefreshAssignButton() {
		if (m_selectAction == null) {
			m_assignButton.gameObject.SetActive(false);
			return;
		}
		// In raid selection at most three spells are chosen, so a selected card offers Remove and
		// a fourth card gets a disabled full label. Other menus keep the button's existing text
		// and state.
		if (m_selectMenu == SelectMenu.RaidSelect) {
			if (m_selectedSpells.Contains(m_spell)) {
				m_assignButton.SetLocalisedText(LocalisationStrings.Remove);
				m_assignButton.SetState(DKCButton.ButtonStates.Normal);
			}
			else if (m_selectedSpells.Count < 3) {
				m_assignButton.SetLocalisedText(LocalisationStrings.Choose);
				m_assignButton.SetState(DKCButton.ButtonStates.CTA);
			}
			else {
				m_assignButton.SetLocalisedText(LocalisationStrings.PvpFull);
				m_assignButton.SetState(DKCButton.ButtonStates.Disabled);
			}
		}
		m_assignButton.gameObject.SetActive(true);
	}

	private void RefreshNavigationButtons() {
		// Arrows appear only for lists of two or more, e.g. at index 0 of 4 only the right arrow
		// shows, and at index 3 only the left.
		if (m_allSpells != null && m_allSpells.Count > 1) {
			m_leftArrow.SetActive(m_index > 0);
			m_rightArrow.SetActive(m_index < m_allSpells.Count - 1);
			return;
		}
		m_leftArrow.Hide();
		m_rightArrow.Hide();
	}

	public void OnLevelupClicked() {
		if (m_spell.CanLevelUp()) {
			m_spell.LevelUp();
			// The counter grows over consecutive level-ups, so two clicks show "+2".
			m_levelIncreased++;
			m_levelUpIncreasedText.SetText($"+{m_levelIncreased.ToStringStandard()}");
			// Refreshed because this level-up may have used up the ability to level or reached the
			// max.
			RefreshPromoteButton();
			ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.UI_Button_MonsterUpgrade);
			m_levelUpAnimator.SetTrigger("LevelUp");
		}
	}

	public void PlayStatPopupSound() {
		ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.Generic_CollectionPopupText);
	}

	public void _Share() {
		var dkcShareManager = ManagerCollection.Get<DKCShareManager>();
		dkcShareManager.ShareSpellCard(m_spell);
	}

	/// <summary>
	/// Redraws frame and duplicates at the current level and resets the "+n" counter.
	/// </summary>
	public void RefreshLevel() {
		m_frameDisplay.SetSpellCard(m_spell, m_spell.Level);
		m_duplicateDisplay.Initialise(m_spell, -1);
		m_levelIncreased = 0;
	}

	public void RefreshSkill() {
		m_skillsDisplay.SetSpellSkill(m_spell);
	}

	public void _SelectPressed() {
		// The callback receives the displayed card and then the parent popup closes; without a
		// card or callback nothing happens.
		if (m_spell != null && m_selectAction != null) {
			m_selectAction(m_spell);
			m_parentPopup._Close();
		}
	}

	public void _OnLeftNavigation() {
		// Clamped at the first card, so a card opened with index -1 reaches index 0 with either
		// arrow.
		m_index--;
		if (m_index < 0) {
			m_index = 0;
		}
		Populate(m_allSpells[m_index]);
	}

	public void _OnRightNavigation() {
		m_index++;
		if (m_index >= m_allSpells.Count) {
			m_index = m_allSpells.Count - 1;
		}
		Populate(m_allSpells[m_index]);
	}
}
