using System;
using System.Linq;

namespace VelviBex.ServerManagement.Classes
{
    /// <summary>
    /// One Wi-Fi network as reported by the board's wificonf script. A line starts with the
    /// network name in double quotes, followed by space-separated words: "scan" lines say "open"
    /// for a network without a password, the "status2" line says "connected" when the board is
    /// on that network. For example <c>"Home" WPA2 -60</c> or <c>"Home" connected</c>.
    /// </summary>
    public class NetworkInfo
    {
        /// <summary>
        /// Parses a scan line; isConnected is taken as given.
        /// </summary>
        public NetworkInfo(string line, bool isConnected)
        {
            int end = line.IndexOf('"', 1);
            Name = line.StartsWith("\"") && end > 0 ? line.Substring(1, end - 1) : line.Trim();
            Words = (end > 0 ? line.Substring(end + 1) : string.Empty).Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            IsConnected = isConnected;
            VisiblePasswordField = Words.Any(w => w.Equals("open", StringComparison.OrdinalIgnoreCase)) ? 1 : 0;
        }

        /// <summary>
        /// Parses a status2 line: connected when one of its words is "connected".
        /// </summary>
        public NetworkInfo(string line)
            : this(line, false)
        {
            IsConnected = Words.Any(w => w.Equals("connected", StringComparison.OrdinalIgnoreCase));
        }

        public string Name { get; private set; }

        public bool IsConnected { get; private set; }

        /// <summary>
        /// 0 when the network needs a password, 1 for an open network.
        /// </summary>
        public int VisiblePasswordField { get; private set; }

        private string[] Words { get; set; }
    }
}
