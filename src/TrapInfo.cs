/*
 * Detail panel for one trap, spawning its visual model and showing stats, health, duplicates,
 * skill and rarity. It drives level-up, assign, reassign and unassign, share, list navigation, and
 * taps on the model. Initialise records the environment and room the panel serves, resets the stat
 * totals, and calls Populate. While a trap is shown its SpecialAttack runs OnTrapAttack, and
 * OnPopupClosed removes that handler. Level-ups add to running stat totals, and each Refresh
 * method clears its own total.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MelriLor.Core;
using UnityEngine;
using UnityEngine.UI;

public class TrapInfo : MonoBehaviour {
	private Trap m_trap;
	/// <summary>
	/// Environment and room the panel was opened for, compared with the trap's assignment and the
	/// raid's progress.
	/// </summary>
	private int m_environmentIndex;
	private int m_roomIndex;
	private SelectMenu m_selectMenu;
	private int m_index;
	private List<Trap> m_allTraps;
	public Action<Trap> m_selectAction;
	[SerializeField]
	private CollectableInfoPopup m_parentPopup;
	[SerializeField]
	private Transform m_trapDisplayContainer;
	[SerializeField]
	private TrapFrameDisplay m_frameDisplay;
	[SerializeField]
	public TrapStatus m_statusDisplay;
	[SerializeField]
	private CollectableDuplicateDisplay m_duplicateDisplay;
	[SerializeField]
	private TrapStatsDisplay m_statsDisplay;
	[SerializeField]
	private SkillDescriptionBox m_skillsDisplay;
	[SerializeField]
	private TrapHealthDisplay m_healthDisplay;
	[SerializeField]
	private CollectableFramePopulator m_trapRarity;
	[SerializeField]
	private Animator m_levelUpAnimator;
	[SerializeField]
	private CharacterBounds m_clickableBounds;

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
	private Text m_rarityTabText;
	[SerializeField]
	private GameObject m_previewLabel;
	[SerializeField]
	private GameObject m_needMoreDuplicates;
	[SerializeField]
	private GameObject m_levelUpNA;
	[SerializeField]
	private GameObject m_leftArrow;
	[SerializeField]
	private GameObject m_rightArrow;
	[SerializeField]
	private Text m_healthIncreaseText;
	[SerializeField]
	private Text m_maxChargesIncreaseText;
	[SerializeField]
	private Text m_attackSpeedIncreaseText;
	[SerializeField]
	private Text m_levelIncreaseText;

	private CharacterVisualComponents m_selectedTrapComponents;
	private int m_levelIncrease;
	private float m_attackSpeedIncrease;
	private int m_chargesIncrease;
	private int m_maxChargesIncrease;

	private void OnEnable() {
		ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.UI_Generic_PopupOpen);
	}

	public void Initialise(List<Trap> allTraps, Trap trap, SelectMenu selectMenu, Action<Trap> selectAction, int environment, int room) {
		m_environmentIndex = environment;
		m_roomIndex = room;
		m_selectMenu = selectMenu;
		m_selectAction = selectAction;
		m_allTraps = allTraps;

        if (m_allTraps != null)
			m_index = m_allTraps.Contains(trap) ? m_allTraps.IndexOf(trap) : -1;
		// Totals start from zero for each Initialise; arrow navigation does not clear them.
		m_chargesIncrease = 0;
		m_attackSpeedIncrease = 0f;
		m_levelIncrease = 0;
		m_maxChargesIncrease = 0;
		Populate(trap);
        DKCLog.Debug("SelectMenu: " + m_selectMenu);
	}

    public bool HasBeenVisitedByRaidersInCurrentRaid()
    {
        if(!EnvironmentManager.IsInOwnDungeon)
        {
            return false;
        }

        // Have the raiders in the current raid, if it is this environment, already passed this room?
        var raidManager = ManagerCollection.Get<RaidManager>();
        var currentRaidInEnvironment = raidManager.GetRaidInEnvironment(m_environmentIndex);

        // True only while this environment's raid is active and has reached this room or beyond,
        // e.g. room 2 with RoomIndexReached 3.
        if(RaidManager.IsActive(currentRaidInEnvironment) && currentRaidInEnvironment.RoomIndexReached >= m_roomIndex)
        {
            return true;
        }

        return false;
    }

	public void Populate(Trap trap) {
		// ShowTrap runs before m_trap is replaced because it unhooks OnTrapAttack from the
		// previously shown trap.
		ShowTrap(trap);
		m_trap = trap;
		m_trap.ClearNewFlag();
		m_frameDisplay.SetTrap(m_trap, -1);
		m_statusDisplay.SetTrap(m_trap);
		m_healthDisplay.SetTrap(m_trap, true);
		m_statsDisplay.SetTrap(m_trap, (Character.DungeonOfInterest)(m_trap.IsAssigned() ? 1 : 3));
		m_duplicateDisplay.Initialise(m_trap, -1);
		m_trapRarity.Populate(m_trap);
		m_skillsDisplay.SetTrapSkill(m_trap);
        if (m_rarityTabText != null)
        {
            var type = Singleton<MelriLor.Localisation.Localisation>.Instance.Translate("TRAP");
            m_rarityTabText.SetLocalisedText(LocalisationStrings.GetRarityItem(m_trap.Rarity), type);
        }
        if (m_trap.IsOwned)
        {
			m_duplicateDisplay.gameObject.Show();
            m_duplicateDisplay.Initialise(m_trap, -1);
            m_previewLabel.Hide();
        }
        else
        {
			m_duplicateDisplay.gameObject.Hide();
            m_previewLabel.Show();
        }

		m_shareButton.gameObject.SetActive(m_trap.IsOwned);
		RefreshPromoteButton();
		RefreshAssignButton();
		RefreshNavigationButtons();
	}

	 /// <summary>
	 /// Waits one frame, then toggles the skill box off and on so its disable and enable callbacks
	 /// run again. It does nothing unless started as a coroutine.
	 /// </summary>
	 public IEnumerator RefreshAfterFrame()
     {
         yield return null;
         m_skillsDisplay.gameObject.SetActive(false);
         m_skillsDisplay.gameObject.SetActive(true);
     }

	private void ShowTrap(Trap trap) {
		if (m_trap != null)
			m_trap.SpecialAttack -= OnTrapAttack;

		var visuals = trap.Visuals;
		// Destroy is deferred to the end of the frame, so the loop can walk the children it
		// removes, and the old model is still present this frame.
		foreach (Transform child in m_trapDisplayContainer.transform) {
			Destroy(child.gameObject);
		}

		var instantiatedTrap = Instantiate(visuals.Template, m_trapDisplayContainer);
		instantiatedTrap.transform.localPosition = Vector3.zero;

		// Moving from trap A to trap B removes the handler from A and adds it to B, so only the
		// displayed trap animates this panel.
		trap.SpecialAttack += OnTrapAttack;

		m_selectedTrapComponents = instantiatedTrap.GetComponentInChildren<CharacterVisualComponents>();
		CollectableVisualsManager.SortInFront(instantiatedTrap, Layers.UI, SortingLayers.UI, 0);
	}

	private void RefreshPromoteButton() {
		// A busy trap keeps its promote button disabled with the N/A notice, and the max button is
		// left unchanged.
		if (m_trap.IsBusy()) {
			m_promoteButton.SetState(DKCButton.ButtonStates.Disabled);
			m_levelUpNA.SetActive(true);
			m_needMoreDuplicates.SetActive(false);
			return;
		}
		m_levelUpNA.SetActive(false);
		if (m_trap.CanLevelUp()) {
			m_maxButton.SetActive(false);
			m_promoteButton.gameObject.SetActive(true);
			m_promoteButton.SetState(DKCButton.ButtonStates.CTA);
			return;
		}
		m_promoteButton.gameObject.SetActive(false);
		m_maxButton.SetActive(m_trap.IsLevelMaxed());
	}

	private void RefreshAssignButton() {
		if (m_selectAction == null) {
			m_assignButton.gameObject.SetActive(false);
			return;
		}

		// No assign button is shown for busy traps or for rooms the current raid has already
		// passed.
		if (m_trap.IsBusy() || HasBeenVisitedByRaidersInCurrentRaid()) {
			m_assignButton.gameObject.SetActive(false);
		}
		else {
			m_assignButton.gameObject.SetActive(true);
			if (m_trap.IsAssigned()) {
				// A trap assigned to this exact environment and room offers Unassign; one assigned
				// elsewhere offers Reassign.
				if (m_trap.EnvironmentIndex == m_environmentIndex && m_trap.RoomIndex == m_roomIndex) {
					m_assignButton.SetLocalisedText(LocalisationStrings.Unassign);
					m_assignButton.SetState(DKCButton.ButtonStates.Normal);
				}
				else {
					m_assignButton.SetLocalisedText(LocalisationStrings.Reassign);
					m_assignButton.SetState(DKCButton.ButtonStates.CTA);
				}
			}
			else {
				m_assignButton.SetLocalisedText(LocalisationStrings.Assign);
				m_assignButton.SetState(DKCButton.ButtonStates.CTA);
			}
		}
	}

	private void RefreshNavigationButtons() {
		if (m_allTraps != null && m_allTraps.Count > 1) {
			m_leftArrow.SetActive(m_index > 0);
			m_rightArrow.SetActive(m_index < m_allTraps.Count - 1);
			return;
		}
		m_leftArrow.Hide();
		m_rightArrow.Hide();
	}

	public void _Share() {
		// Passes layer 0's current state hash and normalized time along with the trap.
		var animatorState = m_selectedTrapComponents.Animator.Animator.GetCurrentAnimatorStateInfo(0);
		var dkcShareManager = ManagerCollection.Get<DKCShareManager>();
		dkcShareManager.ShareTrap(m_trap, animatorState.shortNameHash, animatorState.normalizedTime);
	}

	public void RefreshLevel() {
		m_frameDisplay.SetTrap(m_trap, m_trap.Level);
	}

	public void OnLevelupClicked() {
		if (m_trap.CanLevelUp()) {
			// Stats are sampled before and after LevelUp and the deltas added to the totals, e.g.
			// a retrigger time going from 2.00 to 1.75 adds -0.25, and max charges going from 5 to
			// 6 adds 1.
			var startTriggerTime = m_trap.GetRetriggerTime();
			var startMaxCharges = m_trap.MaxCharges;
			m_trap.LevelUp();
			var endTriggerTime = m_trap.GetRetriggerTime();
			var endMaxCharges = m_trap.MaxCharges;
			m_attackSpeedIncrease += endTriggerTime - startTriggerTime;
			m_chargesIncrease += endMaxCharges - startMaxCharges;
			m_maxChargesIncrease += endMaxCharges - startMaxCharges;
			m_levelIncrease++;
			var levelIncreaseText = $"+{m_levelIncrease.ToStringStandard()}";
			m_levelIncreaseText.SetText(levelIncreaseText);
			// A zero charge total leaves both the health and max-charges labels empty.
			var chargesIncreaseText = m_chargesIncrease == 0 ? string.Empty : $"+{m_chargesIncrease.ToStringStandard()}";
			m_healthIncreaseText.SetText(chargesIncreaseText);
			m_maxChargesIncreaseText.SetText(chargesIncreaseText);
			// The plus sign is added only for a zero or positive total; a negative total carries
			// its own minus sign.
			var attackSpeedText = $"{(m_attackSpeedIncrease < 0f ? string.Empty : "+")}{m_attackSpeedIncrease.ToStringStandard("F2")}";
			m_attackSpeedIncreaseText.SetText(attackSpeedText);
			RefreshPromoteButton();
			ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.UI_Button_MonsterUpgrade);
			m_levelUpAnimator.SetTrigger("LevelUp");
		}
	}

	/// <summary>
	/// Each stat Refresh method plays the stat sound, redraws one stat and clears its total.
	/// RefreshHealth also clears the level and charge totals.
	/// </summary>
	public void RefreshMaxCharges() {
		PlayStatPopupSound();
		m_statsDisplay.RefreshCharges();
		m_maxChargesIncrease = 0;
	}

	public void RefreshHealth() {
		PlayStatPopupSound();
		m_healthDisplay.SetTrap(m_trap, true);
		m_duplicateDisplay.Initialise(m_trap, -1);
		m_chargesIncrease = 0;
		m_levelIncrease = 0;
	}

	public void RefreshTriggerSpeed() {
		PlayStatPopupSound();
		m_statsDisplay.RefreshAttackSpeed();
		m_attackSpeedIncrease = 0f;
	}

	public void RefreshSkill() {
		m_skillsDisplay.SetTrapSkill(m_trap);
	}

	public void PlayStatPopupSound() {
		ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.Generic_CollectionPopupText);
	}

	public void _SelectPressed() {
		if (m_trap != null && m_selectAction != null) {
			m_selectAction(m_trap);
			m_parentPopup._Close();
		}
	}

	public void _OnLeftNavigation() {
		m_index--;
		if (m_index < 0) {
			m_index = 0;
		}
		// Poke sounds are stopped so the previous trap's sound does not continue over the next
		// one.
		ManagerCollection.Get<SoundManager>().StopAllPokeSounds();
		Populate(m_allTraps[m_index]);
	}

	public void _OnRightNavigation() {
		m_index++;
		if (m_index >= m_allTraps.Count) {
			m_index = m_allTraps.Count - 1;
		}
		ManagerCollection.Get<SoundManager>().StopAllPokeSounds();
		Populate(m_allTraps[m_index]);
	}

	public void _OnPortraitInfoClicked(Vector3 screenPosition) {
		if (m_clickableBounds != null) {
			// Falls back to this object's position when the ray misses the plane.
			var mouseWorldPosition = transform.position;
			var uiCam = SingletonInstance<Cameras>.Instance.UICamera;
			screenPosition = new Vector3(screenPosition.x, screenPosition.y, uiCam.nearClipPlane);
			var screenPositionRay = uiCam.ScreenPointToRay(screenPosition);
			// The tap is cast from the UI camera onto a plane through the model container, facing
			// its forward axis.
			var plane = new Plane(m_trapDisplayContainer.forward, m_trapDisplayContainer.position);
			if (plane.Raycast(screenPositionRay, out float distance)) {
				mouseWorldPosition = screenPositionRay.GetPoint(distance);
			}
			var bounds = m_clickableBounds.GetBounds();
			var mouseWorldPositionZOnly = mouseWorldPosition;
			// Depth is replaced by the bounds' centre so only x and y decide whether the model was
			// tapped.
			mouseWorldPositionZOnly.z = bounds.center.z;
			var isClickedOn = bounds.Contains(mouseWorldPositionZOnly);
			// SpecialAttack is invoked directly, running each subscriber, including this panel's
			// OnTrapAttack.
			if (isClickedOn && m_trap.SpecialAttack != null) {
				m_trap.SpecialAttack();
			}
		}
	}

	/// <summary>
	/// Without this call, the last shown trap keeps a handler pointing at this panel.
	/// </summary>
	public void OnPopupClosed() {
		if (m_trap != null)
			m_trap.SpecialAttack -= OnTrapAttack;
	}

	private void OnTrapAttack() {
		// While the Attack state is playing, further attacks neither restart it nor replay the
		// poke sound.
		if (!m_selectedTrapComponents.Animator.IsCurrentState("Attack")) {
			m_selectedTrapComponents.Animator.Trigger();
			ManagerCollection.Get<CollectionSoundManager>().PlayPokeSound(m_trap, CollectionAudioKey.Attack, true, false);
		}
	}
}
