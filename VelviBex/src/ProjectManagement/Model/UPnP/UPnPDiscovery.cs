/*
 * Searches the local network for UPnP root devices. Setting Active to true opens a UDP socket and
 * starts a background thread running Search. That thread multicasts one M-SEARCH, collects replies
 * until the answer window closes, fetches the description at each new LOCATION and raises
 * DeviceAdded. Setting Active to false closes the socket, which ends the thread without
 * SearchComplete. Each thread uses the client it was handed, and _client marks which search is
 * current.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace VelviBex.ProjectManagement.Model.UPnP
{
    /// <summary>
    /// Finds UPnP root devices on the local network with an SSDP M-SEARCH, reads each answering
    /// device's description document and raises DeviceAdded for it. SearchComplete follows when
    /// the answer window has passed. Both events are raised on a worker thread.
    /// </summary>
    public class UPnPDiscovery
    {
        /// <summary>
        /// The standard SSDP multicast group and port.
        /// </summary>
        private static readonly IPEndPoint MulticastEndPoint = new IPEndPoint(IPAddress.Parse("239.255.255.250"), 1900);
        private static readonly XNamespace DeviceNamespace = "urn:schemas-upnp-org:device-1-0";
        /// <summary>
        /// MX value sent to devices, which may delay their replies up to this many seconds. The
        /// listening window and the description timeout are both derived from it.
        /// </summary>
        private const int AnswerSeconds = 3;

        /// <summary>
        /// Non-null from the moment a search starts until Active is set to false.
        /// </summary>
        private UdpClient _client;

        public event EventHandler<DeviceAddedEventArgs> DeviceAdded;
        public event EventHandler<SearchCompleteEventArgs> SearchComplete;

        /// <summary>
        /// Setting true starts a search; setting false stops the running one.
        /// </summary>
        public bool Active
        {
            get { return _client != null; }
            set
            {
                if (value == Active)
                {
                    return;
                }
                if (value)
                {
                    // Port 0 lets the system pick a free local port, and replies come back to it.
                    _client = new UdpClient(0);
                    // The thread keeps its own reference, so a later change of _client does not
                    // change the socket it reads.
                    var client = _client;
                    // A background thread does not keep the process alive on exit.
                    new Thread(() => Search(client)) { IsBackground = true }.Start();
                }
                else
                {
                    var client = _client;
                    _client = null;
                    // Closing makes a blocked Receive fail, which ends the thread's loop.
                    client.Close();
                }
            }
        }

        private void Search(UdpClient client)
        {
            var locations = new HashSet<string>();
            try
            {
                // Each header line ends in CRLF and the block ends with a blank line, as the
                // HTTP-style SSDP framing requires.
                string request = "M-SEARCH * HTTP/1.1\r\n" +
                                 "HOST: 239.255.255.250:1900\r\n" +
                                 "MAN: \"ssdp:discover\"\r\n" +
                                 "MX: " + AnswerSeconds + "\r\n" +
                                 "ST: upnp:rootdevice\r\n\r\n";
                byte[] data = Encoding.ASCII.GetBytes(request);
                client.Send(data, data.Length, MulticastEndPoint);

                // Listens one second longer than MX, 4 seconds in all, to catch late replies.
                DateTime end = DateTime.UtcNow.AddSeconds(AnswerSeconds + 1);
                while (DateTime.UtcNow < end)
                {
                    // The timeout shrinks to the time left, with a minimum of 1 ms. With 2.5 s
                    // left it is 2500; 0 is never set, because it would mean waiting forever.
                    client.Client.ReceiveTimeout = Math.Max(1, (int)(end - DateTime.UtcNow).TotalMilliseconds);
                    var remote = new IPEndPoint(IPAddress.Any, 0);
                    byte[] answer;
                    try
                    {
                        answer = client.Receive(ref remote);
                    }
                    catch (SocketException)
                    {
                        // A timeout, or the socket closed by Active = false, ends the loop. The
                        // client check below decides whether completion is reported.
                        break;
                    }
                    string location = GetHeader(Encoding.ASCII.GetString(answer), "LOCATION");
                    // HashSet.Add returns false for a repeated URL, so a device that answers
                    // several times is read and reported once.
                    if (location != null && locations.Add(location))
                    {
                        // Fetched on this thread, so reading the next reply waits for this
                        // download, up to the 3-second web timeout.
                        UPnPDevice device = ReadDescription(location);
                        if (device != null)
                        {
                            // Raised on the worker thread, so UI handlers must marshal to their
                            // dispatcher.
                            DeviceAdded?.Invoke(this, new DeviceAddedEventArgs(device));
                        }
                    }
                }
            }
            catch (ObjectDisposedException)
            {
                // The socket was closed by Active = false, so the thread quits without
                // SearchComplete.
                return;
            }
            // Only the search that is still current reports completion; a stopped or replaced one
            // stays silent.
            if (client == _client)
            {
                SearchComplete?.Invoke(this, new SearchCompleteEventArgs());
            }
        }

        private static string GetHeader(string response, string name)
        {
            // Splits on CRLF or a bare LF, so either line ending works. Header names compare
            // without case, as HTTP defines.
            foreach (string line in response.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                int colon = line.IndexOf(':');
                // colon > 0 skips lines with no name before a colon. Everything after the first
                // colon is the value, so colons inside a URL stay in it.
                if (colon > 0 && string.Equals(line.Substring(0, colon).Trim(), name, StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(colon + 1).Trim();
                }
            }
            // A reply with no such header is ignored by the caller.
            return null;
        }

        private static UPnPDevice ReadDescription(string location)
        {
            try
            {
                var request = WebRequest.Create(location);
                // The description fetch gets the same 3-second budget as the replies.
                request.Timeout = AnswerSeconds * 1000;
                using (var response = request.GetResponse())
                using (var stream = response.GetResponseStream())
                {
                    // Takes the device child of the root in the UPnP device namespace. Any other
                    // document shape yields null.
                    XElement device = XDocument.Load(stream).Root?.Element(DeviceNamespace + "device");
                    if (device == null)
                    {
                        return null;
                    }
                    // FriendlyName falls back to empty, SerialNumber stays null when absent, and
                    // DocumentURL keeps the LOCATION value.
                    return new UPnPDevice
                    {
                        FriendlyName = (string)device.Element(DeviceNamespace + "friendlyName") ?? string.Empty,
                        SerialNumber = (string)device.Element(DeviceNamespace + "serialNumber"),
                        DocumentURL = location
                    };
                }
            }
            catch (Exception e) when (e is WebException || e is IOException || e is System.Xml.XmlException || e is UriFormatException || e is NotSupportedException)
            {
                // Network, parse or URL failures skip this one device instead of ending the whole
                // search.
                return null;
            }
        }
    }
}
