using UnityEngine;

/// <summary>
/// Base class for a tab of the PVP hub popup
/// </summary>
public abstract class PVPHubPopupTab : MonoBehaviour
{

    [SerializeField]
    private Transform m_contentContainer;

    /// <summary>
    /// Uses activeInHierarchy, so the tab counts as hidden if any parent is inactive.
    /// </summary>
    public bool IsVisible { get { return m_contentContainer.gameObject.activeInHierarchy; } }

    public abstract void Populate();

    public abstract void Initialize();

    public void Show()
    {
        ToggleVisiblity(true);
    }

    public void Hide()
    {
        ToggleVisiblity(false);
    }

    public void ToggleVisiblity(bool visible)
    {
        m_contentContainer.SetVisible(visible);
    }
}
