/*
 * Runs the UI for a room that has been bought: a timer, room info, defender status, an upgrade
 * animation and a purchase button. Initialise wires the child components to a CurrencyGenerator,
 * syncs them with its current level and rarity, and subscribes to environment, multiplier and
 * trophy events once. Update switches the widgets between a visitor's dungeon, PvP defense setup,
 * and the player's own dungeon, locking the room once raiders have reached it. Defender selection
 * opens a popup through a coroutine that the room keeps a handle to, so it can later close the
 * popup.
 */
using UnityEngine;
using Clicker.Core;
using System.Collections;

[System.Serializable]
public class RoomUIPurchasedState : RoomUIState
{
    [SerializeField, Header("Room UI Components")]
    private RoomUITimer m_timerUI;

    [SerializeField]
    private RoomUIInfo m_roomInfoUI;

    [SerializeField]
    private RoomUIDefenderStatus m_defenderUI;

    [SerializeField]
    private GameObject m_defenderSelectContainer;

    [SerializeField] RoomUpgradeAnim m_upgradeAnim;

    /// <summary>
    /// Popup fetched by SelectDefenderCoroutine; stays set after a successful load.
    /// </summary>
    private DefenderSelection m_selectionScreen;

    private bool m_shouldShow;

    /// <summary>
    /// Guards against double subscription when Initialise runs more than once.
    /// </summary>
    private bool m_isRegistered;

    /// <summary>
    /// Last value from HidePurchaseButton, reapplied by Update in the player's own, unvisited
    /// dungeon.
    /// </summary>
    private bool purchIsHidden;

    public RoomUIDefenderStatus DefenderUI { get { return m_defenderUI; } }

    public override void Initialise(CurrencyGenerator generator)
    {
        base.Initialise(generator);
        // Clears any earlier registration on the defender UI before Initialise runs again.
        m_defenderUI.Unregister();
        m_timerUI.Initialise(generator);
        m_roomInfoUI.Initialise(generator);
        m_defenderUI.Initialise(generator);
        m_upgradeAnim.Initialise(generator);

        // Calling the change handlers with equal old and new values syncs the widgets with the
        // generator's current state.
        OnRoomLeveledUp(generator.Count, generator.Count);
        OnRoomRarityLeveledUp(generator.CurrentLevel, generator.CurrentLevel);

        m_timerUI.Refresh();
        m_roomInfoUI.Refresh();
        m_defenderUI.Refresh();
        RefreshPriceOnPurchaseButton();
        // The tutorial target id embeds the room index, e.g. "room_3_upgrade" for index 3.
        m_purchaseButton.gameObject.RequireComponent<TutorialVisualTarget>().SetTargetId(string.Format("room_{0}_upgrade", generator.Index));

        // Unregister followed by Register leaves exactly one subscription per event.
        Unregister();
        Register();
    }

    private void Register()
    {
        if (!m_isRegistered)
        {
            var environmentManager = SingletonInstance<EnvironmentManager>.Instance;
            environmentManager.OnEnvironmentIndexChanged += OnEnvironmentChanged;
            environmentManager.OnHideRoomObjects += HidePurchaseButton;
            ManagerCollection.Get<CurrencyGeneratorManager>().OnMultipliersChanged += OnMultipliersChanged;
            ManagerCollection.Get<TrophyManager>().OnTrophyEarned += OnTrophyEarned;
            m_isRegistered = true;
        }
    }

    private void Unregister()
    {
        if (m_isRegistered)
        {
            var environmentManager = SingletonInstance<EnvironmentManager>.Instance;
            environmentManager.OnEnvironmentIndexChanged -= OnEnvironmentChanged;
            environmentManager.OnHideRoomObjects -= HidePurchaseButton;
            ManagerCollection.Get<CurrencyGeneratorManager>().OnMultipliersChanged -= OnMultipliersChanged;
            ManagerCollection.Get<TrophyManager>().OnTrophyEarned -= OnTrophyEarned;
            m_isRegistered = false;
        }
    }

    public void OnEnvironmentChanged()
    {
        StopSelectingDefender();
    }

    public void OnRoomLeveledUp(int oldCount, int newCount)
    {
        m_timerUI.Refresh();
        m_roomInfoUI.RefreshLevel();
        m_upgradeAnim.CheckUpgrade();
        RefreshPriceOnPurchaseButton();
    }

    public void OnRoomRarityLeveledUp(CurrencyGeneratorLevelDefinition oldLevel, CurrencyGeneratorLevelDefinition newLevel)
    {
        m_roomInfoUI.RefreshRarity();
    }

    private void OnTrophyEarned(CurrencyGeneratorGroup generatorGroup, CurrencyGeneratorRarity rarity, CurrencyGeneratorRarity lowestRarity)
    {
        // Only trophies for this room's generator group refresh the timer.
        if (m_generator.List == generatorGroup)
        {
            m_timerUI.Refresh();
        }
    }

