/*
 * Drives the defender detail panel of a collectable info popup. Initialise stores the context: a
 * list for paging, the menu it was opened from, an optional select callback, the currently
 * selected characters, and the environment and room. It then resets the accumulated level-up gains
 * and calls Populate. Populate spawns the defender's model, moves the victory-event subscriptions
 * to it, feeds every sub-display and refreshes the promote, assign and arrow buttons. Levelling up
 * adds stat deltas into "+" texts until the Refresh methods clear them. The arrows wrap around the
 * list, and OnPopupClosed drops the event subscriptions.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using MelriLor.Core;
using UnityEngine;
using UnityEngine.UI;
using MelriLor.Localisation;
using UnityEngine.Serialization;

public class MonsterInfo : MonoBehaviour
{
	Defender m_defender;
	/// <summary>
	/// Paging list; when null or holding one defender the arrows are hidden.
	/// </summary>
	List<Defender> m_allDefenders;
	List<Character> m_selectedCharacters;
	int m_environmentIndex;
	int m_roomIndex;
	SelectMenu m_selectMenu;

	/// <summary>
	/// When null the assign button is hidden and _SelectPressed does nothing.
	/// </summary>
	public Action<Defender> m_selectAction;
	/// <summary>
	/// Position of the shown defender in m_allDefenders, or -1 if it is absent. From -1, right
	/// navigation goes to 0, and left goes to -2 and wraps to the last entry.
	/// </summary>
	int m_index = -1;

	[SerializeField]
	CollectableInfoPopup m_parentPopup;
	[SerializeField]
	Transform m_monsterDisplayContainer;
	[SerializeField]
	MonsterFrameDisplay m_frameDisplay;
	[SerializeField]
	CollectableDuplicateDisplay m_duplicateDisplay;
	[SerializeField]
	CollectableFramePopulator m_rarityDisplay;
	[SerializeField]
	MonsterStatus m_statusDisplay;
	[SerializeField]
	MonsterSkillsDisplay m_skillsDisplay;
	[SerializeField]
	MonsterStatsDisplay m_statsDisplay;
	[SerializeField]
	MonsterHealthDisplay m_healthDisplay;
	[SerializeField]
	Animator m_levelUpAnimator;
	[SerializeField]
	CharacterBounds m_clickableBounds;

	[Header("UI")]
	[SerializeField]
	DKCButton m_promoteButton;
	[SerializeField]
	GameObject m_maxButton;
	[SerializeField]
	DKCButton m_assignButton;
	[SerializeField]
	DKCButton m_shareButton;
	[SerializeField]
	Text m_rarityTabText;
	[SerializeField]
	private GameObject m_needMoreDuplicates;
	[SerializeField]
	private GameObject m_levelUpNA;
	[SerializeField]
	GameObject m_previewLabel;
	[SerializeField]
	Text m_damageIncreaseText;
	[SerializeField]
	Text m_healthIncreaseText;
	[SerializeField]
	Text m_levelIncreaseText;
	[SerializeField]
	GameObject m_leftArrow;
	[SerializeField]
	GameObject m_rightArrow;

	CharacterAnimator m_selectedCharacterAnimator;

	/// <summary>
	/// Gains summed over every level-up since Initialise, or since the matching Refresh method last
	/// cleared them.
	/// </summary>
	int m_damageIncreaseMin = 0;
	int m_damageIncreaseMax = 0;
	int m_healthIncrease = 0;
	int m_levelIncrease = 0;

	void OnEnable()
	{
		var soundManager = ManagerCollection.Get<SoundManager>();
		soundManager.PlaySoundType(SFXAudioKey.UI_Generic_PopupOpen, null);
	}

	public void Initialise (List<Defender> allDefendersList, Defender defender, SelectMenu selectMenu, Action<Defender> selectAction,
		List<Character> selectedCharacters, int environment, int room)
	{
		m_selectMenu = selectMenu;
		m_environmentIndex = environment;
		m_selectAction = selectAction;
		m_roomIndex = room;
		m_allDefenders = allDefendersList;
		m_selectedCharacters = selectedCharacters;
		if (m_allDefenders != null)
		{
			m_index = m_allDefenders.Contains(defender) ? m_allDefenders.IndexOf(defender) : -1;
		}

		// Cleared so gains shown for a previous defender do not carry into this one.
		m_damageIncreaseMin = 0;
		m_damageIncreaseMax = 0;
		m_healthIncrease = 0;
		m_levelIncrease = 0;

		Populate(defender);
		MelriLor.Core.Singleton<Tracking>.Instance.SendButtonActionEvent(FunnelData.FunnelType.Social, Tracking.Button.AbleToAccessButton);
	}

	/// <summary>
	/// True only in the player's own dungeon, when an active raid in this environment has reached
	/// this room or beyond; e.g. room 2 with RoomIndexReached 3 gives true.
	/// </summary>
	bool HasBeenVisitedByRaidersInCurrentRaid()
	{
		if (EnvironmentManager.IsInOwnDungeon == false)
		{
			return false;
		}

		var currentRaid = ManagerCollection.Get<RaidManager>().GetRaidInEnvironment(m_environmentIndex);
		if (RaidManager.IsActive(currentRaid) && currentRaid.RoomIndexReached >= m_roomIndex)
		{
			return true;
		}

		return false;
	}

	void Populate(Defender defender)
	{
		// ShowDefender must run before m_defender is replaced, because it unsubscribes the victory
		// handlers from the previous defender stored there.
		ShowDefender(defender);
		m_defender = defender;
		m_defender.ClearNewFlag();
		m_frameDisplay.SetDefender(m_defender, m_defender.Level, false);
		m_statusDisplay.SetDefender(m_defender);
		// Stats are shown in attack context for an assigned defender and in general context
		// otherwise.
		m_statsDisplay.SetDefender(m_defender, m_defender.IsAssigned() ? Character.DungeonOfInterest.Attack : Character.DungeonOfInterest.Any);
		m_skillsDisplay.SetDefender(m_defender);
		m_healthDisplay.SetDefender(m_defender, true);
		m_rarityDisplay.Populate(m_defender);

		if (m_rarityTabText != null)
		{
			string monsterLocalised = Singleton<Localisation>.Instance.Translate("MONSTERS");
			m_rarityTabText.SetLocalisedText(LocalisationStrings.GetRarityItem(m_defender.Rarity), monsterLocalised);
		}

		// Unowned defenders are shown as a preview, without duplicates or the assign button.
		if (m_defender.IsOwned)
		{
			m_duplicateDisplay.gameObject.Show();
			m_duplicateDisplay.Initialise(m_defender);
			m_previewLabel.Hide();
			m_assignButton.gameObject.Show();
		}
		else
		{
			m_duplicateDisplay.gameObject.Hide();
			m_previewLabel.Show();
			m_assignButton.gameObject.Hide();
		}
		m_shareButton.gameObject.SetActive(m_defender.IsOwned);
		// These refreshes run after the visibility set above, so RefreshAssignButton can still
		// hide or show the assign button.
		RefreshPromoteButton();
		RefreshAssignButton();
		RefreshNavigationButtons();
	}

	void ShowDefender(Defender defender)
	{
		if (m_defender != null)
		{
			m_defender.EnterVictory -= OnDefenderEnterVictory;
			m_defender.ExitVictory -= OnDefenderExitVictory;
		}

		var allVisuals = ManagerCollection.Get<CharacterManager>().FindVisualsFromID(defender.Definition.ID);

		// Removes the previous model; Destroy takes effect at the end of the frame, so the old
		// child still exists until then.
		foreach (Transform child in m_monsterDisplayContainer.transform)
		{
			Destroy(child.gameObject);
		}

		var monsterGO = Instantiate(allVisuals.Template);
		monsterGO.transform.SetParent(m_monsterDisplayContainer, false);
		monsterGO.transform.localPosition = Vector3.zero;

		// These subscriptions are removed again by the next ShowDefender call or by OnPopupClosed.
		defender.EnterVictory += OnDefenderEnterVictory;
		defender.ExitVictory += OnDefenderExitVictory;

		m_selectedCharacterAnimator = monsterGO.GetComponentInChildren<CharacterAnimator>();
		CharacterSpriteOffsetter spriteOffsetter = monsterGO.GetComponentInChildren<CharacterSpriteOffsetter>();
		// The offsetter is turned off so the model stays at the container's origin set above.
		spriteOffsetter.enabled = false;

		// Moves the model onto the UI layer and sorting layer so it draws in front of the popup.
		CollectableVisualsManager.SortInFront(monsterGO, Layers.UI, SortingLayers.UI);
	}

	void OnDefenderEnterVictory()
	{
		m_selectedCharacterAnimator.Victory();
		// A new wait is started for each victory, returning the model to idle when that animation
		// ends.
		StartCoroutine(UpgradeVictoryOnce());
    }

    /// <summary>
    /// Waits for the victory state, which the animator enters on a later update, then for it to
    /// complete, returns the model to idle once and ends; it is started again on every victory.
    /// </summary>
    private IEnumerator UpgradeVictoryOnce()
    {
        while (!m_selectedCharacterAnimator.IsCurrentState("Victory"))
        {
            // Yielding any plain value such as true waits a single frame before the next check.
            yield return true;
        }
        while (!m_selectedCharacterAnimator.IsComplete("Victory"))
        {
            yield return true;
        }
        m_selectedCharacterAnimator.Idle();
    }

	void OnDefenderExitVictory()
	{
		m_selectedCharacterAnimator.Idle();
	}

	/// <summary>
	/// Three cases: busy but able to level shows a disabled promote with the not-available label;
	/// able to level shows promote as the call to action and hides max; otherwise promote is hidden
	/// and max shows only when the level is maxed.
	/// </summary>
	void RefreshPromoteButton()
	{
		m_levelUpNA.SetActive(false);
		if (m_defender.IsBusy() && m_defender.CanLevelUp())
		{
			m_promoteButton.SetState(DKCButton.ButtonStates.Disabled);
			m_levelUpNA.SetActive(true);
			m_needMoreDuplicates.SetActive(false);
		}
		else if (m_defender.CanLevelUp())
		{
			m_maxButton.SetActive(false);
			m_promoteButton.gameObject.SetActive(true);
			m_promoteButton.SetState(DKCButton.ButtonStates.CTA);
		}
		else
		{
			m_promoteButton.gameObject.SetActive(false);
			m_maxButton.SetActive(m_defender.IsLevelMaxed());
		}
	}

	void RefreshAssignButton()
	{
		if (m_selectAction == null)
		{
			m_assignButton.gameObject.SetActive(false);
			return;
		}

		// From the defense picker: hidden for a busy defender or a room already reached by
		// raiders. Otherwise it reads Unassign for this exact room, Reassign for another room, or
		// Assign as the call to action.
		if (m_selectMenu == SelectMenu.DefensePicker)
		{
			if (m_defender.IsBusy() || HasBeenVisitedByRaidersInCurrentRaid())
			{
				m_assignButton.gameObject.SetActive(false);
			}
			else
			{
				m_assignButton.gameObject.SetActive(true);
				if (m_defender.IsAssigned())
				{
					if (m_defender.EnvironmentIndex == m_environmentIndex && m_defender.RoomIndex == m_roomIndex)
					{
						m_assignButton.SetLocalisedText(LocalisationStrings.Unassign);
						m_assignButton.SetState(DKCButton.ButtonStates.Normal);
					}
					else
					{
						m_assignButton.SetLocalisedText(LocalisationStrings.Reassign);
						m_assignButton.SetState(DKCButton.ButtonStates.Normal);
					}
				}
				else
				{
					m_assignButton.SetLocalisedText(LocalisationStrings.Assign);
					m_assignButton.SetState(DKCButton.ButtonStates.CTA);
				}
			}
		}

		// Raid selection holds up to 5; e.g. with 5 chosen and this defender not among them, the
		// button reads full and is disabled.
		if (m_selectMenu == SelectMenu.RaidSelect)
		{
			m_assignButton.gameObject.SetActive(true);
			if (m_selectedCharacters.Contains(m_defender))
			{
				m_assignButton.SetLocalisedText(LocalisationStrings.Remove);
				m_assignButton.SetState(DKCButton.ButtonStates.Normal);
			}
			else if (m_selectedCharacters.Count < 5)
			{
				m_assignButton.SetLocalisedText(LocalisationStrings.Choose);
				m_assignButton.SetState(DKCButton.ButtonStates.CTA);
			}
			else
			{
				m_assignButton.SetLocalisedText(LocalisationStrings.PvpFull);
				m_assignButton.SetState(DKCButton.ButtonStates.Disabled);
			}
		}
	}

	void RefreshNavigationButtons()
	{
		if (m_allDefenders != null && m_allDefenders.Count > 1)
		{
			m_leftArrow.SetActive(true);
			m_rightArrow.SetActive(true);
		}
		else
		{
			m_leftArrow.Hide();
			m_rightArrow.Hide();
		}
	}

	public void OnLevelupClicked()
	{
		if (m_defender.CanLevelUp())
		{
			// Stats are read before and after LevelUp so the difference made by this level alone
			// can be added to the running totals.
			var preDamageMin = m_defender.DetermineMinDamage();
			var preDamageMax = m_defender.DetermineMaxDamage();
			var preHealth = m_defender.MaxHealth;

			m_defender.LevelUp();

			var postDamageMin = m_defender.DetermineMinDamage();
			var postDamageMax = m_defender.DetermineMaxDamage();
			var postHealth = m_defender.MaxHealth;

			RefreshPromoteButton();
			m_duplicateDisplay.Initialise(m_defender);
			m_damageIncreaseMin += postDamageMin - preDamageMin;
			m_damageIncreaseMax += postDamageMax - preDamageMax;
			m_healthIncrease += postHealth - preHealth;
			m_levelIncrease++;

			// Example: a first level-up moves damage 10-15 to 12-18, and a second to 14-21. Level
			// then shows "+2" and damage shows "+4-6".
			string levelUp = string.Format("+{0}", m_levelIncrease.ToStringStandard());
			m_levelIncreaseText.SetText(levelUp);
			// The damage text stays empty unless the summed maximum gain is positive.
			string attackUp = m_damageIncreaseMax <= 0 ? string.Empty : string.Format("+{0}-{1}", m_damageIncreaseMin.ToStringStandard(), m_damageIncreaseMax.ToStringStandard());
			m_damageIncreaseText.SetText(attackUp);
			// The health text stays empty unless the summed health gain is positive.
			string healthUp = m_healthIncrease < 0.001f ? string.Empty : string.Format("+{0}", m_healthIncrease.ToStringStandard());
			m_healthIncreaseText.SetText(healthUp);

			var soundManager = ManagerCollection.Get<SoundManager>();
			soundManager.PlaySoundType(SFXAudioKey.UI_Button_MonsterUpgrade, null);

			m_defender.Victory();
			m_levelUpAnimator.SetTrigger("LevelUp");
		}
	}

	public void PlayStatPopupSound()
	{
		var soundManager = ManagerCollection.Get<SoundManager>();
		soundManager.PlaySoundType(SFXAudioKey.Generic_CollectionPopupText, null);
	}

	public void OnJumpToClicked()
	{
		// Jumps only for a defender placed in a room, where both indices are zero or more; the
		// management popup is then closed.
		if (m_defender.EnvironmentIndex >= 0 && m_defender.RoomIndex >= 0)
		{
			SingletonInstance<EnvironmentManager>.Instance.ChangeEnvironment(m_defender.EnvironmentIndex);
			SingletonInstance<EnvironmentManager>.Instance.JumpToRoom(m_defender.RoomIndex);
			ManagerCollection.Get<SceneTransitionManager>().ClosePopupOrSection(PopupType.MonsterManagement);
		}
	}

	public void _Share()
	{
		// Passes the model's current layer-0 animation state and its progress, so the share can
		// show the same pose.
		var state = m_selectedCharacterAnimator.Animator.GetCurrentAnimatorStateInfo(0);
		ManagerCollection.Get<DKCShareManager>().ShareCharacter(m_defender, state.shortNameHash, state.normalizedTime);
	}

	public void RefreshLevel()
	{
		m_frameDisplay.SetDefender(m_defender, m_defender.Level, false);
	}

	public void RefreshHealth()
	{
		PlayStatPopupSound();
		m_healthDisplay.SetDefender(m_defender, true);
		// Clearing here restarts the health and level totals, so the next level-up counts from
		// zero.
		m_healthIncrease = 0;
		m_levelIncrease = 0;
	}

	public void RefreshAttackDamage()
	{
		PlayStatPopupSound();
		m_statsDisplay.RefreshAttackDamage();
		// Clearing here restarts the damage totals shown by OnLevelupClicked.
		m_damageIncreaseMin = 0;
		m_damageIncreaseMax = 0;
	}

	public void RefreshSpell1()
	{
		PlayStatPopupSound();
		m_skillsDisplay.RefreshSpell1();
	}

	public void RefreshSpell2()
	{
		// Skipped when the defender has no second spell, so no sound plays for it.
		if (m_skillsDisplay.HasSpell2)
		{
			PlayStatPopupSound();
			m_skillsDisplay.RefreshSpell2();
		}
	}

	public void _SelectPressed()
	{
		if (m_defender != null && m_selectAction != null)
		{
			m_selectAction(m_defender);
			// The callback runs first, then the parent popup closes.
			m_parentPopup._Close();
		}
	}

	public void _OnLeftNavigation()
	{
		// Decrementing past the start wraps to the last defender; m_allDefenders must be set for
		// the arrows to work.
		m_index--;
		if (m_index < 0)
		{
			m_index = m_allDefenders.Count - 1;
		}
		var soundManager = ManagerCollection.Get<SoundManager>();
		soundManager.StopAllPokeSounds();
		Populate(m_allDefenders[m_index]);
		// Restarts the transition animation from its first frame on layer 0.
		m_levelUpAnimator.Play("InfoPopupPrevNext", 0, 0);
	}

	public void _OnRightNavigation()
	{
		m_index++;
		if (m_index >= m_allDefenders.Count)
		{
			m_index = 0;
		}
		var soundManager = ManagerCollection.Get<SoundManager>();
		soundManager.StopAllPokeSounds();
		Populate(m_allDefenders[m_index]);
		m_levelUpAnimator.Play("InfoPopupPrevNext", 0, 0);
	}

	public void _OnPortraitInfoClicked(Vector3 screenPosition)
	{
		if (m_clickableBounds != null)
		{
			// If the ray misses the plane, this transform's position is used as the fallback
			// point.
			var pos = transform.position;
			var cam = SingletonInstance<Cameras>.Instance.UICamera;
			screenPosition = new Vector3(screenPosition.x, screenPosition.y, cam.nearClipPlane);
			var ray = cam.ScreenPointToRay(screenPosition);
			// The plane faces the same way as the model container and passes through it, so the
			// hit lies at the model's depth in UI space.
			var p = new Plane(m_monsterDisplayContainer.forward, m_monsterDisplayContainer.position);
			float point;
			if (p.Raycast(ray, out point))
			{
				pos = ray.GetPoint(point);
			}

			var bounds = m_clickableBounds.GetBounds();

			var pos3d = pos;
			// ignore z value as bounds is in game z space and pos is in ui z space.
			pos3d.z = bounds.center.z;
			// An attack already playing is not restarted, so repeated taps do not retrigger the
			// animation and sounds.
			if (bounds.Contains(pos3d) && !m_selectedCharacterAnimator.IsCurrentState("Attack"))
			{
				m_selectedCharacterAnimator.Attack();
				
				var charSoundManager = ManagerCollection.Get<CharacterSoundManager>();
				charSoundManager.PlayAttackSound(m_defender);
	
				var coll = ManagerCollection.Get<CollectionSoundManager>();
				coll.PlayPokeSound(m_defender, CollectionAudioKey.Attack, true);
			}
		}
	}

	public void OnPopupClosed()
	{
		// Unsubscribing stops the defender from calling back into this panel after the popup
		// closes.
		if (m_defender != null)
		{
			m_defender.EnterVictory -= OnDefenderEnterVictory;
			m_defender.ExitVictory -= OnDefenderExitVictory;
		}
	}


}
