/*
 * Drives the panel shown for a dungeon location that is not yet unlocked, and lets the player buy
 * that location. Initialise hooks RefreshLocationUI to environment index changes.
 * RefreshLocationUI compares the current generator group with the number of groups already
 * unlocked. For a locked room it picks the purchasable or not-purchasable container, stores the
 * scroll position once, and locks camera panning. Once the room is unlocked again it restores the
 * stored position. BuyLocation spends soft currency, grants the room's starting content and then
 * reruns the refresh. A defender selection panel is closed when the scroll drifts away from a
 * target position.
 */
using MelriLor.UI;
using MelriLor;
using UnityEngine;
using UnityEngine.UI;
using Clicker.Core;
using MelriLor.Localisation;
using MelriLor.Core;

public class EnvironmentUI : MonoBehaviour
{
	[SerializeField]
	private DefenderSelection m_defenderSelectPrefab;
	[SerializeField]
	private EnvironmentUnlockableUI m_purchasableContainer;
	[SerializeField]
	private GameObject m_notPurchasableContainer;
	[SerializeField]
	private Text m_descriptionText;
	[SerializeField]
	private Text m_rewardText;
	[SerializeField]
	private SmartText m_unlockAllRoomsText;

	/// <summary>
	/// Both remain null until assigned; every reader below null-checks m_defenderSelect.
	/// </summary>
	private DefenderSelection m_defenderSelect;
	private DefenderSelection m_defenderSelectB;

	/// <summary>
	/// Pairs StorePosition with RestorePosition, so the position is saved only on the first refresh
	/// inside a locked room.
	/// </summary>
	private bool m_wasInLockedLocation = false;

	public DefenderSelection.DefenderState ActiveDefenderState
	{
		// Reports Hidden when no selection exists, so callers need no null check.
		get { return m_defenderSelect == null ? DefenderSelection.DefenderState.Hidden : m_defenderSelect.State; }
	}


	/// <summary>
	/// Normalized scroll runs 0 to 1, so at -1 any position differs by at least 1 and passes the
	/// 0.05 threshold.
	/// </summary>
	private float m_targetEnvironmentScrollY = -1;

	public void Initialise()
	{
		SingletonInstance<EnvironmentManager>.Instance.OnEnvironmentIndexChanged += OnEnvironmentChanged;
	}

	private DefenderSelection CreateDefenderSelect()
	{
		// Zero anchored position and size delta leave the rect exactly on its anchors with nothing
		// added.
		DefenderSelection result = Instantiate(m_defenderSelectPrefab).GetComponent<DefenderSelection>();
		RectTransform rTrans = result.GetComponent<RectTransform>();
		rTrans.anchoredPosition3D = new Vector3(0, 0, 0);
		rTrans.sizeDelta = new Vector2(0, 0);
		return result;
	}

	private void OnScrollChanged(Vector2 vector)
	{
		// Ignored during a lerp, so programmatic scrolling does not close the panel.
		if (!SingletonInstance<EnvironmentManager>.Instance.IsLerping && IsShowing())
		{
			float currentY = SingletonInstance<EnvironmentManager>.Instance.ScrollRect.verticalNormalizedPosition;

			// For example, a target of 0.5 and a current position of 0.56 give 0.06, which closes
			// the panel.
			if (Mathf.Abs(currentY - m_targetEnvironmentScrollY) > 0.05f)
			{
				HideDefenderSelect();
			}
		}
	}

    private void OnEnvironmentChanged()
    {
        RefreshLocationUI();
    }

