/*
 * Holds one already-framed reply packet and the time to wait before the emulator plays it back.
 */
using System;

namespace PCBConnection
{
    /// <summary>
    /// A class that contains the buffer expected to be sent by the hardware emulator together with the associated delay.
    /// </summary>
    public class EmulatorExpectedReturnBuffer
    {
        /// <summary>
        /// A complete framed packet, start byte and checksum included, as built by
        /// FormExpectedEmulationReturnBuffer.
        /// </summary>
        public byte[] Buffer { get; set; }
        public TimeSpan ReturnDelay { get; set; }
    }
}
