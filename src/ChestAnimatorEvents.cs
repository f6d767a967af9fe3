/*
 * Relays animation events raised on the chest's animator object to the matching handlers on the
 * serialized ChestOpenScreen, so clip timing drives the screen.
 */
using UnityEngine;

public class ChestAnimatorEvents : MonoBehaviour
{
    [SerializeField]
    private ChestOpenScreen m_screen;

    public void OnAppearFinished()
    {
        m_screen.OnAppearFinished();
    }

    public void OnEnteredOpenState()
    {
        m_screen.OnEnteredOpenState();
    }

    public void OnGlowTriggered()
    {
        m_screen.OnGlowTriggered();
    }

    public void OnShowingReward()
    {
        m_screen.OnShowingReward();
    }
}
