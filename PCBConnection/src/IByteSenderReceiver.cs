/*
 * Transport contract beneath the formatters: Open and Close manage the link, SendBuf writes bytes
 * from a start index, and received bytes and link loss arrive through events.
 */
namespace PCBConnection
{
	public delegate void OnReceiveHandler(byte[] buf, int count);
	public delegate void OnConnectionLostHandler();

	public interface IByteSenderReceiver
	{
		void Open();
		void Close();
		bool Opened { get; }
		
		void SendBuf(byte[] buf, int count);
		void SendBuf(byte[] buf, int count, int startIndex);

		event OnReceiveHandler Received;
		event OnConnectionLostHandler ConnectionLost;

		string ConnectionDescription();
		ConnectionTypes? ConnectionType();
	}
}
