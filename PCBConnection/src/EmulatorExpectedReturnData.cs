/*
 * Describes one emulated reply before framing: source, command, data and delay. The formatter's
 * RecordEmulation frames it into an EmulatorExpectedReturnBuffer.
 */
using System;

namespace PCBConnection
{
    /// <summary>
    /// A class that contains the high-level command and data to be formed and sent by the emulator as a response.
    /// </summary>
    public class EmulatorExpectedReturnData
    {
        public int ReturnSource { get; set; }
        public int ReturnCommand { get; set; }
        public byte[] ReturnData { get; set; }
        /// <summary>
        /// Declared as a byte, so a reply holds at most 255 data bytes even though the frame format
        /// allows a 16-bit count.
        /// </summary>
        public byte ReturnDataCount { get; set; }
        public TimeSpan ReturnDelay { get; set; }
    }
}
