/*
 * Mirrors the trap manager's new-trap count as a New badge, but only while the monster collection
 * area is available. It refreshes on enable and when the trap manager's new status changes. Area
 * availability is read on each refresh but is not subscribed to, so a change there shows up only
 * on the next refresh.
 */
using UnityEngine;

[RequireComponent(typeof(BadgeUI))]
public class TrapCollectionBadging : MonoBehaviour
{
    private BadgeUI m_badge;
    private TrapManager m_manager;

    #region Public Methods

    private void Awake()
    {
        m_badge = GetComponent<BadgeUI>();
        m_manager = ManagerCollection.Get<TrapManager>();
    }

    void OnEnable()
    {
        m_manager.OnNewStatusChanged += Refresh;
        Refresh();
    }

    void OnDisable()
    {
        m_manager.OnNewStatusChanged -= Refresh;
    }

    void OnPurchased(Trap t, int i)
    {
        Refresh();
    }

    #endregion Public Methods

    #region Private Methods

    private void Refresh()
    {
        bool monsterCollectionIsAvailable = ManagerCollection.Get<GameAreaManager>().GetArea(GameAreas.MonsterCollection).IsAvailable;

        int trapCount = m_manager.NewTrapCount(true);

        // Either no new traps or a locked monster collection hides the badge.
        if (trapCount == 0 || !monsterCollectionIsAvailable)
        {
            m_badge.SetBadge(BadgeTypes.None, 0);
        }
        else
        {
            // The badge count is the number of new traps.
            m_badge.SetBadge(BadgeTypes.New, trapCount);
        }
    }

    #endregion Private Methods
}
