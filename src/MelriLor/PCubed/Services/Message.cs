using System;
using System.Collections.Generic;
using MelriLor.Core;
using MelriLor.PCubed.Services.Messages;

namespace MelriLor.PCubed.Services
{
	/// <summary>
	/// Represents an in game message.
	/// </summary>
	public class Message
	{
		private IMessageMarkReadService m_messagingService;

		/// <summary>
		/// Default Constructor.
		/// </summary>
		public Message() { }
		
		/// <summary>
		/// Create a message from a generic data tree.
		/// </summary>
		/// <param name="dataTree">Data tree.</param>
		/// <returns>Message instance.</returns>
		public static Message CreateFromDataTree(IMessageMarkReadService messagingService, IDictionary<string, object> dataTree)
		{
			string guid;
			long type;
			// Both guid and type are required; if either is missing or of the wrong type the whole
			// message is rejected and null is returned.
			if (!Helpers.TryGetTypedValue<string>(dataTree, "guid", out guid) || !Helpers.TryGetTypedValue<long>(dataTree, "type", out type)) {
				return null;
			}
			
			long expires;
			bool read;
			int userMessageId;
			IDictionary<string, object> data;
			IDictionary<string, object> payloadMap;
			PayloadDescription payload = null;
			
			// Optional fields fall back to defaults: expires 0, read false, msg_id -1, so a
			// message without msg_id counts as App, not User.
			Helpers.TryGetTypedValue<long>(dataTree, "expires", 0, out expires);
			Helpers.TryGetTypedValue<bool>(dataTree, "read", false, out read);
			Helpers.TryGetTypedValue<int>(dataTree, "msg_id", -1, out userMessageId);
			Helpers.TryGetTypedValue<IDictionary<string, object>>(dataTree, "data", out data);
			// Payload is parsed only when present; otherwise PayloadDescription stays null.
			if (Helpers.TryGetTypedValue<IDictionary<string, object>>(dataTree, "payload", out payloadMap)){
				payload = PayloadDescription.CreateFromDataTree(payloadMap);
			}
			
			// RecipientType is derived from msg_id: any id above 0 (e.g. 17) means User, while 0
			// or the default -1 means App. EventID is never set on this path, so it stays 0.
			return new Message
			{
				m_messagingService = messagingService,
				GUID = guid, 
				Type = (int)type, 
				ExpiryTime = expires, 
				PayloadDescription = payload, 
				Data = data,
				IsRead = read,
				TypedMessageID = userMessageId,
				RecipientType = userMessageId > 0 ? MessageRecipientType.User : MessageRecipientType.App
			};
			
		}

		/// <summary>
		/// The GUID.
		/// </summary>
		public string GUID { get; private set; }
		
		/// <summary>
		/// The ID of the message relative to the type of message it is.
		/// </summary>
		[Obsolete("User Message ID is obsolete, use the more generic 'TypedMessageID' instead")]
		public int UserMessageID { get { return TypedMessageID; } }
		
		/// <summary>
		/// Tells us if this message is a user type message.
		/// </summary>
		[Obsolete("IsUserMessage is obsolete - use recipient type instead")]
		public bool IsUserMessage { get { return RecipientType == MessageRecipientType.User; } }
		
		/// <summary>
		/// The ID of the message relative to the type of message it is.
		/// </summary>
		public int TypedMessageID { get; private set; }
		
		/// <summary>
		/// The message type.
		/// </summary>
		public int Type { get; private set; }

		/// <summary>
		/// The time the message expires.
		/// </summary>
		public long ExpiryTime { get; private set; }

		/// <summary>
		/// The reward for the message if there is one.
		/// </summary>
		public PayloadDescription PayloadDescription { get; private set; }

		/// <summary>
		/// Extra data.
		/// </summary>
		public IDictionary<string, object> Data { get; private set; }

		/// <summary>
		/// Is the message marked as read.
		/// </summary>
		public bool IsRead { get; private set; }

		/// <summary>
		/// The type of recipient of the message.
		/// </summary>
		public MessageRecipientType RecipientType { get; private set; }
		
		/// <summary>
		/// The ID of the event for this message if there is one.  0 if not.
		/// </summary>
		public int EventID { get; private set; }
		
		/// <summary>
		/// Only a positive event_id links the message to an event; the default 0 and any negative
		/// value do not.
		/// </summary>
		public bool LinkedToEvent { get { return EventID > 0; } }

