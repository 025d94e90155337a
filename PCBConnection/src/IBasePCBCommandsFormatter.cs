/*
 * Contract for a formatter layered over the IByteSenderReceiver it exposes as PCBConnection. Raw
 * buffers go out through SendBuf, traffic in both directions is reported through events, and
 * emulator exchanges are recorded as expected-send and expected-return pairs.
 */
using System.Collections.Generic;

namespace PCBConnection
{
	public delegate void BufferSentEventHandler(byte[] buf, int count);
	public delegate void BufferReceivedEventHandler(byte[] data, int count);

	public interface IBasePCBCommandsFormatter
	{
		event BufferSentEventHandler BufferSent;
		event BufferReceivedEventHandler BufferReceived;

		void SendBuf(byte[] buf, int count);
		void SendBuf(byte[] buf, int count, int startIndex);

		void RecordEmulation(byte[] expectedSend, EmulatorExpectedReturnBuffer expectedReturn);
		void RecordEmulation(byte[] expectedSend, IList<EmulatorExpectedReturnBuffer> expectedReturns);

		IByteSenderReceiver PCBConnection { get; }
	}
}
