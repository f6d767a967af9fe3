/*
 * In-memory IInboxMessage built from a message type, typed message ID, event ID and data
 * dictionary. Read, seen, recipient type, event ID and GUID can be changed afterwards. Expiry is
 * set only through SetExpiryDate, which keeps the DateTime and its timestamp form in step.
 */
using System;
using System.Collections.Generic;
using static MelriLor.PCubed.Services.Message;

public class LocalInboxMessage : IInboxMessage
{
	private InboxMessageType m_messageType;
	private int m_typedMessageID;
	private int m_eventID;
	private long m_expiryTime;
	private IDictionary<string, object> m_data;
	private string m_localGUID;
	private bool m_isRead;
	private bool m_isSeen;
	private MessageRecipientType m_recipientType;
	/// <summary>
	/// Until SetExpiryDate runs, this is default(DateTime) and ExpiryTime is 0.
	/// </summary>
	private DateTime m_expiryDate;

	public LocalInboxMessage(InboxMessageType messageType, int typedMessageID, int eventID, IDictionary<string, object> data)
	{
		// The dictionary is kept by reference, so later changes made by the caller show through
		// Data.
		m_data = data;
		m_typedMessageID = typedMessageID;
		m_eventID = eventID;
		m_messageType = messageType;
	}

	public bool IsSeen
	{
		get { return m_isSeen; }
		set { m_isSeen = value; }
	}

	public InboxMessageType MessageType
	{
		get { return m_messageType; }
	}

    public int EventID
    {
        get { return m_eventID; }
        set { m_eventID = value; }
    }

    public int TypedMessageID
	{
		get { return m_typedMessageID; }
    }

	public MessageRecipientType RecipientType
	{
		get { return m_recipientType; }
		set { m_recipientType = value; }
	}

	public IDictionary<string, object> Data
	{
		get { return m_data; }
    }

    public bool IsRead
    {
        get { return m_isRead; }
        set { m_isRead = value; }
    }

    /// <summary>
    /// Any positive event ID counts as linked; 0 and negatives do not.
    /// </summary>
    public bool LinkedToEvent
    {
        get { return EventID > 0; }
    }

    public string GUID
    {
        get { return m_localGUID; }
        set { m_localGUID = value; }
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
        m_expiryTime = DKCTime.ToTimestamp(dateTime);
    }
}
