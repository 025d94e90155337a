namespace VelviBex.Model
{
    /// <summary>
    /// Outcome of a RAM read requested through ConToPcb.SendReadRamForId.
    /// </summary>
    public enum ReadStatus
    {
        ReadSuccess,
        ReadTimeout
    }

    /// <summary>
    /// Receives the result of a RAM read requested through ConToPcb.SendReadRamForId. It is called
    /// off the UI thread.
    /// </summary>
    public interface IRamReader
    {
        /// <summary>
        /// On success readRam holds the whole reply: the 16-bit little-endian start address, one
        /// more header byte, then byteCount RAM bytes. On timeout readRam is null.
        /// </summary>
        void ReadRam(ReadStatus status, byte[] readRam, int startAddress, int byteCount);
    }
}
