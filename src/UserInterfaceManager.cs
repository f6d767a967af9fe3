/*
 * Single scene-wide holder for the top bar, bottom bar, PvP raid UI and PvP defense setup UI. It
 * subscribes to raid start and cleanup so the raid UI appears only for PvP raids and is torn down
 * at cleanup. A remote-dungeon flag, set by the raid UI, forces all bar state to None while it is
 * on. Initialise and Shutdown must pair, since both attach and detach the same raid events and the
 * top bar.
 */
using MelriLor.Core.Collections;
using MelriLor.Core;
using UnityEngine.SceneManagement;
using UnityEngine;
using Clicker.Core;

public class UserInterfaceManager : SingletonInstance<UserInterfaceManager>, IInitialised
{
    [SerializeField]
    private TopBar m_topbar;

    [SerializeField]
    private BottomBar m_bottombar;

    [SerializeField]
    private PVPRaidUI m_raidUI;

    [SerializeField]
    private PVPDefenseSetupUI m_defenseSetupUI;

    private bool m_inRemoteDungeon;

    public TopBar TopBar
    {
        get
        {
            return m_topbar;
        }
    }

    public PVPRaidUI PvPRaidUI
    {
        get
        {
            return m_raidUI;
        }
    }

    public PVPDefenseSetupUI PVPDefenseSetupUI
    {
        get
        {
            return m_defenseSetupUI;
        }
    }

    public void Initialise()
    {
        ManagerCollection.Get<RaidManager>().OnRaidStarted += HandleRaidStarted;
        ManagerCollection.Get<RaidManager>().OnRaidCleanUp += HandleRaidCleanUp;

        m_topbar.Initialise();
    }       

    public void Shutdown()
    {
        ManagerCollection.Get<RaidManager>().OnRaidStarted -= HandleRaidStarted;
        ManagerCollection.Get<RaidManager>().OnRaidCleanUp -= HandleRaidCleanUp;

        m_topbar.Shutdown();
    }

    public void SetUIState(UIStateFlags state)
    {
        // While in a remote dungeon any requested state is replaced with None, hiding the bottom
        // bar.
        if(m_inRemoteDungeon)
        {
            state = UIStateFlags.None;
        }

        m_topbar.SetState(state);
        // The bottom bar shows only when the BottomBar flag bit is set.
        m_bottombar.Show((state & UIStateFlags.BottomBar) != 0);
    }

    public void SetInRemoteDungeon(bool value)
    {
        m_inRemoteDungeon = value;
        if(m_inRemoteDungeon)
        {
            SetUIState(UIStateFlags.None);
        }
    }

    public void ToggleGameCenter()
    {
        var restrictions = ManagerCollection.Get<RestrictionsManager>();
        // Does nothing unless Google Play Games services are available; otherwise flips the
        // button's own active state.
        if (!restrictions.IsGooglePlayGamesServicesAvailable)
        {
            return;
        }

        GameObject gameCenterButton = m_topbar.GameCenterButton;       
        if (gameCenterButton != null)
        {
            gameCenterButton.SetActive(!gameCenterButton.activeSelf);
        }
    }

    public void EnterPvPDefenseSetup()
    {
        m_defenseSetupUI.gameObject.SetActive(true);
    }

    private void HandleRaidStarted(Raid raid)
    {
        if (raid.IsPvP())
        {
            // The object is activated before EnableUI so the raid UI's OnEnable runs first.
            m_raidUI.gameObject.SetActive(true);
            m_raidUI.EnableUI();
        }
    }

    private void HandleRaidCleanUp(Raid raid)
    {
        // Runs for any raid type, not only PvP.
        if (m_raidUI != null)
        {
            m_raidUI.DisableUI();
            m_raidUI.gameObject.SetActive(false);
        }
    }
}
