/*
 * Activates m_target to match the area's availability, or the opposite when m_showIfAvailable is
 * false. A null target is skipped, so nothing happens until one is assigned.
 */
using UnityEngine;

//
// Show or hide a game object based on the GameAreaState
//
public class GameAreaHider : GameAreaComponent
{
    [SerializeField]
    private GameObject m_target;

    [SerializeField]
    private bool m_showIfAvailable = true;

    protected override void UpdateGameArea(IGameAreaState state)
    {
        if (m_showIfAvailable)
        {
            if (m_target != null)
            {
                m_target.SetActive(state.IsAvailable);
            }
        }
        else
        {
            if (m_target != null)
            {
                m_target.SetActive(!state.IsAvailable);
            }
        }
    }
}
