/*
 * Adds addressed commands on top of raw buffers. A command goes to a destination with optional
 * data, and each received command reports its sender. Emulation can be recorded at the command
 * level as well as the byte level.
 */
using System.Collections.Generic;


namespace PCBConnection
{
	public delegate void CommandSentEventHandler(int destination, int command, byte[] data, int count);
	public delegate void CommandReceivedEventHandler(int sender, int command, byte[] data, int count);

	public interface IDefaultPCBCommandsFormatter : IBasePCBCommandsFormatter
	{
		event CommandSentEventHandler CommandSent;
		event CommandReceivedEventHandler CommandReceived;

		void Send(int destination, int command);
		void Send(int destination, int command, byte[] data, int count);
		void Send(int destination, int command, byte[] data, int count, int startIndex);

		void RecordEmulation(EmulatorExpectedSendData expectedSend, EmulatorExpectedReturnData expectedReturn);
		void RecordEmulation(EmulatorExpectedSendData expectedSend, IList<EmulatorExpectedReturnData> expectedReturns);
	}
}
