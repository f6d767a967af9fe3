/*
 * Both branches check the current popup or section right after subscribing, so a target that is
 * already current finishes the action at once.
 */
using UnityEngine;

/// <summary>
/// With None, waits until no popup or section is current. Otherwise waits for the given popup
/// or section to appear.
/// </summary>
public class WaitForPopupAction : TutorialAction
{
    private PopupType m_popupType = PopupType.None;

    public WaitForPopupAction(PopupType popupType)
    {
        m_popupType = popupType;
    }

    public override void Perform()
    {
        if (m_popupType == PopupType.None)
        {
            // Each close or exit rechecks the current type rather than the closed one, because
            // closing one popup can leave another still current.
            ManagerCollection.Get<SceneTransitionManager>().OnPopupClosed += OnPopupClosed;
            ManagerCollection.Get<SceneTransitionManager>().OnSectionExited += OnPopupClosed;
            CheckCurrentPopup();
        }
        else
        {
            ManagerCollection.Get<SceneTransitionManager>().OnPopupShown += OnPopupShown;
            ManagerCollection.Get<SceneTransitionManager>().OnSectionEntered += OnPopupShown;
            CheckCurrentPopup();
        }
    }

    public sealed override void TidyUp()
    {
        // Removes all four handlers whichever pair Perform added; removing a handler that was
        // never added leaves a C# event unchanged.
        ManagerCollection.Get<SceneTransitionManager>().OnPopupClosed -= OnPopupClosed;
        ManagerCollection.Get<SceneTransitionManager>().OnSectionExited -= OnPopupClosed;
        ManagerCollection.Get<SceneTransitionManager>().OnPopupShown -= OnPopupShown;
        ManagerCollection.Get<SceneTransitionManager>().OnSectionEntered -= OnPopupShown;
    }

    private void OnPopupShown(PopupType type)
    {
        if (type == m_popupType)
        {
            Finished();
        }
    }

    private void OnPopupClosed(PopupType type)
    {
        CheckCurrentPopup();
    }

    private void CheckCurrentPopup()
    {
        if (ManagerCollection.Get<SceneTransitionManager>().CurrentPopupOrSectionType == m_popupType)
        {
            Finished();
        }
    }
}
