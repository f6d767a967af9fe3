/*
 * Mirrors the spell card manager's new-card count on a BadgeUI: a New badge with the count when it
 * is non-zero, otherwise no badge. It refreshes on enable and whenever the manager's new status
 * changes.
 */
using UnityEngine;

[RequireComponent(typeof(BadgeUI))]
public class SpellCardCollectionBadging : MonoBehaviour
{
    private BadgeUI m_badge;
    private SpellCardManager m_manager;

    #region Public Methods

    private void Awake()
    {
        m_badge = GetComponent<BadgeUI>();
        // Cached so that OnDisable removes the handler from the same manager OnEnable added it to.
        m_manager = ManagerCollection.Get<SpellCardManager>();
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

    void OnPurchased(SpellCard s, int i)
    {
        Refresh();
    }

    #endregion Public Methods

    #region Private Methods

    private void Refresh()
    {
        int spellCardCount = m_manager.NewSpellCardCount(true);

        // A zero count clears the badge completely rather than showing New with 0.
        if (spellCardCount == 0)
        {
            m_badge.SetBadge(BadgeTypes.None, 0);
        }
        else
        {
            m_badge.SetBadge(BadgeTypes.New, spellCardCount);
        }
    }

    #endregion Private Methods
}
