/*
 * Adapts a server Message to IInboxMessage, reading its fields straight through, with the expiry
 * time converted to a DateTime once in the constructor. Server-owned values can't be changed from
 * here: the setters for RecipientType, IsRead and GUID, and SetExpiryDate, only log an error and
 * leave the value unchanged.
 */
using System;
using System.Collections.Generic;
using MelriLor.PCubed.Services;

public sealed class OnlineInboxMessage : IInboxMessage
{
    private Message m_message;
    private DateTime m_expiryDate;

    public OnlineInboxMessage(Message message)
    {
        m_message = message;
        // ExpiryDate returns this stored conversion rather than re-reading the message each time.
        m_expiryDate = DKCTime.ToDateTime(message.ExpiryTime);
    }

    /// <summary>
    /// Kept on this wrapper only and not written to the underlying Message.
    /// </summary>
    public bool IsSeen { get; set; }

    public InboxMessageType MessageType
    {
        get { return (InboxMessageType)m_message.Type; }
    }

    public int EventID
    {
        get { return m_message.EventID; }
    }

    public int TypedMessageID
    {
        get { return m_message.TypedMessageID; }
    }

    public Message.MessageRecipientType RecipientType
    {
        get { return m_message.RecipientType; }
        set { DKCLog.Error("Can not set Server RecipientType!"); }
    }

    public IDictionary<string, object> Data
    {
        get { return m_message.Data; }
    }

    public bool IsRead
    {
        get { return m_message.IsRead; }
        set { DKCLog.Error("Can not set Server isRead!"); }
    }

    public bool LinkedToEvent
    {
        get { return m_message.LinkedToEvent; }
    }

    public string GUID
    {
        get { return m_message.GUID; }
        set { DKCLog.Error("Can not set Server GUID!"); }
    }

    public long ExpiryTime
    {
        get { return m_message.ExpiryTime; }
    }

    public DateTime ExpiryDate
    {
        get { return m_expiryDate; }
    }

    /// <summary>
    /// Marking as read is the one change this wrapper passes through to the wrapped Message.
    /// </summary>
    public void MarkMessageRead()
    {
        m_message.MarkMessageRead();
    }

    public void SetExpiryDate(DateTime dateTime)
    {
        DKCLog.Error("Can not set Server GUID!");
    }
}
