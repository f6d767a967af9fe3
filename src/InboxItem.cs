/*
 * Displays one inbox message and routes its buttons to the InboxManager. Initialize stores the
 * message, the pin flag and the manager, then calls Populate. Populate fills in the title and
 * body, localised or plain as the message's flag says, picks which buttons appear, and optionally
 * shows the time left until expiry. Both buttons end up in ClaimMessage, and pinned items never
 * claim.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using static MelriLor.PCubed.Services.Message;

public class InboxItem : MonoBehaviour
{
    [SerializeField] private GameObject m_collectButton;
    [SerializeField] private GameObject m_checkOutButton;
    [SerializeField] private GameObject m_timeContainer;

    [SerializeField] private Text m_nameText;
    [SerializeField] private Text m_descriptionText;
    [SerializeField] private Text m_timeText;

    private InboxManager m_inboxManager;
    private IInboxMessage m_message;
    private bool m_isPinned;

    public void Initialize(IInboxMessage message, System.DateTime now, bool isPinned)
    {
        m_inboxManager = ManagerCollection.Get<InboxManager>();

        m_message = message;
        m_isPinned = isPinned;
        
        Populate(now);
    }

    public void Populate(System.DateTime now)
    {
        if (m_message == null)
            return;

        // The flag defaults to false when the field is missing, so title and body are then shown
        // as plain text.
        bool isLocalise = m_message.IsBoolToggled(InboxManager.Fields.LocaliseMessage, false);

        string title = m_message.GetOrNull(InboxManager.Fields.Title);
        string body = m_message.GetOrNull(InboxManager.Fields.Body);

        if (isLocalise)
        {
            m_nameText.SetLocalisedText(title);
            m_descriptionText.SetLocalisedText(body);
        }
        else
        {
            m_nameText.SetText(title);
            m_descriptionText.SetText(body);
        }

        UpdateClaimButton();
        UpdateCheckButton();

        bool showTimer = ShowTimer();
        m_timeContainer.SetVisible(showTimer);

        if (showTimer)
        {
            // Worked example: an expiry 90 seconds after now gives 90. An expired message gives a
            // negative value.
            double timeLeft = (m_message.ExpiryDate - now).TotalSeconds;
            m_timeText.SetText(timeLeft.TimeToString(0));
        }
    }

    private bool ShowTimer()
    {
        // The timer appears only when ShowTimer is set and NeverExpires is not. Both fields count
        // as false when missing.
        return !m_message.IsBoolToggled(InboxManager.Fields.NeverExpires, false) && m_message.IsBoolToggled(InboxManager.Fields.ShowTimer, false);
    }

    /// <summary>
    /// Pinned items never show the collect button. Non-App recipients show it for every message
    /// type except ExternalDeeplink. App recipients show it only for GlobalGift.
    /// </summary>
    private void UpdateClaimButton()
    {
        bool show = false;

        if (m_message == null || m_isPinned)
        {
            show = false;
        }
        else if (m_message.RecipientType != MessageRecipientType.App && m_message.MessageType != InboxMessageType.ExternalDeeplink)
        {
            show = true;
        }
        else if (m_message.RecipientType == MessageRecipientType.App && m_message.MessageType == InboxMessageType.GlobalGift)
        {
            show = true;
        }

        m_collectButton.SetActive(show);
    }

    private void UpdateCheckButton()
    {
        bool show = false;

        // Relies on Populate's null check, since m_message is read without a guard. Other message
        // types leave the button hidden.
        switch (m_message.MessageType)
        {
        case InboxMessageType.ExternalDeeplink:
            string deepLink = m_message.Get<string>(InboxManager.Fields.DeepLink, string.Empty);
            show = !string.IsNullOrEmpty(deepLink);
            break;
            
        case InboxMessageType.CommandMessage:
            // RemoveOnCollect defaults to true, so a command message shows the button only when
            // the field is explicitly false.
            show = !m_message.IsBoolToggled(InboxManager.Fields.RemoveOnCollect, true);
            break;
        }
        
        m_checkOutButton.SetActive(show);
    }

    public void OnCollectButtonPressed()
    {
        if (!m_isPinned)
            m_inboxManager.ClaimMessage(m_message);
    }

    /// <summary>
    /// Uses the same claim path as the collect button, so pressing it on a pinned item does
    /// nothing.
    /// </summary>
    public void OnCheckButtonPressed()
    {
        OnCollectButtonPressed();
    }
}