		/// <summary>
		/// Used to identify the type of recipient
		/// </summary>
		public enum MessageRecipientType
		{
			/// <summary>
			/// Targetted at the app/global
			/// </summary>
			App = 0,
			
			/// <summary>
			/// Targetted directly at this user
			/// </summary>
			User = 1,
			
			/// <summary>
			/// Targetted at all the users in the given alliance
			/// </summary>
			Alliance = 2,
			
			/// <summary>
			/// Targetted purely at the client
			/// </summary>
			ClientOnly = 3
		}
		
		/// <summary>
		/// The Id of the alliance that this message is intended for
		/// </summary>
		public long RecipientID { get; private set; }

		/// <summary>
		/// Create a message from a generic data tree, setting the recipient type and ID
		/// </summary>
		/// <param name="dataTree">Data tree.</param>
		/// <returns>Message instance.</returns>
		public static Message CreateFromDataTree(IMessageMarkReadService messagingService, IDictionary<string, object> dataTree, MessageRecipientType recipientType, long recipientId = 0)
		{
			string guid;
			long type;
			// As in the other factory, a missing guid or type yields null rather than a partial
			// message.
			if (!Helpers.TryGetTypedValue<string>(dataTree, "guid", out guid) || !Helpers.TryGetTypedValue<long>(dataTree, "type", out type)) {
				return null;
			}
			
			long expires;
			int id;
			IDictionary<string, object> data;
			IDictionary<string, object> payloadMap;
			PayloadDescription payload = null;
			int eventID;
			
			Helpers.TryGetTypedValue<long>(dataTree, "expires", 0, out expires);
			// This overload reads "id" instead of "msg_id" and never derives the recipient type
			// from it; the caller supplies the type instead.
			Helpers.TryGetTypedValue<int>(dataTree, "id", -1, out id);
			Helpers.TryGetTypedValue<IDictionary<string, object>>(dataTree, "data", out data);
			Helpers.TryGetTypedValue<int>(dataTree, "event_id", 0, out eventID);
			if (Helpers.TryGetTypedValue<IDictionary<string, object>>(dataTree, "payload", out payloadMap)){
				payload = PayloadDescription.CreateFromDataTree(payloadMap);
			}
			
			// For alliance messages the recipientId argument is replaced by alliance_id from the
			// data, or 0 if that key is absent, so the passed value is ignored.
			if (recipientType == MessageRecipientType.Alliance)
			{
				Helpers.TryGetTypedValue<long>(dataTree, "alliance_id", 0, out recipientId);
			}
			
			// IsRead always starts false on this path, whatever the data says.
			return new Message
			{
				m_messagingService = messagingService,
				GUID = guid, 
				Type = (int)type, 
				ExpiryTime = expires, 
				PayloadDescription = payload, 
				Data = data,
				IsRead = false,
				TypedMessageID = id,
				RecipientType = recipientType,
				RecipientID = recipientId,
				EventID = eventID
			};
		}
		
		/// <summary>
		/// Mark the message as read.
		/// </summary>
		/// <param name="messageMarkedRead">Callback that will be called when message is marked as read.</param>
		[Obsolete("Message ID is unique per type, so instead use the version which provides an ID and type. This call " +
			"will wrap the delegate with one which is the new signature")]
        public AsyncPCubedOperation<bool> MarkMessageRead(Action<bool, int> messageMarkedRead)
		{
			// Wraps the two-argument callback so it fits the three-argument signature; the
			// recipient type is dropped before it reaches the caller.
			return MarkMessageRead((bool success, int id, MessageRecipientType type)=> messageMarkedRead(success, id));
		}

		public AsyncPCubedOperation<bool> MarkMessageRead(Action<bool, int, MessageRecipientType> messageMarkedRead = null)
		{
			// The local flag is set before the service call, so IsRead reads true even if the
			// service later reports failure.
			IsRead = true;
			return m_messagingService.MarkMessageRead(this, messageMarkedRead);
		}

		public override string ToString()
		{
			return string.Format("[Message: GUID={0}, TypedMessageID={1}, RecipientType={2}, Type={3}, ExpiryTime={4}, PayloadDescription={5}, IsRead={6}, RecipientID={7}]", GUID, TypedMessageID, RecipientType, Type, ExpiryTime, PayloadDescription, IsRead, RecipientID);
		}
	}
}
