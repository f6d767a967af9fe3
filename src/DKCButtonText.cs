/*
 * Serializable pairing of a button state with the label used for it, held as either a plain Text
 * or a SmartText. Each constructor sets only one of the two and leaves the state at its default.
 */
using MelriLor.Core.Collections;
using MelriLor.UI;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class DKCButtonText
{
    [SerializeField]
    private DKCButton.ButtonStates m_buttonState;

    [SerializeField]
    private Text m_text;

    [SerializeField]
    private SmartText m_smartText;

    public DKCButtonText(SmartText smartText)
    {
        m_smartText = smartText;
    }

    public DKCButtonText(Text text)
    {
        m_text = text;
    }

    public DKCButton.ButtonStates ButtonState { get { return m_buttonState; } }

    public Text Text { get { return m_text; } }

    public SmartText SmartText { get { return m_smartText; } }
}
