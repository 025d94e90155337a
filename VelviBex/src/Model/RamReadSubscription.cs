using System;

namespace VelviBex.Model
{
    /// <summary>
    /// A pending read of RAM bytes for one element, answered through Callback.
    /// </summary>
    public class RamReadSubscription
    {
        public int StartAddress { get; set; }

        public int ByteCount { get; set; }

        public TimeSpan Timeout { get; set; }

        public IRamReader Callback { get; set; }
    }
}
