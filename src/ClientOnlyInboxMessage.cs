/*
 * Inbox message created on the device with no server counterpart: its recipient type is
 * ClientOnly, its event ID is -1 and its GUID is the caller's string ID. Its content lives in a
 * string-to-object data map that the Set methods fill under InboxManager field keys, while the
 * other properties hold read, seen and expiry state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using static MelriLor.PCubed.Services.Message;

/// <summary>
/// A message that is only created and consumed on the client operating system
/// There is no interaction with the server for these messages at all
/// </summary>
public class ClientOnlyInboxMessage : IInboxMessage
{
    /// <summary>
    /// When data is null the default empty dictionary is kept, so the Set methods can still add to
    /// it; a dictionary that is passed in is used as the map itself, and later Set calls add into
    /// it.
    /// </summary>
    public ClientOnlyInboxMessage(string id, InboxMessageType messageType, int typedMessageId, IDictionary<string, object> data)
    {
        m_messageType = messageType;
        m_typedMessageID = typedMessageId;

        m_eventID = -1;
        m_localGUID = id;

        m_recipientType = MessageRecipientType.ClientOnly;
        if (data != null)
        {
            m_data = data;
        }
    }

    /// <summary>
    /// Uses Add, so with the default dictionary, setting the same field twice throws because
    /// Dictionary.Add rejects duplicate keys.
    /// </summary>
    public void SetChest(string id)
    {
        m_data.Add(InboxManager.Fields.ChestID, id);
    }

    public void SetMessageText(string title, string text)
    {
        m_data.Add(InboxManager.Fields.Title, title);
        m_data.Add(InboxManager.Fields.Body, text);
    }

    public void SetShouldLocalise(bool localiseMessage)
    {
        m_data.Add(InboxManager.Fields.LocaliseMessage, localiseMessage ? InboxManager.Fields.ToggleOn : InboxManager.Fields.ToggleOff);
    }

    /// <summary>
    /// Writes two fields: one hides the timer and one flags the message as never expiring; the
    /// expiry fields keep their default values.
    /// </summary>
    public void SetNeverExpires()
    {
        // supress the display of the time remaining notification
        m_data.Add(InboxManager.Fields.ShowTimer, InboxManager.Fields.ToggleOff);
        m_data.Add(InboxManager.Fields.NeverExpires, InboxManager.Fields.ToggleOn);
    }

    public bool IsSeen
    {
        set { m_isSeen = value; }
        get { return m_isSeen; }
    }

    public InboxMessageType MessageType
    {
        get { return m_messageType; }
    }

    public int EventID
    {
        set { m_eventID = value; }
        get { return m_eventID; }
    }

    public int TypedMessageID
    {
        get { return m_typedMessageID; }
    }

    public MessageRecipientType RecipientType
    {
        set { m_recipientType = value; }
        get { return m_recipientType; }
    }

    public IDictionary<string, object> Data
    {
        get { return m_data; }
    }

    public bool IsRead
    {
        set { m_isRead = value; }
        get { return m_isRead; }
    }

    /// <summary>
    /// Only a positive event ID counts, so the -1 set by the constructor means the message is not
    /// linked.
    /// </summary>
    public bool LinkedToEvent
    {
        get { return EventID > 0; }
    }

    public string GUID
    {
        set { m_localGUID = value; }
        get { return m_localGUID; }
    }

    public long ExpiryTime
    {
        get { return m_expiryTime; }
    }

    public DateTime ExpiryDate
    {
        get { return m_expiryDate; }
    }

    public void MarkMessageRead()
    {
        m_isRead = true;
    }

    public void SetExpiryDate(DateTime dateTime)
    {
        m_expiryDate = dateTime;
        // Both forms of the expiry are set together so they stay consistent.
        m_expiryTime = (long)DKCTime.ToTimestamp(dateTime);
    }

    private InboxMessageType m_messageType;
    private int m_typedMessageID;
    private int m_eventID;
    // the expiry date (since 1-1-1970) in UTC (see DKCTime.ToTimestamp)
    private long m_expiryTime;
    private string m_localGUID;
    private bool m_isRead;
    private bool m_isSeen;
    private MessageRecipientType m_recipientType;

    private DateTime m_expiryDate;

    private IDictionary<string, object> m_data = new Dictionary<string, object>();
}
