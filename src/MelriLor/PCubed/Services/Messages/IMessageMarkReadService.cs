using System;

namespace MelriLor.PCubed.Services.Messages
{
	/// <summary>
	/// What a Message needs to tell the server it has been read.
	/// </summary>
	public interface IMessageMarkReadService
	{
		AsyncPCubedOperation<bool> MarkMessageRead(Message message, Action<bool, int, Message.MessageRecipientType> messageMarkedRead);
	}
}
