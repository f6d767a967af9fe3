using System;
using System.Collections.Generic;
using MelriLor.PCubed.Services.Messages;

namespace MelriLor.PCubed.Services
{
	/// <summary>
	/// Fetches the current user's in-game messages and marks them read on the server.
	/// </summary>
	public class MessagingService : OnlineService, IMessageMarkReadService
	{
		private UserService m_userService;
		private List<Message> m_messages = new List<Message>();

		/// <summary>
		/// The messages of the last successful refresh; a failed refresh keeps them.
		/// </summary>
		public List<Message> AllMessages
		{
			get { return m_messages; }
		}

		public override void Start(IRequestManager requestManager, IOnlineServiceManager serviceManager)
		{
			base.Start(requestManager, serviceManager);

			m_userService = serviceManager.GetService<UserService>();
		}

		/// <summary>
		/// Fetches the messages of the current user. The reply's "messages" list replaces
		/// AllMessages; entries without a guid or type are dropped.
		/// </summary>
		public AsyncPCubedOperation<bool> RefreshMessages(Action<bool> onMessagesReceived = null)
		{
			Request request = new Request("/message/get", m_userService.CurrentUser);
			AsyncPCubedOperation<bool> op = new AsyncPCubedOperation<bool>(request);
			request.SetCompleteCallback((r) => { OnMessagesReceived(r, op, onMessagesReceived); });

			m_requestManager.SendRequest(request);
			return op;
		}

		/// <summary>
		/// Tells the server the message was read, by its typed id, recipient type and guid.
		/// </summary>
		public AsyncPCubedOperation<bool> MarkMessageRead(Message message, Action<bool, int, Message.MessageRecipientType> messageMarkedRead)
		{
			Request request = new Request("/message/read", m_userService.CurrentUser);
			request.SetArgument("guid", message.GUID);
			request.SetArgument("msg_id", message.TypedMessageID);
			request.SetArgument("recipient_type", (int)message.RecipientType);

			AsyncPCubedOperation<bool> op = new AsyncPCubedOperation<bool>(request);
			request.SetCompleteCallback((r) =>
			{
				op.Complete(r.IsSuccessful);
				if (messageMarkedRead != null)
				{
					messageMarkedRead(r.IsSuccessful, message.TypedMessageID, message.RecipientType);
				}
			});

			m_requestManager.SendRequest(request);
			return op;
		}

		private void OnMessagesReceived(Request request, AsyncPCubedOperation<bool> op, Action<bool> onMessagesReceived)
		{
			bool success = false;
			IList<object> messageList;
			if (request.IsSuccessful && Helpers.TryGetTypedValue(request.ResponseData, "messages", out messageList))
			{
				success = true;
				List<Message> messages = new List<Message>();
				for (int i = 0; i < messageList.Count; ++i)
				{
					Message message = Message.CreateFromDataTree(this, messageList[i] as IDictionary<string, object>);
					if (message != null)
					{
						messages.Add(message);
					}
				}
				m_messages = messages;
			}

			op.Complete(success);
			if (onMessagesReceived != null)
			{
				onMessagesReceived(success);
			}
		}
	}
}
