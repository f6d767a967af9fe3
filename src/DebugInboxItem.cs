/*
 * Shows one inbox message's fields in a debug row and lets the tester delete it, claim it or move
 * its expiry time. Initialize stores the message and fills every text through Populate, and the
 * delete and claim handlers pass that same message to InboxManager. For messages that are not
 * OnlineInboxMessage, three input fields make the expiry time editable, and ExpiryTimeChanged
 * writes the edited time back and queues a profile save.
 */
using System;
using MelriLor.PCubed.Services;
using UnityEngine;
using UnityEngine.UI;

public class DebugInboxItem : MonoBehaviour
{
    [SerializeField]
    private Text m_classTypeText;
    [SerializeField]
    private Text m_messageTypeText;
    [SerializeField]
    private Text m_linkedToEventText;
    [SerializeField]
    private Text m_typedMessageIDText;
    [SerializeField]
    private Text m_recipientType;
    [SerializeField]
    private Text m_eventIDText;
    [SerializeField]
    private Text m_expireyDateText;
    [SerializeField]
    private Text m_isReadText;
    [SerializeField]
    private Text m_isSeenText;
    [SerializeField]
    private Text m_guidText;
    [SerializeField]
    private Transform m_dataContainer;
    [SerializeField]
    private Text m_dataTemplate;
    [SerializeField]
    private Text m_expiryTimeText;
    [SerializeField]
    private InputField m_hoursInputField;
    [SerializeField]
    private InputField m_minutesInputField;
    [SerializeField]
    private InputField m_secondsInputField;

    private IInboxMessage m_message;

    /// <summary>
    /// Set only after the first Populate, so ExpiryTimeChanged ignores any call made while the
    /// input fields are first filled.
    /// </summary>
    private bool m_initialized;

    public void Initialize(IInboxMessage message)
    {
        m_message = message;
        Populate();
        m_initialized = true;
    }

    /// <summary>
    /// Needs m_message set by Initialize. It can be called again to refresh, and it rebuilds the
    /// data rows each time.
    /// </summary>
    public void Populate()
    {
        m_messageTypeText.SetText(m_message.MessageType.ToString());
        m_classTypeText.SetText(m_message.GetType().Name);
        m_linkedToEventText.SetText(m_message.LinkedToEvent.ToString());
        m_recipientType.SetText(m_message.RecipientType.ToString());
        m_typedMessageIDText.SetText(m_message.TypedMessageID.ToString());
        m_eventIDText.SetText(m_message.EventID.ToString());
        // The expiry is stored in UTC and shown in local time, and this one local value feeds both
        // the date text and the time fields.
        DateTime expiryDate = m_message.ExpiryDate.ToLocalTime();
        m_expireyDateText.SetText(expiryDate.ToLongDateString());
        // Only OnlineInboxMessage instances get the read-only time text; any other message type
        // gets the editable hour, minute and second fields, shown by toggling the fields' parent
        // object.
        var isOfflineMessage = !(m_message is OnlineInboxMessage);
        if (isOfflineMessage)
        {
            m_hoursInputField.transform.parent.gameObject.SetVisible(true);
            m_expiryTimeText.gameObject.SetVisible(false);
            
            m_hoursInputField.text = expiryDate.Hour.ToString();
            m_minutesInputField.text = expiryDate.Minute.ToString();
            m_secondsInputField.text = expiryDate.Second.ToString();
        }
        else
        {
            m_hoursInputField.transform.parent.gameObject.SetVisible(false);
            m_expiryTimeText.gameObject.SetVisible(true);
            m_expiryTimeText.SetText(expiryDate.ToLongTimeString());
        }
        m_isReadText.SetText(m_message.IsRead.ToString());
        m_isSeenText.SetText(m_message.IsSeen.ToString());
        m_guidText.SetText(m_message.GUID);

        // Clears the rows left by a previous Populate; Unity defers Destroy to the end of the
        // frame, so removing children inside this loop does not disturb the iteration.
        foreach (Transform child in m_dataContainer)
        {
            Destroy(child.gameObject);   
        }

        m_dataTemplate.Hide();
        // An empty data dictionary gets a single placeholder row instead of key rows.
        if (m_message.Data.Count == 0)
        {
            var data = Instantiate(m_dataTemplate, m_dataContainer).GetComponent<Text>();
            data.gameObject.name = "NoData";
            data.text = "No data";
            data.enabled = true;
            data.gameObject.GetComponent<LayoutElement>().enabled = true;
        }
        else
        {
            foreach (string key in m_message.Data.Keys)
            {
                // The 'type' and 'message_type_enum' keys are skipped regardless of case, so a
                // dictionary holding only those produces no rows at all.
                if (key.Equals("type", StringComparison.OrdinalIgnoreCase) || key.Equals("message_type_enum", StringComparison.OrdinalIgnoreCase))
                    continue;

                var obj = Instantiate(m_dataTemplate, m_dataContainer).GetComponent<Text>();
                obj.gameObject.name = key;
                // The second argument is the text shown when the value for this key can't be read.
                var value = m_message.Get(key, "couldn't get " + key);
                obj.text = string.Format("{0}: {1}", key, value);
                obj.enabled = true;
                obj.gameObject.GetComponent<LayoutElement>().enabled = true;
                obj.Show();
            }
        }

    }

    public void DeleteMessagePressed()
    {
        ManagerCollection.Get<InboxManager>().RemoveMessage(m_message);
    }

    public void ClaimMessagePressed()
    {
        ManagerCollection.Get<InboxManager>().ClaimMessage(m_message);
    }

    /// <summary>
    /// Keeps the message's local calendar day and replaces its time with the three fields, then
    /// stores the result in UTC. For example, a local expiry of 02:30:00 with hours changed to 14
    /// becomes 14:30:00 on the same day. Empty or non-numeric text makes int.Parse throw, and
    /// out-of-range values such as hour 25 make the DateTime constructor throw, both before
    /// anything is saved.
    /// </summary>
    public void ExpiryTimeChanged()
    {
        if (!m_initialized)
            return;

        DateTime expiryDate = m_message.ExpiryDate.ToLocalTime();
        DateTime newDateTime = new DateTime(expiryDate.Year, expiryDate.Month, expiryDate.Day
            , int.Parse(m_hoursInputField.text), int.Parse(m_minutesInputField.text), int.Parse(m_secondsInputField.text));
        m_message.SetExpiryDate(newDateTime.ToUniversalTime());
        // The save is queued with InboxManager so that the edited expiry persists with the
        // profile.
        Profile.Instance.QueueSave(ManagerCollection.Get<InboxManager>());
    }
}
