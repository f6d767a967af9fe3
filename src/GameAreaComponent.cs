/*
 * Base for components that react to one game area. On enable it applies the area's current state
 * at once, then listens for updates, passing only those for its own area to UpdateGameArea.
 */
using UnityEngine;

public abstract class GameAreaComponent : MonoBehaviour
{
    [SerializeField]
    private GameAreas m_gameArea = GameAreas.Invalid;
    protected abstract void UpdateGameArea(IGameAreaState state);

    private void OnEnable()
    {
        OnGameAreaUpdated(ManagerCollection.Get<GameAreaManager>().GetArea(m_gameArea));
        ManagerCollection.Get<GameAreaManager>().OnGameAreaUpdated += OnGameAreaUpdated;
    }

    private void OnDisable()
    {
        ManagerCollection.Get<GameAreaManager>().OnGameAreaUpdated -= OnGameAreaUpdated;
    }

    private void OnGameAreaUpdated(IGameAreaState state)
    {
        if (state.GameArea == m_gameArea)
        {
            UpdateGameArea(state);
        }
    }
}
