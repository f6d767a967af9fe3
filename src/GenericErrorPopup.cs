/*
 * Shows a localised error title and message with one of three button layouts, and records whether
 * the player chose to retry. RetryConfirmed becomes true only through RetryClicked. Populate and
 * BackClicked both reset it to false, so a reused popup never carries over an earlier answer.
 */
using UnityEngine;
using MelriLor.Localisation;

public class GenericErrorPopup : Popup
{
    [SerializeField]
    private DKCButton m_backButton;

    [SerializeField]
    private DKCButton m_retryButton;

    [SerializeField]
    private LocaliseText m_titleText;

    [SerializeField]
    private LocaliseText m_messageText;

    private Options m_availableOptions;

    public bool RetryConfirmed
    { get; set; }

    public enum Options
    {
        Continue,
        Retry,
        BackRetry
    }

    public void Populate(string titleKey, string messageKey, Options availableOptions = Options.Continue)
    {
        m_availableOptions = availableOptions;
        // Both the answer and the button states are reset, because RetryClicked leaves the retry
        // button disabled.
        RetryConfirmed = false;

        m_titleText.SetKey(titleKey);
        m_messageText.SetKey(messageKey);

        m_retryButton.SetState(DKCButton.ButtonStates.Normal);
        m_backButton.SetState(DKCButton.ButtonStates.Normal);

        if (m_availableOptions == Options.Continue)
        {
            // With Continue, the back button is relabelled and acts as the single dismiss action.
            // Choosing it leaves RetryConfirmed false.
            m_retryButton.Hide();
            m_backButton.Show();
            m_backButton.SetLocalisedText("CONTINUE");
        }
        else if(m_availableOptions == Options.Retry)
        {
            m_retryButton.Show();
            m_backButton.Hide();
            m_retryButton.SetLocalisedText("BUTTON_TRY_AGAIN");
        }
        else if (m_availableOptions == Options.BackRetry)
        {
            m_retryButton.Show();
            m_backButton.Show();
            m_retryButton.SetLocalisedText("BUTTON_TRY_AGAIN");
            m_backButton.SetLocalisedText("BUTTON_BACK");
        }
    }

    public void RetryClicked()
    {
        RetryConfirmed = true;
        // The retry button is disabled before Close so that a second tap during closing cannot act
        // again.
        m_retryButton.SetState(DKCButton.ButtonStates.Disabled);
        Close();
    }

    public void BackClicked()
    {
        RetryConfirmed = false;
        Close();
    }
}
