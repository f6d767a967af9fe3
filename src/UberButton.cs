/*
 * A UI button that shows one child object per selection state. A parallel set of CTA objects
 * replaces the normal, highlighted and pressed ones while the CTA flag is set; disabled has only
 * one object. The base Selectable calls DoStateTransition when the selection state changes. The
 * override forces Disabled when the button is not interactable, activates the objects for the
 * state and deactivates the rest. Setting IsCTA refreshes the objects at once, while ToggleCTA
 * flips only the flag. Text setters write into a Text or SmartText under the state objects.
 */
using UnityEngine.UI;
using UnityEngine;
using MelriLor.UI;

/// <summary>
/// A button with multiple states.
/// </summary>
[RequireComponent( typeof( ButtonSoundTrigger ) )]
public class UberButton : Button
{
    /// <summary>
    /// Every state object is optional. EnableGameObject and the private SetText skip nulls, so a
    /// missing object shows nothing for that state.
    /// </summary>
    [SerializeField]
    private GameObject              m_normalState;

    [SerializeField]
    private GameObject              m_highlightedState;

    [SerializeField]
    private GameObject              m_pressedState;

    [SerializeField]
    private GameObject              m_disabledState;

    [SerializeField]
    private GameObject              m_normalCTAState;

    [SerializeField]
    private GameObject              m_highlightedCTAState;

    [SerializeField]
    private GameObject              m_pressedCTAState;

    /// <summary>
    /// Serialized so the CTA mode can be preset in the inspector.
    /// </summary>
    [SerializeField]
    private bool                    m_isCTA;
    public bool IsCTA
    {
        get { return m_isCTA; }
        set
        {
            m_isCTA = value;
            // Re-runs the current state with instant set, so the objects for the new mode appear
            // immediately.
            DoStateTransition( currentSelectionState, true );
        }
    }

    // ------------------------------------------------------------------------
    protected override void DoStateTransition( SelectionState state, bool instant )
    {
        // Interactable takes precedence over the state passed in, so a non-interactable button
        // always shows the disabled object.
        if( !this.interactable )
        {
            state = SelectionState.Disabled;
        }

        switch( state )
        {
            // There is no CTA disabled object, so all CTA objects are hidden here.
            case SelectionState.Disabled:
            {
                EnableGameObject( m_normalState,                                    false );
                EnableGameObject( m_highlightedState,                               false );
                EnableGameObject( m_pressedState,                                   false );
                EnableGameObject( m_disabledState,                                  true );

                EnableGameObject( m_normalCTAState,                                 false );
                EnableGameObject( m_highlightedCTAState,                            false );
                EnableGameObject( m_pressedCTAState,                                false );
            }
            break;

            case SelectionState.Highlighted:
            {
                // Falls back to the normal object when no highlighted object is assigned. For
                // example, if the flag is off and m_highlightedState is null, normal turns on and
                // highlighted stays off.
                EnableGameObject( m_normalState,                                    !IsCTA && m_highlightedState == null );
                EnableGameObject( m_highlightedState,                               !IsCTA && m_highlightedState != null );
                EnableGameObject( m_pressedState,                                   false );
                EnableGameObject( m_disabledState,                                  false );

                // The same fallback applies in CTA mode, using the normal CTA object.
                EnableGameObject( m_normalCTAState,                                 IsCTA && m_highlightedCTAState == null );
                EnableGameObject( m_highlightedCTAState,                            IsCTA && m_highlightedCTAState != null );
                EnableGameObject( m_pressedCTAState,                                false );
            }
            break;

            case SelectionState.Normal:
            {
                // The flag picks which normal object shows: the plain one when off and the CTA one
                // when on.
                EnableGameObject( m_normalState,                                    !IsCTA );
                EnableGameObject( m_highlightedState,                               false );
                EnableGameObject( m_pressedState,                                   false );
                EnableGameObject( m_disabledState,                                  false );

                EnableGameObject( m_normalCTAState,                                 IsCTA );
                EnableGameObject( m_highlightedCTAState,                            false );
                EnableGameObject( m_pressedCTAState,                                false );
            }
            break;

            case SelectionState.Pressed:
            {
                EnableGameObject( m_normalState,                                    false );
                EnableGameObject( m_highlightedState,                               false );
                // Pressed has no fallback; with a null pressed object for the current mode,
                // nothing is visible while pressed.
                EnableGameObject( m_pressedState,                                   !IsCTA );
                EnableGameObject( m_disabledState,                                  false );

                EnableGameObject( m_normalCTAState,                                 false );
                EnableGameObject( m_highlightedCTAState,                            false );
                EnableGameObject( m_pressedCTAState,                                IsCTA );
            }
            break;
        }
    }

    // ------------------------------------------------------------------------
    private void EnableGameObject(GameObject go, bool enable)
    {
        if( go != null )
        {
            go.SetActive( enable );
        }
    }

    /// ------------------------------------------------------------------------
    public void SetText(string text)
    {
        // All seven state objects get the same text, so the label stays the same across every
        // transition and mode.
        SetText( m_normalState,         text );
        SetText( m_normalCTAState,      text );
        SetText( m_highlightedState,    text );
        SetText( m_highlightedCTAState, text );
        SetText( m_pressedState,        text );
        SetText( m_pressedCTAState,     text );
        SetText( m_disabledState,       text );
    }

    // ------------------------------------------------------------------------
    public void SetNormalText(string text)
    {
        // Only the current mode's object changes, so after switching mode the other object's older
        // text appears.
        SetText( m_isCTA ? m_normalCTAState : m_normalState, text );
    }

    // ------------------------------------------------------------------------
    public void SetHighlightText(string text)
    {
        SetText( m_isCTA ? m_highlightedCTAState : m_highlightedState, text );
    }

    // ------------------------------------------------------------------------
    public void SetPressedText(string text)
    {
        SetText( m_isCTA ? m_pressedCTAState : m_pressedState, text );
    }

    // ------------------------------------------------------------------------
    public void SetDisabledText(string text)
    {
        // Disabled has a single object shared by both modes.
        SetText( m_disabledState, text );
    }

    // ------------------------------------------------------------------------
    private void SetText( GameObject buttonState, string text )
    {
        if( buttonState != null )
        {
            // Inactive children are included, because most state objects are inactive at any
            // moment. A Text found here ends the search, so a SmartText under the same object is
            // left untouched.
            Text labelText = buttonState.GetComponentInChildren<Text>( true );
            if( labelText != null )
            {
                // The assignment is skipped when the text already matches.
                if( labelText.text != text )
                {
                    labelText.text = text;
                }

                return;
            }

            SmartText smartText = buttonState.GetComponentInChildren<SmartText>( true );
            if( smartText != null )
            {
                if( smartText.text != text )
                {
                    smartText.text = text;
                }

                return;
            }
        }
    }

    /// <summary>
    /// Unlike the IsCTA setter, this runs no state transition, so the visible objects keep their
    /// old mode until the next transition.
    /// </summary>
    public void ToggleCTA()
    {
        m_isCTA = !m_isCTA;
    }
}
