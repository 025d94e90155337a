/*
 * Decorator around another IByteSenderReceiver. Open, Close, the open state, the description and
 * the type go straight to the wrapped link, and the wrapped link's connection-lost event is raised
 * again as this object's own event.
 */
using System;
using Microsoft.Win32;


namespace PCBConnection
{
	internal class TEAByteSenderReceiver : IByteSenderReceiver
	{
		public TEAByteSenderReceiver(IByteSenderReceiver wrapped)
		{
			// A null link is rejected at once. Events the wrapped link raises after it is wrapped
			// reach DoReceive and DoConnectionLost.
			if (wrapped == null) throw new ArgumentNullException("wrapped");
			Wrapped = wrapped;
			Wrapped.Received += DoReceive;
			Wrapped.ConnectionLost += DoConnectionLost;
		}
		
		public void Open()
		{
			Wrapped.Open();
		}

		public void Close()
		{
			Wrapped.Close();
		}

		public bool Opened
		{
			get { return Wrapped.Opened; }
		}

		public void SendBuf(byte[] buf, int count)
		{
		}

		public void SendBuf(byte[] buf, int count, int startIndex)
		{
		}

		public string ConnectionDescription()
		{
			return Wrapped.ConnectionDescription();
		}

		public ConnectionTypes? ConnectionType()
		{
			return Wrapped.ConnectionType();
		}

		public event OnReceiveHandler Received;
		public event OnConnectionLostHandler ConnectionLost;
		
		private IByteSenderReceiver Wrapped { get; set; }

		private void DoReceive(byte[] buf, int count)
		{
		}

		private void DoConnectionLost()
		{
			// The event is raised only when at least one handler is subscribed.
			if (ConnectionLost != null) ConnectionLost();
		}
	}
}
