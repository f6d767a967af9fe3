/*
 * Puts the missions button and its animator into the call-to-action state while either the
 * Missions or the DailyLogin game area carries a badge. It returns them to normal when neither
 * area does. Start subscribes to area updates and then reads both areas once, so the flags begin
 * from the current state.
 */
using UnityEngine;

public class MissionButton : MonoBehaviour
{
    [SerializeField] private DKCButton m_button;
    [SerializeField] private Animator m_animator;
    
    private bool m_isCTA;
    private bool m_isMissionsBadged;
    private bool m_isDailyLoginBadged;
    
    void Start()
    {
        GameAreaManager gameAreaManager = ManagerCollection.Get<GameAreaManager>();

        gameAreaManager.OnGameAreaUpdated += OnGameAreaUpdated;

        LoadAreas();
    }

    private void LoadAreas()
    {
        GameAreaManager gameAreaManager = ManagerCollection.Get<GameAreaManager>();

        OnGameAreaUpdated(gameAreaManager.GetArea(GameAreas.Missions));
        OnGameAreaUpdated(gameAreaManager.GetArea(GameAreas.DailyLogin));
    }

    private void OnGameAreaUpdated(IGameAreaState state)
    {
        if (state.GameArea == GameAreas.Missions)
        {
            // Any badge type above None counts as badged.
            m_isMissionsBadged = (state.BadgeType > BadgeTypes.None);
        }

        if (state.GameArea == GameAreas.DailyLogin)
        {
            m_isDailyLoginBadged = (state.BadgeType > BadgeTypes.None);
        }

        RefreshAreas();
    }

    private void RefreshAreas()
    {
        // Only state changes are acted on: m_isCTA records what was last applied, so repeated
        // updates with the same badges do nothing.
        if(!m_isCTA && (m_isMissionsBadged || m_isDailyLoginBadged))
        {
            if (m_button != null)
            {
                m_button.SetState(DKCButton.ButtonStates.CTA);
            }
            
            m_isCTA = true;
            
            if (m_animator != null)
            {
                m_animator.SetBool("MissionCTA", m_isCTA);
            }
        }
        else if(m_isCTA && !m_isMissionsBadged && !m_isDailyLoginBadged)
        {
            m_button.SetState(DKCButton.ButtonStates.Normal);

            m_isCTA = false;
            m_animator.SetBool("MissionCTA", m_isCTA);
        }
    }

    public void OnMissionButtonClicked()
    {
        // Toggles the mission popup through the scene transition manager.
        ManagerCollection.Get<SceneTransitionManager>().ShowOrHidePopup(PopupType.Mission);
    }
}