    private void OnMultipliersChanged()
    {
        m_timerUI.Refresh();
    }

    protected override void Update()
    {
        bool isInPvPDefenseSetup = ManagerCollection.Get<CharacterManager>().InPvPDefenseSetup;
        if (isInPvPDefenseSetup)
        {
            // Defender status is hidden during PvP defense setup and shown otherwise, every frame,
            // before any early return.
            m_defenderUI.Hide();
        }
        else
        {
            m_defenderUI.Show();
        }
      
        // During defense setup the rest of Update runs even when ShouldUpdate is false.
        if (!isInPvPDefenseSetup && !ShouldUpdate())
        {
            return;
        }
               

        base.Update();
        // In someone else's dungeon, the timer and purchase button are off, portrait selection is
        // on only during defense setup, and the level label is hidden during setup.
        if (!EnvironmentManager.IsInOwnDungeon)
        {
            m_timerUI.EnableUI(false);
            m_defenderUI.EnablePortraitSelect(isInPvPDefenseSetup);
            m_purchaseButtonContainer.SetActive(false);
            m_roomInfoUI.SetLevelVisibility(!isInPvPDefenseSetup);
        }
        else
        {
            m_roomInfoUI.SetLevelVisibility(true);

            // Once raiders have reached this room, the room is locked and any open defender popup
            // is closed.
            if (HasBeenVisitedByRaidersInCurrentRaid())
            {
                m_timerUI.EnableUI(false);
                m_defenderUI.EnablePortraitSelect(false);
                m_defenderUI.SetHasBeenVisitedByRaidState(true);
                m_purchaseButtonContainer.SetActive(false);

                if (m_selectionScreen != null)
                {
                    m_selectionScreen.CloseScreenForEmergency();
                }
            }
            else
            {
                m_timerUI.EnableUI(true);
                m_defenderUI.EnablePortraitSelect(true);
                m_defenderUI.SetHasBeenVisitedByRaidState(false);               
                // Honours an earlier HidePurchaseButton call instead of always showing the button.
                m_purchaseButtonContainer.SetActive(!purchIsHidden);
            }
        }
    }

    public bool HasBeenVisitedByRaidersInCurrentRaid()
    {
        if (!EnvironmentManager.IsInOwnDungeon)
        {
            return false;
        }

        Raid raid = ManagerCollection.Get<RaidManager>().GetRaidInEnvironment(EnvironmentManager.CurrentEnvironmentIndex);
        // True when the active raid has reached this room or beyond: with RoomIndexReached 4, room
        // index 3 gives true and room 5 gives false.
        if (RaidManager.IsActive(raid) && raid.RoomIndexReached >= m_generator.Index)
        {
            return true;
        }

        return false;
    }

    public IEnumerator SelectDefenderCoroutine()
    {
        SingletonInstance<EnvironmentManager>.Instance.LerpToRoom(m_generator.Index);
        SceneTransitionManager sceneManager = ManagerCollection.Get<SceneTransitionManager>();
        // Waits for the popup to load before looking it up.
        yield return StartCoroutine(sceneManager.LoadPopupAysnc(PopupType.DefenderSelect));

        m_selectionScreen = sceneManager.GetCurrentPopup<DefenderSelection>();
        if (m_selectionScreen == null)
        {
            // When no popup is found, the purchase button and camera are left as they are.
            yield break;
        }

        if (m_selectionScreen != null)
        {
            m_selectionScreen.Initialize(EnvironmentManager.CurrentEnvironmentIndex, m_generator);
            m_selectionScreen.OpenSelection();
        }

        m_purchaseButtonContainer.SetActive(false);
        // The purchase button is hidden and the camera moved only after the popup opens.
        SingletonInstance<EnvironmentManager>.Instance.RoomZeroCamera(m_generator.Index);
    }

    public void RefreshDefenderUI()
    {
        m_defenderUI.Refresh();
    }

    public void StartDefenderSelection()
    {
        // A room raiders have already reached cannot start selection.
        if (HasBeenVisitedByRaidersInCurrentRaid())
        {
            return;
        }

        StartCoroutine(SelectDefenderCoroutine());
    }

    public void StopSelectingDefender()
    {
        if (m_selectionScreen != null)
        {
            m_selectionScreen.Close();
            // The button container is shown only when a screen had been fetched.
            m_purchaseButtonContainer.SetActive(true);
        }        
    }

    public bool IsSelectingDefender()
    {
        // Requires both a fetched screen and that screen reporting it is selecting.
        return m_selectionScreen != null && m_selectionScreen.IsSelecting();
    }

    public void HidePurchaseButton(bool isHidden)
    {
        purchIsHidden = isHidden;
        m_purchaseButtonContainer.SetActive(!isHidden);
    }
}
