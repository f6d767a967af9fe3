using System.Collections;
using UnityEngine;

/// <summary>
/// A popup is a transient menu overlay which can contain UI elements and receive player input.
/// </summary>
public abstract class Popup : MonoBehaviour, IAnimationStateCompleteListener 
{
    /// <summary>
    /// This popup state, for animation transition purposes.
    /// </summary>
    protected enum State { Open, Closing, Closed };
    /// <summary>
    /// Current State for determining animation open/close
    /// </summary>
    protected State m_currentState;

    protected Canvas m_canvas;
    public Canvas PopupCanvas { get { return m_canvas; } }

    /// <summary>
    /// True while the popup is open and not closing or closed.
    /// </summary>
    public bool IsOpen { get { return m_currentState == State.Open; } }

    [SerializeField]
    protected Animator m_popAnimator;
    [SerializeField]
    protected string m_openTrigger = "Open";
    [SerializeField]
    protected string m_closeTrigger = "Close";

    /// <summary>
    /// Awake is called when the popup is instantiated and setup.
    /// </summary>
    protected virtual void Awake()
    {
        // Picks up the first Canvas in this object or its children; PopupCanvas stays null if
        // there is none.
        m_canvas = GetComponentInChildren<Canvas>();
        if (m_popAnimator != null)
        {
             // The open animation starts as soon as the popup is created, so a popup is treated as
             // Open from the start (State's first value).
             m_popAnimator.SetTrigger(m_openTrigger);
        }
    }

    /// <summary>
    /// Optional callback when the popup has been loaded.
    /// </summary>
    /// <seealso cref="OnPopupFocused"/>
    /// <seealso cref="OnPopupUnfocused"/>
    public virtual void OnPopupLoaded() {}

    /// <summary>
    /// Optional callback when a popup on the stack has been focused. This means Menus after this one have closed
    /// and we can resume being interacted with.
    /// </summary>
    /// <seealso cref="OnPopupLoaded"/>
    /// <seealso cref="OnPopupUnfocused"/>
    public virtual void OnPopupFocused() {}

    /// <summary>
    /// Optional callback when a popup on the stack has been unfocused. This means another Menu has opened
    /// and we may need to release some resources or pause some activities.
    /// </summary>
    /// <seealso cref="OnPopupLoaded"/>
    /// <seealso cref="OnPopupFocused"/>
    public virtual void OnPopupUnfocused() {}

    /// <summary>
    /// Yields until the popup is done. With an animator that means fully Closed; without one, any
    /// state other than Open counts. The null check ends the wait if the object is destroyed
    /// meanwhile.
    /// </summary>
    public IEnumerator WaitForClose()
    {
        if (m_popAnimator != null)
        {
            yield return new WaitUntil(() => this == null || m_currentState == State.Closed);
        }
        else
        {
            yield return new WaitUntil(() => this == null || m_currentState != State.Open);
        }
    }

    /// <summary>
    /// Takes no arguments and returns nothing, so it can be bound where a plain void callback is
    /// expected while still reaching the virtual Close.
    /// </summary>
    public void _Close()
    {
        Close();
    }

    /// <summary>
    /// NOTICE: Close must be synchronear to the player, else state inconsistencies will occur. As such, all
    /// child implementations of Close must CloseNow() eventually.
    /// </summary>
    public virtual void Close()
    {
        SceneTransitionManager sceneTransitionManager = ManagerCollection.Get<SceneTransitionManager>();
        // Only the popup or section at the top of the SceneTransitionManager stack may close
        // itself; any other caller only logs an error and stays open.
        if (sceneTransitionManager.CurrentPopup == this || sceneTransitionManager.CurrentSection == this)
        {
            // An animated popup waits in Closing until OnAnimationComplete calls CloseNow. A popup
            // with no animator, or one already closing, closes at once.
            if (m_currentState == State.Open && m_popAnimator != null)
            {
                m_currentState = State.Closing;

                // The open trigger is cleared first so an unconsumed Open cannot replay after
                // Close.
                m_popAnimator.ResetTrigger(m_openTrigger);
                m_popAnimator.SetTrigger(m_closeTrigger);
            }
            else
            {
                CloseNow();
            }
        }
        else
        {
            DKCLog.Error("Something has gone wrong with the order of popups. {0} is at the top but {1} is expected.",
                ManagerCollection.Get<SceneTransitionManager>().CurrentPopUpName, name);
        }
    }

    /// <summary>
    /// Marks the popup Closed and pops it off the stack whether or not the close animation ran. A
    /// section is checked before a popup.
    /// </summary>
    public void CloseNow()
    {
        m_currentState = State.Closed;

        SceneTransitionManager sceneTransitionManager = ManagerCollection.Get<SceneTransitionManager>();
        if (sceneTransitionManager.CurrentSection == this)
        {
            sceneTransitionManager.CloseSection();
        }
        else if (sceneTransitionManager.CurrentPopup == this)
        {
            sceneTransitionManager.PopPopup();
        }
    }


    /// <summary>
    /// Called when a Back button is pressed, typically the Android keyboard hardware back button. 
    /// On Android, this is intercepted by SceneTransitionManager and passed down to the current popup.
    /// You can handle back keys yourself or return false to let SceneTransitionManager handle it.
    /// </summary>
    public virtual bool BackPressed() 
    { 
        return false;
    }

    public virtual void OnAnimationComplete(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Only a completion reached while Closing finishes the close; completion of the open
        // animation is ignored.
        if(m_currentState == State.Closing)
        {
            CloseNow();
        }
    }
}