	private void RefreshLocationUI()
	{

        // Outside the player's own dungeon, both containers are hidden and panning is allowed.
        if (!EnvironmentManager.IsInOwnDungeon)
        {
            m_purchasableContainer.gameObject.SetActive(false);
            m_notPurchasableContainer.SetActive(false);

            if (SingletonInstance<CameraScroll>.Instance != null)
            {
                SingletonInstance<CameraScroll>.Instance.EnableScrolling();
            }

            return;
        }

		CurrencyGeneratorGroup currentGroup = EnvironmentManager.CurrencyGeneratorList;
		int groupsUnlocked = ManagerCollection.Get<CurrencyGeneratorManager>().GeneratorGroupsUnlocked;

		// With groupsUnlocked at 3, group indices 0 to 2 count as unlocked here.
		if (currentGroup.Index < groupsUnlocked)
		{
			if (m_wasInLockedLocation)
			{
				SingletonInstance<EnvironmentManager>.Instance.RestorePosition();
				m_wasInLockedLocation = false;
			}
			// If this group is no longer the next one to be unlocked.
			m_purchasableContainer.gameObject.SetActive(false);
			m_notPurchasableContainer.SetActive(false);

			if (SingletonInstance<CameraScroll>.Instance != null)
			{
				SingletonInstance<CameraScroll>.Instance.EnableScrolling();
			}

			return;
		}

		// Index 3 is the next room; index 4 and above fall to the not-purchasable branch.
		bool isNextGroupInProgress = currentGroup.Index == groupsUnlocked;
		// Checks the last unlocked group, index 2 in the example. With zero groups unlocked, the
		// index passed is -1.
		bool isActiveTrapPurchased = ManagerCollection.Get<CurrencyGeneratorManager>().IsGeneratorsInGroupPurchased(groupsUnlocked - 1);

        //Calculate the actual index of this scene not including intro room
        int environmentIndex = Mathf.Max(0, EnvironmentManager.CurrentEnvironmentIndex - 1);
        // The environment index is shifted down by one and clamped, so indices 0 and 1 both name
        // location 0.
        string location = Singleton<Localisation>.Instance.Translate(LocalisationStrings.GetLocationName(environmentIndex));
        m_unlockAllRoomsText.SetLocalisedTextParams(location);
        if (isNextGroupInProgress && isActiveTrapPurchased)
		{
			m_descriptionText.SetLocalisedText(LocalisationStrings.GetLocationDescription(currentGroup.Index));

			if (!isActiveTrapPurchased)
			{
				m_notPurchasableContainer.SetActive(true);
				m_purchasableContainer.gameObject.SetActive(false);
			}
			else
			{
				m_notPurchasableContainer.SetActive(false);
				m_purchasableContainer.gameObject.SetActive(true);
				m_purchasableContainer.SetGroup(currentGroup);
			}

		}
		else
		{
			m_purchasableContainer.gameObject.SetActive(false);
			m_notPurchasableContainer.SetActive(true);
		}

		// The first visit stores the position; later refreshes in locked rooms keep the first
		// stored value.
		if (!m_wasInLockedLocation)
		{
			m_wasInLockedLocation = true;
			SingletonInstance<EnvironmentManager>.Instance.StorePosition();
		}

		// Scroll up so shop frame is not visible
		SingletonInstance<EnvironmentManager>.Instance.JumpToRoom(-1);

		// Disable the ability to pan while in locked room.
		SingletonInstance<CameraScroll>.Instance.DisableScrolling();
	}

	public void BuyLocation()
	{
		CurrencyGeneratorGroup currentGroup = EnvironmentManager.CurrencyGeneratorList;
		Wallet wallet = SingletonInstance<Profile>.Instance.GetWallet(Currency.SoftCurrency);

		double price = currentGroup.Definition.BasePrice;
		// Affordability is checked before Spend, so a failed purchase changes nothing.
		if (wallet.CanAfford(price))
		{
			wallet.Spend(price, EconomyTracking.Context.Location_Unlock, null);
			currentGroup.Purchase();

			// Starting content is keyed by environment index, while the price comes from the group
			// definition.
			ManagerCollection.Get<CharacterManager>().UnlockStartingDefenders(EnvironmentManager.CurrentEnvironmentIndex);
			ManagerCollection.Get<TrapManager>().UnlockStartingTraps(EnvironmentManager.CurrentEnvironmentIndex);
			ManagerCollection.Get<SpellCardManager>().UnlockStartingSpellCards(EnvironmentManager.CurrentEnvironmentIndex);

			//add 1 dungeoner to starting group
			currentGroup.GetGenerator(0).Purchase(1);

			ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.UI_Button_BuyNewRoom);
			// Clearing the flag first means the refresh that follows does not call
			// RestorePosition.
			m_wasInLockedLocation = false;
			RefreshLocationUI();
		}
		else
		{
			ManagerCollection.Get<SceneTransitionManager>().ShowPopup(PopupType.NotEnoughGold);
			ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.UI_Button_Generic);
		}
	}

	public void HideDefenderSelect()
	{
		if (IsShowing())
		{
			m_defenderSelect.Close();
		}
	}

	private bool IsShowing()
	{
		// Any state other than Hidden counts as showing.
		return m_defenderSelect != null && m_defenderSelect.State != DefenderSelection.DefenderState.Hidden;
	}
}
