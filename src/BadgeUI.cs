using UnityEngine;

/// <summary>
/// Shows at most one badge of the kinds in BadgeTypes over its object; None hides them all.
/// </summary>
public class BadgeUI : MonoBehaviour
{
    [SerializeField]
    private Badge m_newBadge;

    [SerializeField]
    private Badge m_exclaimationBadge;

    [SerializeField]
    private CountBadge m_countBadge;

    /// <summary>
    /// The count is shown only by the Count badge; the other kinds ignore it.
    /// </summary>
    public void SetBadge(BadgeTypes type, int count = 0)
    {
        SetShown(m_newBadge, type == BadgeTypes.New);
        SetShown(m_exclaimationBadge, type == BadgeTypes.Exclaimation);
        SetShown(m_countBadge, type == BadgeTypes.Count);

        if (type == BadgeTypes.Count && m_countBadge != null)
        {
            m_countBadge.SetCount(count);
        }
    }

    private static void SetShown(Badge badge, bool shown)
    {
        if (badge != null)
        {
            badge.gameObject.SetActive(shown);
        }
    }
}
