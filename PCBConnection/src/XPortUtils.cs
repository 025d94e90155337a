/*
 * Finds XPort devices on the local network by UDP broadcast. AutoLocateXPortDevices starts a
 * worker thread that binds ports 43282 and 28672, sends two broadcast probes and stores each
 * 30-byte reply. The caller waits up to three seconds, aborts the worker if it is still running,
 * sends an end broadcast, closes the sockets, rethrows any socket error from the worker, and only
 * then builds the device list. The sockets, the results and the error all live in static fields
 * shared by every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace PCBConnection
{
    public struct XPortDescriptor
    {
        public string DeviceName { get; set; }
        public string IPAddress { get; set; }
        public string MACAddress { get; set; }
    }

    public static class XPortUtils
    {
        /// <summary>
        /// Total wait for the worker. The worker sleeps 2000 ms between its two probes, which
        /// leaves about one second to collect replies.
        /// </summary>
        private const int AUTOLOCATE_WAIT_FOR_XPORTS_RESPONSE = 3000;
        private const int MAX_NUMBER_OF_XPORTS_TO_FIND = 256;
        /// <summary>
        /// One row per device, holding name, IP address and MAC in that order. Rows are filled by
        /// the worker and read only up to CountOfFoundXPorts.
        /// </summary>
        private static readonly string[,] XPortsResponses = new string[MAX_NUMBER_OF_XPORTS_TO_FIND, 3];
        private static int CountOfFoundXPorts;
        private static UdpClient UdpSender43282;
        private static UdpClient UdpSender28672;
        /// <summary>
        /// A socket error on the worker is stored here and rethrown on the calling thread after
        /// cleanup.
        /// </summary>
        private static SocketException SocketExceptionThrownByAutoLocateThread;

        public static bool AutoLocateThreadRunning { get; private set; }

        public static List<XPortDescriptor> AutoLocateXPortDevices()
        {
            AutoLocateThreadRunning = true;
            var newThread = new Thread(LocateThread);
            SocketExceptionThrownByAutoLocateThread = null;
            newThread.Start();
            // Join returns early if the worker stops on a socket error or after 256 receives.
            // Otherwise the still-blocked worker is aborted after 3000 ms.
            if (!newThread.Join(AUTOLOCATE_WAIT_FOR_XPORTS_RESPONSE))
            {
                newThread.Abort();
            }
            // The end broadcast must go out before the sockets are closed, because it uses the
            // 28672 socket.
            SendAutoLocateEndBroadcast();
            CloseUdpSockets();
            AutoLocateThreadRunning = false;

            // The exception is thrown only after cleanup, so a bind or send failure leaves no
            // socket open.
            if (SocketExceptionThrownByAutoLocateThread != null)
                throw SocketExceptionThrownByAutoLocateThread;

            var devices = new List<XPortDescriptor>();
            for (int i = 0; i < CountOfFoundXPorts; i++)
            {
                var xportDescriptor = new XPortDescriptor
                {
                    DeviceName = XPortsResponses[i, 0],
                    IPAddress = XPortsResponses[i, 1],
                    MACAddress = XPortsResponses[i, 2]
                };
                devices.Add(xportDescriptor);
            }

            return devices;
        }

        public static string FindIpForMAC(string mac)
        {
            var devices = AutoLocateXPortDevices();
            // Uses ordinal, case-sensitive Equals against the uppercase, hyphenated form built by
            // LocateThread, such as "00-20-4A-12-34-56". A lowercase or colon-separated MAC
            // returns null, as does no match.
            return devices.Where(xpd => xpd.MACAddress.Equals(mac)).Select(xpd => xpd.IPAddress).FirstOrDefault();
        }

        private static void LocateThread()
        {
            try
            {
                // Binding throws SocketException if either port is already in use, for example by
                // a concurrent search.
                UdpSender43282 = new UdpClient(43282);
                UdpSender28672 = new UdpClient(28672);
            }
            catch (SocketException e)
            {
                SocketExceptionThrownByAutoLocateThread = e;
                CloseUdpSockets();
                return;
            }

            var sendBytes = new[] { (byte)0x01, (byte)0x01, (byte)0x00, (byte)0x00, (byte)0x00, (byte)0xFF, (byte)0x00, (byte)0x00 };

            try
            {
                UdpSender43282.Send(sendBytes, sendBytes.Length, new IPEndPoint(IPAddress.Parse("255.255.255.255"), 43282));
            }
            catch (SocketException e)
            {
                SocketExceptionThrownByAutoLocateThread = e;
                CloseUdpSockets();
                return;
            }
            // This pause falls inside the caller's 3000 ms window.
            Thread.Sleep(2000);
            sendBytes = new byte[] { (byte)0x00, (byte)0x00, (byte)0x00, (byte)0xF6 };

            try
            {
                UdpSender28672.Send(sendBytes, sendBytes.Length, new IPEndPoint(IPAddress.Parse("255.255.255.255"), 30718));
            }
            catch (SocketException e)
            {
                SocketExceptionThrownByAutoLocateThread = e;
                CloseUdpSockets();
                return;
            }
            // The count is reset only after both probes have been sent. The loop makes at most 256
            // blocking Receive calls and keeps only 30-byte replies, so any other packet uses up a
            // call without taking a slot.
            CountOfFoundXPorts = 0;
            for (int i = 0; i < MAX_NUMBER_OF_XPORTS_TO_FIND; i++)
            {
                var sender = new IPEndPoint(new IPAddress(0), 0);
                var receiveBytes = UdpSender28672.Receive(ref sender);
                if (receiveBytes.Length == 30)
                {
                    int index = CountOfFoundXPorts;
                    CountOfFoundXPorts++;
                    string macStr = "";
                    // Bytes 24 to 29 become the MAC as uppercase hex pairs joined by hyphens; for
                    // example, bytes 00 20 4A 12 34 56 give "00-20-4A-12-34-56".
                    for (int j = 24; j < 30; j++)
                    {
                        macStr += receiveBytes[j].ToString("X2");
                        if (j < 29)
                            macStr += "-";
                    }
                    string nameStr = "";
                    // Bytes 8 and 9 become a two-character name, with each byte taken as one char.
                    for (int j = 8; j < 10; j++)
                    {
                        nameStr += Convert.ToChar(receiveBytes[j]).ToString();
                    }

                    XPortsResponses[index, 0] = nameStr;
                    // The reply's source address is recorded as the device IP.
                    XPortsResponses[index, 1] = sender.Address.ToString();
                    XPortsResponses[index, 2] = macStr;

                }
            }
        }

        private static void SendAutoLocateEndBroadcast()
        {
            // Does nothing when the worker failed to bind or the sockets are already closed.
            if (UdpSender28672 == null)
                return;

            var sendBytes = new byte[] { 0x00, 0x00, 0x00, 0xF4 };
            if (UdpSender28672 != null)
            {
                UdpSender28672.Send(sendBytes, sendBytes.Length, new IPEndPoint(IPAddress.Parse("255.255.255.255"), 30718));
            }
        }

        private static void CloseUdpSockets()
        {
            if (UdpSender28672 != null)
            {
                UdpSender28672.Close();
            }
            if (UdpSender43282 != null)
            {
                UdpSender43282.Close();
            }
            // The fields are nulled, so a second call, or a later SendAutoLocateEndBroadcast,
            // finds nothing to use.
            UdpSender28672 = null;
            UdpSender43282 = null;
        }
    }
}
