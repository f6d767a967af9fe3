/*
 * Scene component holding the tutorial popup, darkenator and finger. On Awake it hides all three
 * and hands itself to the tutorial view controller.
 */
using UnityEngine;

public class TutorialViewReferences : MonoBehaviour
{
    [SerializeField]
    TutorialPopup m_popup;

    public TutorialPopup Popup
    {
        get { return m_popup; }
    }

    [SerializeField]
    TutorialDarkenator m_darkenator;

    public TutorialDarkenator Darkenator
    {
        get { return m_darkenator; }
    }

    [SerializeField]
    TutorialFinger m_finger;

    public TutorialFinger Finger
    {
        get { return m_finger; }
    }


    /// <summary>
    /// All three serialized fields must be assigned in the scene, or these calls throw
    /// NullReferenceException before registration.
    /// </summary>
    void Awake()
    {
        m_popup.Hide();
        m_darkenator.gameObject.SetActive(false);
        m_finger.gameObject.SetActive(false);

        // Registration comes after hiding, so the controller first receives the views in their
        // hidden state.
        ManagerCollection.Get<TutorialManager>().ViewController.SetViews(this);
    }
}
