/*
 * Internal hook that registers one expected sent buffer and the replies it should produce.
 */
using System.Collections.Generic;

namespace PCBConnection
{
	internal interface IEmulator
	{
		void Record(byte[] expectedSend, IList<EmulatorExpectedReturnBuffer> expectedReturns);
	}
}
