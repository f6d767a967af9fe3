/*
 * Base class for hub tabs. Visibility is the state of m_contentContainer in the hierarchy, and
 * Show and Hide act only when that state would change, so each ToggleVisiblity call is paired with
 * exactly one OnFocusingTab or OnUnFocusingTab.
 */
using UnityEngine;

public class PVPTabContent : MonoBehaviour
{
    #region Private Serialized
    [SerializeField]
    protected Transform m_contentContainer;
    #endregion

    #region Properties
    public bool IsVisible
    {
        // activeInHierarchy is false when any parent is inactive, so the tab reports as hidden
        // whenever its parent is.
        get { return m_contentContainer.gameObject.activeInHierarchy; }
    }
    #endregion

    #region Public Methods

    public virtual void Populate()
    {
    }

    public virtual void Initialise()
    {
    }

    public virtual void OnDestroy()
    {
        // A tab destroyed while visible still gets OnUnFocusingTab, so subclasses can undo what
        // they did on focus.
        if (IsVisible)
        {
            OnUnFocusingTab();
        }
    }

    public virtual void OnFocusingTab()
    {
    }

    public virtual void OnUnFocusingTab()
    {
    }

    /// <summary>
    /// Show this tab.
    /// </summary>
    public void Show()
    {
        if(!IsVisible)
        {
            ToggleVisiblity(true);
            OnFocusingTab();
        }
    }
    /// <summary>
    /// Hide this tab.
    /// </summary>
    public void Hide()
    {
        if (IsVisible)
        {
            ToggleVisiblity(false);
            OnUnFocusingTab();
        }
    }

    /// <summary>
    /// Enable / Disable this tab.
    /// </summary>
    public virtual void ToggleVisiblity(bool visible)
    {
        m_contentContainer.SetVisible(visible);
    }

    /// <summary>
    /// Refreshes the content of the tab.
    /// </summary>
    public virtual void RefreshTabContent()
    {
    }
    #endregion
}
