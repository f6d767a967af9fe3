using static MelriLor.PCubed.Services.Message;
using System;
using System.Collections.Generic;

/// <summary>
/// Interface to distinguish inbox message objects from other types
/// </summary>
public interface IInboxMessage
{
	/// <summary>
	/// Seen and read are separate flags, each with its own setter, so an implementation must keep
	/// both.
	/// </summary>
	bool IsSeen
	{
		get;
		set;
	}
	
	MessageRecipientType RecipientType
	{
		get;
		set;
	}
	
	InboxMessageType MessageType
	{
		get;
	}
	
	int TypedMessageID
	{
		get;
	}
	
	int EventID
	{
		get;
	}

	IDictionary<string,object> Data
	{
		get;
	}

	bool IsRead
	{
		get;
		set;
	}
	
	bool LinkedToEvent
	{
		get;
	}
	
	/// <summary>
	/// Unlike TypedMessageID and EventID, GUID can be set, so the identifier can be assigned after
	/// construction.
	/// </summary>
	string GUID
	{
		get;
		set;
	}

	/// <summary>
	/// The time at which the message expires
	/// </summary>
	/// <value>The expiry time.</value>
	long ExpiryTime
	{
		get;
	}
	
	/// <summary>
	/// Gets the expiry date.
	/// </summary>
	/// <value>The expiry date.</value>
	DateTime ExpiryDate
	{
		get;
	}

	/// <summary>
	/// Marks this message as being read.
	/// </summary>
	void MarkMessageRead();	

	/// <summary>
	/// Sets the expiry date.
	/// </summary>
	/// <param name="dateTime">Date time.</param>
	void SetExpiryDate(DateTime dateTime);
}
