/*
 * Immutable value holding one notification: its id, text, type, display mode and how long it stays
 * shown. The constructor sets all of these once, and they are then exposed only through getters.
 */
using System;

namespace VelviBex.Model
{
	public struct NotificationDescriptor
	{
		private readonly string fMessageId;
		private readonly string fMessage;
		private readonly NotifyTypes fType;
		private readonly NotifyMode fMode;
		private readonly TimeSpan fDisplayTime;

		/// <summary>
		/// Stores the arguments as given, without null or range checks; a default instance has null
		/// strings and a zero display time.
		/// </summary>
		public NotificationDescriptor(string messageId, string message, NotifyTypes type, NotifyMode mode, TimeSpan displayTime)
		{
			fMessageId = messageId;
			fMessage = message;
			fType = type;
			fMode = mode;
			fDisplayTime = displayTime;
		}

		public string MessageId
		{
			get { return fMessageId; }
		}

		public string Message
		{
			get { return fMessage; }
		}

		public NotifyTypes Type
		{
			get { return fType; }
		}

		public NotifyMode Mode
		{
			get { return fMode; }
		}

		public TimeSpan DisplayTime
		{
			get { return fDisplayTime; }
		}
	}
}
