/*
 * Selectors for the link kind, an optional TEA wrapper around a link, and the command framing used
 * over it.
 */
namespace PCBConnection
{
	public enum ConnectionTypes
	{
		SerialPort = 0,
		CP210x_USB,
		Tcp,
		TcpOverSSH,
		Emulation,
		WebSocket
	}

	public enum ConnectionDecorators
	{
		TEA_Encryption = 0,
		TEA = TEA_Encryption
	}

	public enum DefaultPCBCommandsFormatters
	{
		ExtendedAddressing_8BitsCount = 0,
		ExtendedAddressing_16BitsCount,
		WebSockets
	}
}
