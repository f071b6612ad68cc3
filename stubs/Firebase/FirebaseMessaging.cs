// Stands in for Firebase Cloud Messaging: plain, the host delivers a push message through Deliver.
using System;
using System.Collections.Generic;

namespace Firebase.Messaging
{
	public class FirebaseMessage
	{
		public IDictionary<string, string> Data;
	}

	public class MessageReceivedEventArgs : EventArgs
	{
		public FirebaseMessage Message { get; private set; }

		public MessageReceivedEventArgs(FirebaseMessage message)
		{
			Message = message;
		}
	}

	public static class FirebaseMessaging
	{
		public static event EventHandler<MessageReceivedEventArgs> MessageReceived;

		/// <summary>
		/// A push message arrives with the given data.
		/// </summary>
		public static void Deliver(IDictionary<string, string> data)
		{
			if (MessageReceived != null) {
				MessageReceived(null, new MessageReceivedEventArgs(new FirebaseMessage { Data = data }));
			}
		}
	}
}
