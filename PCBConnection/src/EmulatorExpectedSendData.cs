/*
 * Describes the request the emulator waits for, which the formatter frames the same way as a real
 * Send with startIndex 0.
 */
namespace PCBConnection
{
    /// <summary>
    /// A class that contains the expected high-level command and data to be sent for the emulator to respond to.
    /// </summary>
    public class EmulatorExpectedSendData
    {
        public int Destination { get; set; }
        public int Command { get; set; }
        public byte[] Data { get; set; }
        /// <summary>
        /// Must not be larger than Data.Length, and Data may be null only when this is 0, or
        /// framing throws ArgumentException.
        /// </summary>
        public int DataCount { get; set; }
    }
}
