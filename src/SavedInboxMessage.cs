using static MelriLor.PCubed.Services.Message;
using System;
using System.Collections.Generic;

/// <summary>
/// A serializable copy of a message; Data is kept as a string-to-string dictionary, not objects.
/// </summary>
[Serializable]
public class SavedInboxMessage : IInboxMessage
{
    // Unfortunately properties can't be serialized in this way, so we expose
    // some variables manually to serialize them.
    // We also add one extra explicitly implemented interface properties so we can
    // access the variables as well as their interface equivalents.

    /// <summary>Wether this message is a news item that the player hasn't seen yet.</summary>
    public bool IsSeen;
    public bool IsLocallyRead;
    public string GUID;
    public InboxData Data;
    /// <summary>The message type as an int to be serializable.</summary>
    public int MessageType;
    public int RecipientType;
    public int EventID;
    public int TypedMessageID;
    public long ExpiryTime;

    #region 'Explicit' implementation of the message interface

    bool IInboxMessage.IsSeen
    {
        get { return IsSeen; }
        set { IsSeen = value; }
    }

    MessageRecipientType IInboxMessage.RecipientType
    {
        get { return (MessageRecipientType)RecipientType; }
        set { RecipientType = (int)value; }
    }

    InboxMessageType IInboxMessage.MessageType
    {
        get { return (InboxMessageType)MessageType; }
    }

    int IInboxMessage.TypedMessageID
    {
        get { return TypedMessageID; }
    }

     int IInboxMessage.EventID
    {
        get { return EventID; }
    }

    /// <summary>
    /// Builds a new dictionary on every access, so changes to the result are not saved; all values
    /// come back as strings.
    /// </summary>
    IDictionary<string, object> IInboxMessage.Data
    {
        get
        {
            IDictionary<string, object> data = new Dictionary<string, object>();
            foreach( KeyValuePair<string, string> kv in Data )
            {
                data.Add(kv.Key, kv.Value );
            }
            return data;
        }
    }

    public bool IsRead
    {
        get { return IsLocallyRead; }
        set { IsLocallyRead = value; }
    }

    public bool LinkedToEvent
    {
        get { return EventID > 0; }
    }

    string IInboxMessage.GUID
    {
        get { return GUID; }
        set { GUID = value; }
    }

    long IInboxMessage.ExpiryTime
    {
        get { return ExpiryTime; }
    }

    /// <summary>
    /// Derived from ExpiryTime each time, so SetExpiryDate only has to store the timestamp.
    /// </summary>
    public DateTime ExpiryDate
    {
        get { return DKCTime.ToDateTime(ExpiryTime); }
    }

    #endregion

    public void MarkMessageRead()
    {
        IsRead = true;
    }

    public void SetExpiryDate(DateTime dateTime)
    {
        ExpiryTime = DKCTime.ToTimestamp(dateTime);
    }
}
