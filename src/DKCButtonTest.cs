/*
 * Test harness that switches a DKCButton between its Normal, CTA and Disabled states, and sets the
 * label text for each state. Its click handler only logs.
 */
using UnityEngine;
using UnityEngine.UI;

public class DKCButtonTest : MonoBehaviour
{

    [SerializeField]
    private DKCButton m_button;

    public void SetCTA()
    {
        m_button.SetState(DKCButton.ButtonStates.CTA);
    }

    public void SetDisabled()
    {
        m_button.SetState(DKCButton.ButtonStates.Disabled);
    }

    public void SetNormal()
    {
        m_button.SetState(DKCButton.ButtonStates.Normal);
    }

    public void OnDKCButtonClick()
    {
        Debug.Log("DKC Button Clicked");
    }

    /// <summary>
    /// ContextMenu makes these calls available from the component's menu in the editor, without
    /// wiring any UI.
    /// </summary>
    [ContextMenu("SetNormalText")]
    public void SetNormalText()
    {
        m_button.SetText(DKCButton.ButtonStates.Normal, "Normal");
    }

    [ContextMenu("SetCTAText")]
    public void SetCTAText()
    {
        m_button.SetText(DKCButton.ButtonStates.CTA, "CTA");
    }

    [ContextMenu("SetDisabledText")]
    public void SetDisabledText()
    {
        m_button.SetText(DKCButton.ButtonStates.Disabled, "Disabled");
    }
}
