/// <summary>
/// Finishes when a popup or section of the given type closes or exits after Perform; it does not
/// check what is open when it starts, and TidyUp removes both handlers.
/// </summary>
public class WaitForPopupCloseAction : TutorialAction
{
    private PopupType m_popupType = PopupType.None;

    public WaitForPopupCloseAction(PopupType popupType)
    {
        m_popupType = popupType;
    }

    public override void Perform()
    {
        ManagerCollection.Get<SceneTransitionManager>().OnPopupClosed += OnPopupClosed;
        ManagerCollection.Get<SceneTransitionManager>().OnSectionExited += OnPopupClosed;
    }

    public sealed override void TidyUp()
    {
        ManagerCollection.Get<SceneTransitionManager>().OnPopupClosed -= OnPopupClosed;
        ManagerCollection.Get<SceneTransitionManager>().OnSectionExited -= OnPopupClosed;
    }

    private void OnPopupClosed(PopupType type)
    {
        if (type == m_popupType)
        {
            Finished();
        }
    }
}
