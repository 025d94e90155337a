/*
 * Keeps one process-wide link to a board over USB, TCP or WebSocket, and turns calls into
 * addressed commands sent through a PCBConnection formatter. Requests leave by three routes.
 * Direct SendRequest calls send at once. SendRequestWithWaitVariableReset first clears a received
 * flag and its reply buffer. CommandHandler objects are queued in CommandQueue, where a background
 * thread sends them and discards them after a timeout. Every reply arrives in
 * CommandsFormatter_CommandReceived, which feeds RamQuery, completes a matching queued handler,
 * sets the flag and buffer pairs that WaitForEvent polls, and forwards the command to the GUI
 * thread. AttachGUIDispatcher must run before an Open method, and Close or a lost link drops the
 * formatter, which ends the queue thread.
 */
using System;
using System.Threading;
using System.Windows.Threading;
using System.Reflection;
using System.IO;
using System.Diagnostics;
using System.Text;
using log4net;
using PCBConnection;
using System.Net;
using PCBConnection.Exceptions;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using VelviBex.Model.RamQuery;

namespace VelviBex.Model
{
    /// <summary>
    /// Reached only through Singleton, since the constructor is private. Connection state lives in
    /// CommandsFormatter: null means no link, and IsOpened also asks the formatter's connection
    /// whether it is open.
    /// </summary>
    public class ConToPcb
    {
        public delegate void ReadRamForIdEventHandler(int count, byte[] data);
        public delegate void SendRequestDelEmpty(string methodName, int destination, int command);
        public delegate void SendRequestDelBytes(string methodName, int destination, int command, byte[] data);
        /// <summary>
        /// Shared by every instance and named after the declaring type, so log output from this
        /// class can be filtered by that name.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private Thread thread;
        private static readonly ConToPcb fSingleton = new ConToPcb();
        /// <summary>
        /// Destination and sender codes. A request is addressed with one of these, and the receive
        /// handler compares the reply's sender against them. That is how a COM_CMD_VERSION reply
        /// from COM is kept apart from the same command code coming back from ROUTER.
        /// </summary>
        public const Int32 ROUTER = 0x00;
        public const Int32 MAIN = 0x02;
        public const Int32 COM = 0x03;
        public const Int32 OTHERS = 0x05;
        /// <summary>
        /// Single-byte command codes, matched by value in CommandsFormatter_CommandReceived. Some
        /// values are shared: 0x2A is both MAIN_CMD_READ_ROM_BLOCK and MAIN_CMD_SAVE_RAM_BACKUP,
        /// and 0x17 is both CMD_FLASH_FW_FINISH_PROGRAM and MAIN_CMD_MAIN_GEOPOSITION_GET. Where
        /// the handler does not also check the sender, such a code fills every pair keyed on it.
        /// </summary>
        const Int32 ECHO = 0x10;
        const Int32 GET_FLASH_INFO = 0x22;
        const Int32 MAIN_CMD_WRITE_PROGRAM_DATA = 0x25;
        const Int32 MAIN_CMM_BLOCK_WRITE_FINISH = 0x26;
        const Int32 MAIN_CMD_FLASH_PROGRAMMING_START = 0x2D;
        const Int32 MAIN_CMD_FLASH_PROGRAMMING_END = 0x2E;
        const Int32 MAIN_CMD_READ_ROM_BLOCK = 0x2A;
        const Int32 MAIN_CMD_WRITE_RAM_DATA = 0x24;
        const Int32 MAIN_CMD_TIME_SET = 0x30;
        public const Int32 MAIN_CMD_READ_RAM = 0x2B;
        public const Int32 MAIN_CMD_READ_RAM_FOR_ID = 0x2C;
        const Int32 MAIN_CMD_WRITE_RAM_MULTI_ADDRESS = 0x23;
        const Int32 MAIN_CMD_CONNECT_REQUEST = 0x1A;
        const Int32 MAIN_CMD_CONNECT_AUTH_KEY = 0x1B;
        const Int32 MAIN_CMD_SET_PASSWORD = 0x1C;
        const Int32 COM_CMD_SET_NET_DEVICE = 0x41;

        const Int32 CMD_ENTER_BL = 0x06;
        const Int32 CMD_FLASH_FW_START_PROGRAM = 0x15;
        const Int32 CMD_FLASH_FW_BLOCK_WRITE = 0x16;
        const Int32 CMD_FLASH_FW_FINISH_PROGRAM = 0x17;
        const Int32 CMD_RESET = 0x05;
        const Int32 MAIN_CMD_WRITE_FS_FILE = 0x3D;
        const Int32 MAIN_CMD_READ_FS_FILE = 0x3E;
        const Int32 MAIN_CMD_SAVE_RAM_BACKUP = 0x2A;
        const Int32 MAIN_CMD_MAIN_INFO = 0x1D;
        const Int32 MAIN_CMD_PROJECT_INFO = 0x20;
        const Int32 COM_CMD_VERSION = 0x0A;
        const Int32 MAIN_CMD_MAIN_GEOPOSITION_GET = 0x17;
        const Int32 MAIN_CMD_MAIN_GEOPOSITION_SET = 0x18;
        const Int32 MAIN_CMD_MAIN_NAME = 0x19;
        const Int32 MAIN_CMD_RUN_SCRIPT = 0x40; // 64;
        const Int32 GET_PROTOCOLS_INFO = 0xE5;
        const Int32 GET_PROTOCOLS_INFO_RECEIVED = 0xE6;
        const Int32 GET_GATEWAYS_INFO = 0xE7;
        const Int32 GET_GATEAYS_INFO_RECEIVED = 0xE8;

        /// <summary>
        /// Sixteen-bit codes of which only the low byte is used. Callers mask with &amp; 0xFF, so
        /// COM_CMD_ZWIR_GW_INCLUSION goes out as 0x03 to OTHERS, and a status reply from OTHERS is
        /// recognised when its command equals 0x1604 &amp; 0xFF, which is 0x04.
        /// </summary>
        const Int32 COM_CMD_ZWIR_REQUEST_OBJECTS = 0x1600;
        const Int32 COM_CMD_NETWORK_IPv6_INTERFACE_QUERY = 0x1601;
        const Int32 COM_CMD_NETWORK_IPv6_INTERFACE_REPORT = 0x1602;
        const Int32 COM_CMD_ZWIR_GW_INCLUSION = 0x1603;
        const Int32 COM_CMD_ZWIR_GW_INCLUSION_STATUS = 0x1604;
        const Int32 COM_CMD_ZWIR_MODULE_INCLUSION = 0x1605;
        const Int32 COM_CMD_ZWIR_MODULE_INCLUSION_STATUS = 0x1606;
        const Int32 COM_CMD_ZWIR_GATEWAY_SCAN = 0x1607;
        const Int32 COM_CMD_ZWIR_GATEWAY_REPORT = 0x1608;
        const Int32 COM_CMD_ZWIR_MODULE_SCAN = 0x1609;
        const Int32 COM_CMD_ZWIR_MODULE_REPORT = 0x160A;
        const Int32 COM_CMD_ZWIR_SEND = 0x160B;
        const Int32 COM_CMD_ZWIR_RECEIVE = 0x160C;
        const Int32 COM_CMD_ZWIR_MODULE_INCLUSION_USB = 0x160D;
        const Int32 COM_CMD_ZWIR_MODULE_SCAN_USB = 0x160E;


        const Int32 COM_CMD_ENOCEAN_INCLUSION = 0x1711;
        const Int32 COM_CMD_ENOCEAN_INCLUSION_STATUS = 0x1712;

        
        /// <summary>
        /// Each bool is set true by the receive handler when its reply arrives. WaitProc sets it
        /// back to false once a wait succeeds, and senders clear it before sending. The byte array
        /// paired with it holds the payload of the last reply, or null after a reset.
        /// </summary>
        private bool iEchoReceived = false;
        private bool iMainEnterBLConfirmed = false;
        private bool iComEnterBLConfirmed = false;
        private bool iFWProgrammingStarted = false;
        private bool iFWBlockProgrammed = false;

        private bool iGetFlashInfoReceived;
        private byte[] iGetFlashInfoData;

        private bool iBlockWriteFinishReceived;
        private byte[] iBlockWriteFinishData;

        private bool iBlockReadFinishReceived;
        private byte[] iBlockReadFinishData;

        private bool iSetNetDeviceReceived;
        private byte[] iSetNetDeviceData;

        private bool iReadRamForIdReceived;
        private byte[] iReadRamForIdData;

        private bool iConnectRequestReceived;
        private byte[] iConnectRequestRandomBytes;

        private bool iConnectAuthKeyReceived;
        private byte[] iConnectAuthKeyResponse;

        private bool iNewConnectionAuthKeyReceived;
        private byte[] iNewConnectionAuthKeyResponse;

        private bool iBrinotiaFileSystemWriteFinishReceived;
        private byte[] iBrinotiaFileSystemWriteFinishResponse;

        private bool iBrinotiaFileSystemBlockReadFinishReceived;
        private byte[] iBrinotiaFileSystemBlockReadFinishData;

        private bool iMainInfoReceived;
        private byte[] iMainInfoBytes;

        private bool iMainNameReceived;
        private byte[] iMainNameBytes;

        private bool iGeoPositionGetReceived;
        private byte[] iGeoPositionGetBytes;

        private bool iGeoPositionSetReceived;
        private byte[] iGeoPositionSetBytes;

        private bool iProjectInfoReceived;
        private byte[] iProjectInfoBytes;

        private bool iRunScriptReceived;
        private byte[] iRunScriptBytes;


        private bool iComInfoReceived;
        private byte[] iComInfoBytes;

        private bool iRouterReceived;
        private byte[] iRouterReceivedBytes;

        private bool iNetworkInterfacesReportReceived;
        private byte[] iNetworkInterfacesReportData;

        private bool iZwirGatewayInclusionStatusReceived;
        private byte[] iZwirGatewayInclusionStatusData;

        private bool iZwirModuleInclusionStatusReceived;
        private byte[] iZwirModuleInclusionStatusData;

        private bool iZwirGatewayReportReceived;
        private byte[] iZwirGatewayReportData;

        private bool iZwirModulesReportReceived;
        private byte[] iZwirModulesReportData;


        private bool iEnOceanInclusionStatusReceived;
        private byte[] iEnOceanInclusionStatusData;

        private bool iGetProtocolsInfoReceived;
        private byte[] iGetProtocolsInfoData;


        private bool iGetGatewaysInfoReceived;
        private byte[] iGetGatewaysInfoData;

        private IPEndPoint myIpEndpoint;

        /// <summary>
        /// Both properties are bound in the constructor to the two SendRequest overloads. Through
        /// delEmpty, other code can reach the no-data overload even though that overload is
        /// private.
        /// </summary>
        public SendRequestDelBytes delBytes { get; }
        public SendRequestDelEmpty delEmpty { get; }

        /// <summary>
        /// Incremented for every queued command and copied into CommandHandler.Id. It is
        /// independent of the CommandQueue key.
        /// </summary>
        private int taskId = 0;

        /// <summary>
        /// Prepares state only, and opens no link. RamQuery receives SendReadRam as its way to ask
        /// for RAM. The thread built here is replaced by a fresh one in Open before anything starts
        /// it.
        /// </summary>
        private ConToPcb()
        {
            ConnectedByType = ConnectedByType.Closed;
            RamQuery = new RamQueryManager(SendReadRam);
            CommandQueue = new ConcurrentDictionary<long, CommandHandler>();
            thread = new Thread(new ThreadStart(this.QueueProcessor));
            this.delBytes = SendRequest;
            this.delEmpty = SendRequest;
        }

        private RamReadSubscriptionManager RamReadManager { get; set; }

        /// <summary>
        /// The one instance, created when the type is first used. Every caller shares its flags,
        /// queue and connection.
        /// </summary>
        public static ConToPcb Singleton
        {
            get
            {
                return fSingleton;
            }
        }

        /// <summary>
        /// Any existing formatter blocks this call, even one whose link is no longer open. Close,
        /// link loss and a failed Open set the formatter back to null, so the call works again
        /// after any of those.
        /// </summary>
        public void OpenByUSB(string deviceName, string baudRate)
        {
            ConnectedByType = ConnectedByType.Closed;
            if (string.IsNullOrEmpty(deviceName))
            {
                throw new ArgumentException(ConToPcb_Res.ArgumentException_DevicenameCannotBeNullOrEmpty);
            }

            if (CommandsFormatter != null)
            {
                throw new Exception("ConnectByUSB: " + ConToPcb_Res.Exception_ConnectionIsAlreadyOpened);
            }

            // Fixes the serial framing at eight data bits, no parity and one stop bit. Only the
            // baud rate and the device name come from the caller.
            PCBConnectionConfig config = new PCBConnectionConfig() {
                { "BaudRate", baudRate},
                { "ByteSize", "Eight"},
                { "Parity", "None"},
                { "StopBits", "One"},
                { "DeviceName", deviceName},
                { "PortName", "COM3"}
            };


            this.CreateFormatter(ConnectionTypes.CP210x_USB, config);
            this.RamReadManager = new RamReadSubscriptionManager();
            Log.Info("Opening connection by USB");
            Open(ConnectedByType.USB);
        }

        /// <summary>
        /// The endpoint is stored before the null check, so a null argument still overwrites the
        /// stored endpoint before the exception is thrown.
        /// </summary>
        public void OpenByIP(IPEndPoint ipEndPoint)
        {
            myIpEndpoint = ipEndPoint;
            ConnectedByType = ConnectedByType.Closed;
            if (ipEndPoint == null)
            {
                throw new ArgumentException(ConToPcb_Res.ArgumentException_IpEndPointCannotBeNull);
            }

            // Only an open link blocks here. A leftover formatter whose connection has closed is
            // simply replaced by CreateFormatter.
            if (CommandsFormatter != null && CommandsFormatter.PCBConnection.Opened)
            {
                throw new Exception("ConnectByIP: " + ConToPcb_Res.Exception_ConnectionIsAlreadyOpened);
            }

            PCBConnectionConfig config = new PCBConnectionConfig()
            {
                { "Port", ipEndPoint.Port.ToString()},
                { "IP", ipEndPoint.Address.ToString()}
            };

            this.CreateFormatter(ConnectionTypes.Tcp, config);
            // Each open creates the subscription manager that SendReadRamForId depends on.
            this.RamReadManager = new RamReadSubscriptionManager();
            Log.Info("Opening connection by IP");
            this.Open(ConnectedByType.LAN);
        }

        /// <summary>
        /// Holds the address of the last WebSocket open attempt. It is set before validation.
        /// </summary>
        string _webSocketAddress;
        public void OpenByWebSocket(string address, string adminPassword, string userEmail, string serverUID, string serverFriendlyName)
        {
            // Drops a formatter whose link is closed, so only a live connection makes the
            // already-opened check below throw.
            if (!IsOpened) CommandsFormatter = null;

            _webSocketAddress = address;
            ConnectedByType = ConnectedByType.Closed;
            if (_webSocketAddress == null)
            {
                throw new ArgumentException(ConToPcb_Res.ArgumentException_IpEndPointCannotBeNull);
            }

            if (CommandsFormatter != null)
            {
                throw new Exception("ConnectByIP: " + ConToPcb_Res.Exception_ConnectionIsAlreadyOpened);
            }

            PCBConnectionConfig config = new PCBConnectionConfig()
            {
                { "Address", _webSocketAddress},
                { "UserEmail", userEmail},
                { "AdminPassword", adminPassword},
                { "uniqueId", serverUID},
                { "ServerFriendlyName", serverFriendlyName }
            };

            this.CreateFormatter(ConnectionTypes.WebSocket, config);
            this.RamReadManager = new RamReadSubscriptionManager();
            Log.Info("Opening connection by WebSocket");
            this.Open(ConnectedByType.WebSocket);
        }

        /// <summary>
        /// Stops RAM polling first, then closes and forgets the formatter, which ends
        /// QueueProcessor's loop. ConnectionClosed is raised later on the GUI thread, and only if a
        /// dispatcher was attached. Calling this with no link open is harmless, because every step
        /// checks for null.
        /// </summary>
        public void Close()
        {
            Log.Info("Closing connnection");
            this.RamQuery.StopRamQuerying();
            this.ConnectedByType = ConnectedByType.Closed;
            if (this.CommandsFormatter != null)
            {
                this.CommandsFormatter.PCBConnection.Close();
            }

            this.CommandsFormatter = null;
            if (this.GUIDispatcher != null)
            {
                this.GUIDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(this.OnConnectionClosed));
            }
        }

        /// <summary>
        /// Keyed by the tick count at queue time and shared by the queue thread and the receive
        /// thread. Although the dictionary is concurrent, both threads also lock it, so that one
        /// thread's scan-then-remove is never interleaved with the other's.
        /// </summary>
        public ConcurrentDictionary<long, CommandHandler> CommandQueue { get; set; }

        /// <summary>
        /// Processes command queue
        /// 1) Discards commands with timeouts
        /// </summary>
        private void QueueProcessor()
        {
            // The loop lives only as long as IsOpened stays true. After Close or link loss it
            // ends, and the next Open starts a new thread, which picks up any commands still left
            // in the queue.
            while (IsOpened)
            {
                long discardTask = 0;
                lock (this.CommandQueue)
                {
                    try
                    {
                        //check if there is new messages
                        if (!this.CommandQueue.IsEmpty)
                        {
                            foreach (KeyValuePair<long, CommandHandler> messages in this.CommandQueue)
                            {
                                CommandHandler handler = messages.Value;
                                //if not sent
                                if (!handler.Sent)
                                {
                                    //send command
                                    handler.Sent = true;
                                    // The send time is taken in ticks, the same unit as
                                    // DateTime.Now.Ticks used in the timeout check below. Elapsed
                                    // time is therefore a plain subtraction turned into a
                                    // TimeSpan.
                                    handler.SentTick = DateTime.Now.Ticks;
                                    if(handler.OutData == null){
                                        // MyEvent.ToString() serves only as the method name in the
                                        // log lines. The handler's OutData decides which
                                        // SendRequest overload is used.
                                        this.SendRequest(handler.MyEvent.ToString(), handler.Destination, handler.Command);
                                    } else {
                                        this.SendRequest(handler.MyEvent.ToString(), handler.Destination, handler.Command, handler.OutData);
                                    }
                                }
                                else
                                {
                                    //else check timeout
                                    TimeSpan lifespan = TimeSpan.FromTicks(DateTime.Now.Ticks - handler.SentTick);
                                    //if command failed, discard command
                                    if (lifespan > handler.Timeout)
                                    {
                                        Debug.WriteLine($"DEQUEING elapsed={lifespan}, configured={handler.Timeout}");
                                        // Only one key is remembered per pass, the last timed-out
                                        // command the loop reaches. Any other expired commands are
                                        // removed on later passes, one per pass.
                                        discardTask = messages.Key;
                                    }
                                }
                            }
                        }

                        //if discarding task are scheduled, remove it & notify fail
                        if (discardTask > 0)
                        {
                            CommandHandler discardHandler = new CommandHandler();
                            // TryRemove overwrites discardHandler. If the reply handler already
                            // removed the entry, discardHandler comes back null and no timeout is
                            // reported.
                            this.CommandQueue.TryRemove(discardTask, out discardHandler);
                            if (discardHandler != null)
                                discardHandler.NotifyTimeout(this.GUIDispatcher);
                        }
                    }
                    catch (Exception exc)
                    {
                        Log.Error("Error in queue thread.", exc);
                    }
                }

                // The pause is taken outside the lock, so replies are matched in between passes.
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// The three shorter overloads fill in a false break flag and a discarded data buffer, then
        /// delegate to the full overload.
        /// </summary>
        public bool WaitForEvent(RecCommandsEvents commandEvent, TimeSpan timeout)
        {
            bool refFalse = false;
            return this.WaitForEvent(commandEvent, timeout, ref refFalse);
        }

        public bool WaitForEvent(RecCommandsEvents commandEvent, TimeSpan timeout, out byte[] dataReceived)
        {
            bool refFalse = false;
            return this.WaitForEvent(commandEvent, timeout, out dataReceived, ref refFalse);
        }

        public bool WaitForEvent(RecCommandsEvents commandEvent, TimeSpan timeout, ref bool doBreak)
        {
            byte[] dataReceived;
            return this.WaitForEvent(commandEvent, timeout, out dataReceived, ref doBreak);
        }

        /// <summary>
        /// Maps each event to its received flag, and for most events also to its reply buffer, then
        /// blocks the calling thread until the reply arrives, the timeout passes, the link closes
        /// or doBreak turns true. A success consumes the flag, so a second wait needs a new reply.
        /// Events without a mapping return false at once.
        /// </summary>
        public bool WaitForEvent(RecCommandsEvents commandEvent, TimeSpan timeout, out byte[] dataReceived, ref bool doBreak)
        {
            dataReceived = null;
            switch (commandEvent)
            {
                case RecCommandsEvents.MainEnteredBootloader:
                    // The bootloader and firmware events carry no payload, so dataReceived stays
                    // null even when the wait succeeds.
                    return WaitProc(ref this.iMainEnterBLConfirmed, timeout.TotalMilliseconds, ref doBreak);
                case RecCommandsEvents.ComEnteredBootloader:
                    return WaitProc(ref this.iComEnterBLConfirmed, timeout.TotalMilliseconds, ref doBreak);
                case RecCommandsEvents.FirmwareBlockProgrammed:
                    return WaitProc(ref this.iFWBlockProgrammed, timeout.TotalMilliseconds, ref doBreak);
                case RecCommandsEvents.FirmwareProgrammingStarted:
                    return WaitProc(ref this.iFWProgrammingStarted, timeout.TotalMilliseconds, ref doBreak);
                case RecCommandsEvents.MainInfo:
                    return WaitForResponseWithData(ref this.iMainInfoReceived, ref this.iMainInfoBytes, timeout.TotalMilliseconds, out dataReceived, ref doBreak);
                case RecCommandsEvents.MainName:
                    return WaitForResponseWithData(ref this.iMainNameReceived, ref this.iMainNameBytes, timeout.TotalMilliseconds, out dataReceived, ref doBreak);
                case RecCommandsEvents.GeoPositionGet:
                    return WaitForResponseWithData(ref this.iGeoPositionGetReceived, ref this.iGeoPositionGetBytes, timeout.TotalMilliseconds, out dataReceived, ref doBreak);
                case RecCommandsEvents.GeoPositionSet:
                    return WaitForResponseWithData(ref this.iGeoPositionSetReceived, ref this.iGeoPositionSetBytes, timeout.TotalMilliseconds, out dataReceived, ref doBreak);
                case RecCommandsEvents.ProjectInfo:
                    return WaitForResponseWithData(ref this.iProjectInfoReceived, ref this.iProjectInfoBytes, timeout.TotalMilliseconds, out dataReceived, ref doBreak);
                case RecCommandsEvents.RunScript:
                    return WaitForResponseWithData(ref this.iRunScriptReceived, ref this.iRunScriptBytes, timeout.TotalMilliseconds, out dataReceived, ref doBreak);
                case RecCommandsEvents.ConnectRequest:
                    return WaitForResponseWithData(ref this.iConnectRequestReceived, ref this.iConnectRequestRandomBytes, timeout.TotalMilliseconds, out dataReceived, ref doBreak);
                case RecCommandsEvents.ConnectAuthKey:
                    return WaitForResponseWithData(ref this.iConnectAuthKeyReceived, ref this.iConnectAuthKeyResponse, timeout.TotalMilliseconds, out dataReceived, ref doBreak);
                case RecCommandsEvents.ChangeConnectionAuthKeyRet:
                    return WaitForResponseWithData(ref this.iNewConnectionAuthKeyReceived, ref this.iNewConnectionAuthKeyResponse, timeout.TotalMilliseconds, out dataReceived, ref doBreak);
                case RecCommandsEvents.GetFlashInfo:
                    return WaitForResponseWithData(ref this.iGetFlashInfoReceived, ref this.iGetFlashInfoData, timeout.TotalMilliseconds, out dataReceived, ref doBreak);
                case RecCommandsEvents.BlockWriteFinish:
                    return WaitForResponseWithData(ref this.iBlockWriteFinishReceived, ref this.iBlockWriteFinishData, timeout.TotalMilliseconds, out dataReceived, ref doBreak);
                case RecCommandsEvents.BrinotiaFileSystemBlockWriteFinish:
                    return WaitForResponseWithData(ref this.iBrinotiaFileSystemWriteFinishReceived, ref this.iBrinotiaFileSystemWriteFinishResponse, timeout.TotalMilliseconds, out dataReceived, ref doBreak);
                case RecCommandsEvents.BlockReadFinish:
                    return WaitForResponseWithData(ref this.iBlockReadFinishReceived, ref this.iBlockReadFinishData, timeout.TotalMilliseconds, out dataReceived, ref doBreak);
                case RecCommandsEvents.BrinotiaFileSystemBlockReadFinish:
                    return WaitForResponseWithData(ref this.iBrinotiaFileSystemBlockReadFinishReceived, ref this.iBrinotiaFileSystemBlockReadFinishData, timeout.TotalMilliseconds, out dataReceived, ref doBreak);
                case RecCommandsEvents.SetNetDevice:
                    return WaitForResponseWithData(ref this.iSetNetDeviceReceived, ref this.iSetNetDeviceData, timeout.TotalMilliseconds, out dataReceived, ref doBreak);
                case RecCommandsEvents.RamForIdRead:
                    return WaitForResponseWithData(ref this.iReadRamForIdReceived, ref this.iReadRamForIdData, timeout.TotalMilliseconds, out dataReceived, ref doBreak);
                case RecCommandsEvents.GetComInfo:
                    return WaitForResponseWithData(ref this.iComInfoReceived, ref this.iComInfoBytes, timeout.TotalMilliseconds, out dataReceived, ref doBreak);
                case RecCommandsEvents.GetRouterInfo:
                    return WaitForResponseWithData(ref this.iRouterReceived, ref this.iRouterReceivedBytes, timeout.TotalMilliseconds, out dataReceived, ref doBreak);
                case RecCommandsEvents.NetworkInterfacesReport:
                    return WaitForResponseWithData(ref this.iNetworkInterfacesReportReceived, ref this.iNetworkInterfacesReportData, timeout.TotalMilliseconds, out dataReceived, ref doBreak);
                case RecCommandsEvents.ZwirGatewayInclusionStatus:
                    return WaitForResponseWithData(ref this.iZwirGatewayInclusionStatusReceived, ref this.iZwirGatewayInclusionStatusData, timeout.TotalMilliseconds, out dataReceived, ref doBreak);
                case RecCommandsEvents.ZwirModuleInclusionStatus:
                    return WaitForResponseWithData(ref this.iZwirModuleInclusionStatusReceived, ref this.iZwirModuleInclusionStatusData, timeout.TotalMilliseconds, out dataReceived, ref doBreak);
                case RecCommandsEvents.ZwirGatewayReport:
                    return WaitForResponseWithData(ref this.iZwirGatewayReportReceived, ref this.iZwirGatewayReportData, timeout.TotalMilliseconds, out dataReceived, ref doBreak);
                case RecCommandsEvents.ZwirModulesReport:
                    return WaitForResponseWithData(ref this.iZwirModulesReportReceived, ref this.iZwirModulesReportData, timeout.TotalMilliseconds, out dataReceived, ref doBreak);
                case RecCommandsEvents.EnOceanInclusionStatus:
                    return WaitForResponseWithData(ref this.iEnOceanInclusionStatusReceived, ref this.iEnOceanInclusionStatusData, timeout.TotalMilliseconds, out dataReceived, ref doBreak);
                case RecCommandsEvents.GetProtocolsInfo:
                    return WaitForResponseWithData(ref this.iGetProtocolsInfoReceived, ref this.iGetProtocolsInfoData, timeout.TotalMilliseconds, out dataReceived, ref doBreak);
                case RecCommandsEvents.GetGatewaysInfo:
                    return WaitForResponseWithData(ref this.iGetGatewaysInfoReceived, ref this.iGetGatewaysInfoData, timeout.TotalMilliseconds, out dataReceived, ref doBreak);
                default:
                    break;
            }
            return false;
        }

        /// <summary>
        /// Must be called before any Open method, because Open throws without a dispatcher. All
        /// events and queued callbacks are delivered through this dispatcher.
        /// </summary>
        public void AttachGUIDispatcher(Dispatcher guiDispatcher)
        {
            if (guiDispatcher == null)
            {
                throw new ArgumentNullException("guiDispatcher");
            }

            this.GUIDispatcher = guiDispatcher;
        }

        /// <summary>
        /// Provides information whether a connection is opened or not
        /// </summary>
        public bool IsOpened
        {
            get
            {
                return CommandsFormatter != null && CommandsFormatter.PCBConnection.Opened;
            }
        }

        /// <summary>
        /// Set to Closed at the start of every Open attempt and by Close. It takes the real type
        /// only after Open succeeds. Link loss does not change it.
        /// </summary>
        public ConnectedByType ConnectedByType { get; private set; }

        /// <summary>
        /// Created once in the constructor and kept across connections. Every incoming command is
        /// passed to it first, and Close and link loss stop its polling.
        /// </summary>
        public RamQueryManager RamQuery { get; private set; }

        /// <summary>
        /// Yields the connection description only for Tcp and TcpOverSSH links, and an empty string
        /// for every other case. With no link, reaching through the null formatter throws, and the
        /// empty catch turns that into the empty result too.
        /// </summary>
        public string ConnectionAddressForMobilePanel()
        {
            try {
                ConnectionTypes? conType = this.CommandsFormatter.PCBConnection.ConnectionType();
                string conDesc = this.CommandsFormatter.PCBConnection.ConnectionDescription();
                if(conType.HasValue && (conType.Value == ConnectionTypes.Tcp || conType.Value == ConnectionTypes.TcpOverSSH))
                    return conDesc;
            } catch { }
            return "";
        }

        /// <summary>
        /// The viewer's command line for the board's mobile panel: MobilePanel, the LAN address, the
        /// culture name and the password, each quoted so that an empty one keeps its place. Null
        /// when the link is not a LAN link.
        /// </summary>
        public string MobilePanelViewerArguments(string cultureName, string password)
        {
            string address = ConnectionAddressForMobilePanel();
            if (String.IsNullOrEmpty(address))
                return null;
            // A link described as D, culture en-US and a null password give "MobilePanel" "D"
            // "en-US" "", where the null password becomes an empty quoted argument.
            return String.Join(" ", new[] { "MobilePanel", address, cultureName ?? "", password ?? "" }.Select(a => "\"" + a + "\""));
        }

        /// <summary>
        /// Provides information about current connection
        /// </summary>
        public string ConnectionDescription
        {
            // For a Tcp link described as D the text is the ConStatus_TCP label followed by "
            // (D)". A null description leaves the bare label, and a link whose type cannot be read
            // shows ConStatus_Unknown without any description.
            get
            {
                if (this.IsOpened)
                {
                    ConnectionTypes? conType = this.CommandsFormatter.PCBConnection.ConnectionType();
                    string conDesc = this.CommandsFormatter.PCBConnection.ConnectionDescription();

                    if (!conType.HasValue)
                    {
                        return ConToPcb_Res.ConStatus_Unknown;
                    }

                    if (conDesc != null)
                    {
                        conDesc = " (" + conDesc + ")";
                    }
                    else
                    {
                        conDesc = "";
                    }

                    switch (conType.Value)
                    {
                        case ConnectionTypes.Emulation:
                            return ConToPcb_Res.ConStatus_Emulation + conDesc;
                        case ConnectionTypes.SerialPort:
                            return ConToPcb_Res.ConStatus_SerialPort + conDesc;
                        case ConnectionTypes.CP210x_USB:
                            return ConToPcb_Res.ConStatus_USB + conDesc;
                        case ConnectionTypes.Tcp:
                            return ConToPcb_Res.ConStatus_TCP + conDesc;
                        case ConnectionTypes.TcpOverSSH:
                            return ConToPcb_Res.ConStatus_TCP_SSH + conDesc;
                        case ConnectionTypes.WebSocket:
                            return ConToPcb_Res.ConStatus_WebSocket + conDesc;

                        default:
                            return ConToPcb_Res.ConStatus_Unknown + conDesc;
                    }
                }

                return ConToPcb_Res.ConStatus_None;
            }
        }

        /// <summary>
        /// Needs both the dispatcher and a formatter prepared by CreateFormatter. Open does not
        /// raise ConnectionOpened; callers do that through FireConnectionOpened.
        /// </summary>
        private void Open(ConnectedByType conByType)
        {
            if (this.GUIDispatcher == null)
            {
                throw new Exception(ConToPcb_Res.Exception_GUIDispatcherIsNotSetPleaseMakeSureThatAttachGUIDispatcherMethodWasCalled);
            }

            if (this.CommandsFormatter == null)
            {
                throw new Exception(ConToPcb_Res.Exception_FormaterIsNull);
            }

            try
            {
                this.CommandsFormatter.PCBConnection.Open();
            }
            catch
            {
                //Check open because in case when we are trying to connect sucessfully we cannot set CommandsFormatter to null
                //becuse currently opened connection would be lost. No matter if even exception had been thrown.
                if (this.CommandsFormatter.PCBConnection.Opened)
                    this.CommandsFormatter.PCBConnection.Close();
                // Nulling the formatter on failure means the next Open method is not blocked by
                // the already-opened checks. The original exception is rethrown.
                this.CommandsFormatter = null;
                throw;
            }
            // The type is recorded and the queue thread started only after the connection opened,
            // so the thread's IsOpened loop condition is already true when the thread starts.
            this.ConnectedByType = conByType;
            this.thread = new Thread(this.QueueProcessor);
            thread.Start();
        }

        /// <summary>
        /// WebSocket links use their own formatter, and every other type uses ExtendedAddressing_16BitsCount.
        /// Both events are hooked here, so each new formatter reports replies and link loss to this
        /// instance.
        /// </summary>
        private void CreateFormatter(ConnectionTypes conType, PCBConnectionConfig conConfig)
        {
            // The factory picks the transport from conType and the settings dictionary, and the
            // formatter then frames commands over that transport.
            IByteSenderReceiver connection = ConnectionFactory.CreateConnection(conType, conConfig);

            if (conType==ConnectionTypes.WebSocket)
                this.CommandsFormatter = DefaultPCBCommandsFormatterFactory.CreateDefaultPCBCommandsFormatter(DefaultPCBCommandsFormatters.WebSockets, connection);
            else
                this.CommandsFormatter = DefaultPCBCommandsFormatterFactory.CreateDefaultPCBCommandsFormatter(DefaultPCBCommandsFormatters.ExtendedAddressing_16BitsCount, connection);

            this.CommandsFormatter.CommandReceived += this.CommandsFormatter_CommandReceived;
            this.CommandsFormatter.PCBConnection.ConnectionLost += this.PCBConnection_ConnectionLost;
        }

        /// <summary>
        /// Polls every 10 ms. A 500 ms timeout therefore means about 50 checks.
        /// Environment.TickCount differences stay correct across the counter's wrap because the
        /// subtraction is done in int. doBreak is passed by reference, so another thread changing
        /// the caller's variable ends the wait on the next check.
        /// </summary>
        private bool WaitProc(ref bool waitVar, double milliseconds, ref bool doBreak)
        {
            int start = Environment.TickCount;
            while (!waitVar)
            {
                if ((Environment.TickCount - start) > milliseconds)
                {
                    return false;
                }

                if (!this.IsOpened)
                {
                    return false;
                }

                if (doBreak)
                {
                    return false;
                }

                Thread.Sleep(10);
            }

            // Consuming the flag here means a reply can satisfy only one waiter. A stale true
            // cannot make the next wait return early.
            waitVar = false;
            return true;
        }

        private bool WaitForResponseWithData(ref bool waitVariable, ref byte[] responseArray, double timeout, out byte[] dataReceived, ref bool doBreak)
        {
            dataReceived = null;
            bool result = WaitProc(ref waitVariable, timeout, ref doBreak);
            // The reply array is read only when a reply came, so a failed wait hands back null
            // and never the bytes of an earlier reply.
            if (result && responseArray != null && responseArray.Length != 0)
            {
                // The caller gets its own copy, so a later reply that replaces the stored array
                // does not change data already handed out. A reply with no payload gives true with
                // null data.
                dataReceived = new byte[responseArray.Length];
                Array.Copy(responseArray, dataReceived, dataReceived.Length);
            }

            return result;
        }

        /// <summary>
        /// Clearing the flag and buffer before sending means WaitForEvent will wait for this
        /// request's reply and not accept one left over from before. With no open link nothing is
        /// cleared or sent; the failure is only logged.
        /// </summary>
        private void SendRequestWithWaitVariableReset(string methodName, ref bool waitVariable, ref byte[] responseArray, int destination, int command, byte[] data)
        {
            if (!this.IsOpened)
            {
                string msg = methodName + ":" + ConToPcb_Res.Exception_ConnectionIsNotOpened;

                Trace.Write(msg);
                Log.Error(msg);
            }
            else
            {
                waitVariable = false;
                responseArray = null;
                try
                {
                    // Null and empty payloads both use the no-data overload, so the device never
                    // sees a zero-length data frame from this path.
                    if (data != null && data.Length != 0)
                        this.CommandsFormatter.Send(destination, command, data, data.Length);
                    else
                        this.CommandsFormatter.Send(destination, command);
                }
                catch (Exception e)
                {
                    Debug.WriteLine(e.Message);
                    // Any send failure is handled as a lost link, which closes the connection and
                    // raises ConnectionLost on the GUI thread.
                    this.PCBConnection_ConnectionLost();
                }
            }
        }

        /// <summary>
        /// Public data overload, also reachable through delBytes. A send failure is treated as link
        /// loss, just as in the no-data overload below.
        /// </summary>
        public void SendRequest(string methodName, int destination, int command, byte[] data)
        {
            Debug.WriteLine($"SEND with data {methodName} command: {command}");
            Log.Info($"SEND with data {methodName} command: {command}");
            if (!this.IsOpened)
            {
                string msg = methodName + ":" + ConToPcb_Res.Exception_ConnectionIsNotOpened;

                Trace.Write(msg);
                Log.Error(msg);
            }
            else
            {
                try
                {
                    this.CommandsFormatter.Send(destination, command, data, data.Length);
                }
                catch (Exception e)
                {
                    Log.Error(e);
                    this.PCBConnection_ConnectionLost();
                }
            }
        }

        /// <summary>
        /// Sends a bare command with no payload. It is used by direct callers, by the queue thread
        /// and through delEmpty.
        /// </summary>
        private void SendRequest(string methodName, int destination, int command)
        {
            Debug.WriteLine($"SEND no data {methodName} command: {command}");
            Log.Info($"SEND no data {methodName} command: {command}");
            if (!this.IsOpened)
            {
                string msg = methodName + ":" + ConToPcb_Res.Exception_ConnectionIsNotOpened;

                Trace.Write(msg);
                Log.Error(msg);
            }
            else
            {
                try
                {
                    this.CommandsFormatter.Send(destination, command);
                }
                catch (Exception)
                {

                    this.PCBConnection_ConnectionLost();
                }
            }
        }

        /// <summary>
        /// Copies exactly count bytes, so trailing bytes in data beyond count are ignored. With a
        /// count of zero the previous buffer is left as it was. The flag is set last, so a waiter
        /// that sees it find the buffer already filled.
        /// </summary>
        private void ProcessReceivedCommandDataForWaitEvents(int count, byte[] data, ref bool waitVariable, ref byte[] responseArray)
        {
            if (count > 0)
            {
                responseArray = new byte[count];
                Array.Copy(data, responseArray, count);
            }

            waitVariable = true;
        }

        #region GUI communication

        /// <summary>
        /// Null whenever there is no link. Set by CreateFormatter, and cleared by Close, by link
        /// loss and by a failed Open.
        /// </summary>
        private IDefaultPCBCommandsFormatter CommandsFormatter { get; set; }

        /// <summary>
        /// Every event and queued callback is posted here with BeginInvoke. Handlers therefore run
        /// later on the GUI thread and never on the receive or queue thread.
        /// </summary>
        private Dispatcher GUIDispatcher { get; set; }

        #endregion


        public bool IsAuthenticated { get; internal set; }
        /// <summary>
        /// Only queues the command. The QueueProcessor thread sends it on its next pass, about
        /// every 50 ms while a link is open. A command queued while closed stays queued until a
        /// later Open starts the thread again.
        /// </summary>
        public void SendCommand(CommandHandler Callback)
        {
            Callback.Id = taskId++;
            // The key is the current tick count, or the next free one when a command queued in
            // the same tick holds it. ProcessCommandQueue and the timeout pass treat a key of 0
            // as empty.
            long key = DateTime.Now.Ticks;
            while (!this.CommandQueue.TryAdd(key, Callback))
                key++;
        }
        /// <summary>
        /// Requests main info from the device
        /// </summary>
        /// <param name="callback">Function to be called back with result</param>
        public void SendMainInfo(CommandHandler callback)
        {
            // The queued requests all follow this pattern: set the destination and command, then
            // queue. Matching a reply to the handler is left to CommandHandler.CheckIfNotify.
            callback.Destination = MAIN;
            callback.Command = MAIN_CMD_MAIN_INFO;
            this.SendCommand(callback);
        }

        public void SendMainName(CommandHandler callback)
        {
            callback.Id = taskId++;
            callback.Destination = MAIN;
            callback.Command = MAIN_CMD_MAIN_NAME;
            this.SendCommand(callback);
        }

        public void SendGeoPositionGet(CommandHandler callback)
        {
            callback.Id = taskId++;
            callback.Destination = MAIN;
            callback.Command = MAIN_CMD_MAIN_GEOPOSITION_GET;
            this.SendCommand(callback);
        }

        public void SendGeoPositionSet(CommandHandler callback)
        {
            callback.Id = taskId++;
            callback.Destination = MAIN;
            callback.Command = MAIN_CMD_MAIN_GEOPOSITION_SET;
            this.SendCommand(callback);
        }

        /// <summary>
        /// Request project info from the device
        /// </summary>
        /// <param name="callback">Function to be called back with result</param>
        public void SendProjectInfo(CommandHandler callback)
        {
            callback.Id = taskId++;
            callback.Destination = MAIN;
            callback.Command = MAIN_CMD_PROJECT_INFO;
            this.SendCommand(callback);
        }

        /// <summary>
        /// Request com module info from the device.
        /// </summary>
        /// <param name="callback">Function to be called back with result</param>
        public void SendGetComVersion(CommandHandler callback)
        {
            callback.Id = taskId++;
            callback.Destination = COM;
            callback.Command = COM_CMD_VERSION;
            this.SendCommand(callback);
        }

        /// <summary>
        /// Uses the same command code as SendGetComVersion but addresses ROUTER. The receive
        /// handler stores the two replies apart by sender.
        /// </summary>
        public void SendGetRouterVersion(CommandHandler callback)
        {
            callback.Id = taskId++;
            callback.Destination = ROUTER;
            callback.Command = COM_CMD_VERSION;
            this.SendCommand(callback);
        }

        /// <summary>
        /// Send connect request to device. It cause change unauthorized mode to waiting for authorized message.
        /// </summary>
        /// <param name="callback">Function to be called back with result</param>
        public void SendConnectRequest(CommandHandler callback)
        {
            callback.Id = taskId++;
            callback.Destination = MAIN;
            callback.Command = MAIN_CMD_CONNECT_REQUEST;
            this.SendCommand(callback);
        }

        /// <summary>
        /// Send connect authorization key to device
        /// </summary>
        /// <param name="callback">Function to be called back with result</param>
        public void SendConnectAuthKey(CommandHandler callback)
        {
            callback.Id = taskId++;
            callback.Destination = MAIN;
            callback.Command = MAIN_CMD_CONNECT_AUTH_KEY;
            this.SendCommand(callback);
        }

        public void SendNewConnectionAuthorizationKey(CommandHandler callback)
        {
            callback.Id = taskId++;
            callback.Destination = MAIN;
            callback.Command = MAIN_CMD_SET_PASSWORD;
            this.SendCommand(callback);
        }

        /// <summary>
        /// Request info about flash content.
        /// </summary>
        /// <param name="callback">Function to be called back with result as an array of bytes.</param>
        public void SendGetFlashInfo(CommandHandler callback)
        {
            callback.Id = taskId++;
            callback.Destination = MAIN;
            callback.Command = GET_FLASH_INFO;
            this.SendCommand(callback);
        }

        /// <summary>
        /// Programming flash memory of main processor.
        /// </summary>
        /// <param name="callback">Function to be called back with result</param>
        public void SendWriteProgramData(CommandHandler callback)
        {
            callback.Id = taskId++;
            callback.Destination = MAIN;
            callback.Command = MAIN_CMD_WRITE_PROGRAM_DATA;
            this.SendCommand(callback);
        }

        /// <summary>
        /// Writes a file to BrinotiaFileSystem - actual formatting is hidden from this module.
        /// </summary>
        /// <param name="fileName">Requested file name
        /// </param>
        /// <param name="fileOffset">Absolute offset to write.</param>
        /// <param name="mode">Mode byte of the header</param>
        /// <param name="data">data to write</param>
        public void SendWriteFileToBrinotiaFileSystem(string fileName, int fileOffset, byte mode, byte[] data)
        {
            // Rejects null names and names longer than four characters. Length counts characters,
            // not bytes, so a short name can still fail the header size check later on.
            if (this.ViolatesBrinotiaFileSystemFileNameSpecification(fileName))
            {
                throw new ArgumentException("fileName is not valid 4 byte string.");
            }

            // The frame is the header followed directly by the payload. The header's count field
            // carries data.Length.
            byte[] writeBuffer = this.PrepareBrinotiaFileSystemWriteBuffer(fileName, fileOffset, mode, data);
            this.SendRequestWithWaitVariableReset("SendWriteFileToBrinotiaFileSystem", ref this.iBrinotiaFileSystemWriteFinishReceived, ref this.iBrinotiaFileSystemWriteFinishResponse, MAIN, MAIN_CMD_WRITE_FS_FILE, writeBuffer);
        }

        /// <summary>
        /// Reads a file from BrinotiaFileSystem - actual formatting is hidden from this module.
        /// </summary>
        /// <param name="fileName">Requested file name</param>
        /// <param name="fileOffset">Absolute offset to read from.</param>
        /// <param name="countToRead">Requested data length</param>
        public void SendReadFileFromBrinotiaFileSystem(string fileName, int fileOffset, int countToRead)
        {
            if (this.ViolatesBrinotiaFileSystemFileNameSpecification(fileName))
            {
                throw new ArgumentException("fileName is not valid 4 byte string.");
            }

            // A read sends only the header, with mode 0 and the requested length in the count
            // field. The reply fills the block-read pair that WaitForEvent reads for
            // BrinotiaFileSystemBlockReadFinish.
            byte[] readBuffer = this.PrepareBrinotiaFileSystemHeader(fileName, fileOffset, 0, countToRead);
            this.SendRequestWithWaitVariableReset("SendReadFileFromBrinotiaFileSystem", ref this.iBrinotiaFileSystemBlockReadFinishReceived, ref this.iBrinotiaFileSystemBlockReadFinishData, MAIN, MAIN_CMD_READ_FS_FILE, readBuffer);
        }

        /// <summary>
        /// Ask main to save RAM content to backup.
        /// </summary>
        /// <param name="callback">Function to be called back with result</param>
        public void SendSaveRAMbackup(CommandHandler callback)
        {
            // Sent directly, not through CommandQueue. A reply with this command code fills the
            // pair that WaitForEvent reads for BlockReadFinish.
            this.SendRequest("SendSaveRAMbackup", MAIN, MAIN_CMD_SAVE_RAM_BACKUP);
        }

        public void RunScript(byte[] arguments)
        {
            Log.Debug("Params are:");
            // Each argument byte is logged on its own at debug level before the script command is
            // sent.
            foreach(var arg in arguments) { Log.Debug(arg); }
            this.SendRequestWithWaitVariableReset("SendRunScript", ref this.iRunScriptReceived, ref this.iRunScriptBytes, MAIN, MAIN_CMD_RUN_SCRIPT, arguments);
        }

        private bool ViolatesBrinotiaFileSystemFileNameSpecification(string fileName)
        {
            return fileName == null || fileName.Length > 4;
        }

        /// <summary>
        /// Joins the header from PrepareBrinotiaFileSystemHeader and the payload into one array. It
        /// throws when the header size check inside that method fails.
        /// </summary>
        public byte[] PrepareBrinotiaFileSystemWriteBuffer(string fileName, int fileOffset, byte mode, byte[] data)
        {
            byte[] headerData = this.PrepareBrinotiaFileSystemHeader(fileName, fileOffset, mode, data.Length);
            byte[] result = new byte[headerData.Length + data.Length];
            int resultPos = 0;
            for (int i = 0; i < headerData.Length; ++i)
            {
                result[resultPos++] = headerData[i];
            }

            for (int i = 0; i < data.Length; ++i)
            {
                result[resultPos++] = data[i];
            }

            return result;
        }

        /// <summary>
        /// The layout is the UTF-8 name bytes, a four-byte offset, a two-byte count, the mode byte
        /// and a trailing zero. The offset and count use BitConverter, so their byte order is the
        /// host's, low byte first on little-endian machines.
        /// </summary>
        public byte[] PrepareBrinotiaFileSystemHeader(string fileName, int fileOffset, byte mode, int dataCount)
        {
            byte[] nameInBytes = Encoding.UTF8.GetBytes(fileName);
            byte[] offsetInBytes = BitConverter.GetBytes(fileOffset);
            // The count is cut to 16 bits. For example, 70000 is 0x11170, and masking it gives
            // 0x1170, so 4464 is what gets written.
            byte[] countInBytes = BitConverter.GetBytes((short)(dataCount & 0xFFFF));
            byte[] result = new byte[nameInBytes.Length + offsetInBytes.Length + countInBytes.Length + 2];
            int resultPos = 0;
            for (int i = 0; i < nameInBytes.Length; ++i)
            {
                result[resultPos++] = nameInBytes[i];
            }

            for (int i = 0; i < offsetInBytes.Length; ++i)
            {
                result[resultPos++] = offsetInBytes[i];
            }

            for (int i = 0; i < countInBytes.Length; ++i)
            {
                result[resultPos++] = countInBytes[i];
            }

            result[resultPos++] = mode;
            result[resultPos++] = 0;
            // Every field except the name has a fixed size, so the total depends only on the
            // name's UTF-8 byte length. A three-letter ASCII name comes out one byte shorter than
            // a four-letter one, and only one name length can match the configured header size.
            if(result.Length != Utils.Consts.BrinotiaFileSystem_HeaderSize)
            {
                throw new Exception("Prepared HFS header data has inconsistent size.");
            }

            return result;
        }

        /// <summary>
        /// Set new ip address for ethernet card.
        /// </summary>
        /// <param name="data">Network settings to send.</param>
        public void SendSetNetDevice(byte[] data)
        {
            // The reply is stored in the set-net-device pair whatever its sender, since the
            // receive handler checks only the command code for it.
            SendRequestWithWaitVariableReset("SendSetNetDevice", ref this.iSetNetDeviceReceived, ref this.iSetNetDeviceData, COM, COM_CMD_SET_NET_DEVICE, data);
        }

        /// <summary>
        /// Requests a block of RAM from main.
        /// </summary>
        /// <param name="startAddress"></param>
        /// <param name="byteCount"></param>
        /// <param name="masked">Sets the mask flag of the request</param>
        public void SendReadRam(int startAddress, int byteCount, bool masked)
        {
            // Addresses and counts are sent as their low 16 bits, low byte first. Address 0x1234
            // becomes 0x34, 0x12, and a count of 300 becomes 0x2C, 0x01. The fifth byte is 1 when
            // masked and 0 otherwise.
            byte[] buf = new byte[5];
            buf[0] = (byte)(startAddress & 0xff);
            buf[1] = (byte)((startAddress >> 8) & 0xff);
            buf[2] = (byte)(byteCount & 0xff);
            buf[3] = (byte)((byteCount >> 8) & 0xff);
            buf[4] = (masked) ? (byte)1 : (byte)0;
            this.SendRequest("SendReadRam", MAIN, MAIN_CMD_READ_RAM, buf);
        }

        /// <summary>
        /// Subscribes a RAM read from device.
        /// </summary>
        /// <param name="startAddress">Desired start address.</param>
        /// <param name="byteCount">Desired data bytes count.</param>
        /// <param name="timeout"></param>
        /// <param name="callback"></param>
        /// <returns>Always true.</returns>
        public bool SendReadRamForId(int startAddress, int byteCount, TimeSpan timeout, IRamReader callback)
        {
            RamReadSubscription sub = new RamReadSubscription() {
                StartAddress = startAddress,
                ByteCount = byteCount,
                Timeout = timeout,
                Callback = callback
            };
            // Needs the RamReadManager created by an Open method. Before any Open it is still null
            // and this call throws.
            this.RamReadManager.Subscribe(sub);
            return true;
        }

        /// <summary>
        /// Writes ram to main.
        /// </summary>
        /// <param name="startAddress"></param>
        /// <param name="data"></param>
        public void SendWriteRam(int startAddress, byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(ConToPcb_Res.ArgumentNullException_Data);
            }

            if (data.Length == 0)
            {
                throw new ArgumentException(ConToPcb_Res.ArgumentException_DataCannotBeEmpty);
            }

            // The frame is the 16-bit start address, low byte first, followed by the data bytes
            // unchanged.
            byte[] buf = new byte[2 + data.Length];
            buf[0] = (byte)(startAddress & 0xff);
            buf[1] = (byte)((startAddress >> 8) & 0xff);
            for (int i = 0; i < data.Length; i++)
            {
                buf[2 + i] = data[i];
            }

            this.SendRequest("SendWriteRam", MAIN, MAIN_CMD_WRITE_RAM_DATA, buf);
        }

        public void SendWriteRamMultiAddress(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(ConToPcb_Res.ArgumentNullException_Data);
            }

            if (data.Length == 0)
            {
                throw new ArgumentException(ConToPcb_Res.ArgumentException_DataCannotBeEmpty);
            }

            this.SendRequest("SendWriteRamMultiAddress", MAIN, MAIN_CMD_WRITE_RAM_MULTI_ADDRESS, data);
        }

        public void SendSetLocalTime(int year, int month, int day, int hour, int minute)
        {

            // Each field is cut to one byte, except the year, which is split low byte then high
            // byte. A year value of 0x0102 is sent as 0x02, 0x01. The first byte is always 0x1E.
            byte[] buf = new byte[7];
            buf[0] = (byte)0x1E;
            buf[1] = (byte)minute;
            buf[2] = (byte)hour;
            buf[3] = (byte)day;
            buf[4] = (byte)month;
            buf[5] = (byte)(year & 0xff);
            buf[6] = (byte)((year >> 8) & 0xff);
            this.SendRequest("SendSetLocalTime", MAIN, MAIN_CMD_TIME_SET, buf);

        }

        public void MainToBL()
        {
            // Clearing the confirmation before sending means WaitForEvent(MainEnteredBootloader)
            // returns only after a fresh reply from MAIN.
            this.iMainEnterBLConfirmed = false;
            this.SendRequest("MainToBL", MAIN, CMD_ENTER_BL);
        }

        public void ComToBL()
        {
            this.iComEnterBLConfirmed = false;
            this.SendRequest("ComToBL", COM, CMD_ENTER_BL);
        }

        public void SendFirmwareProgrammingStart(int proc, byte[] data)
        {
            this.iFWProgrammingStarted = false;
            // The start and block senders clear their own flag first, so a firmware loop can
            // alternate between sending a block and waiting for FirmwareBlockProgrammed.
            this.SendRequest("SendFirmwareProgrammingStart", proc, CMD_FLASH_FW_START_PROGRAM, data);
        }

        public void SendFirmwareProgrammingBlock(int proc, byte[] data)
        {
            this.iFWBlockProgrammed = false;
            this.SendRequest("SendFirmwareProgrammingBlock", proc, CMD_FLASH_FW_BLOCK_WRITE, data);
        }

        public void SendFirmwareProgrammingFinish(int proc, byte[] data)
        {
            this.SendRequest("SendFirmwareProgrammingFinish", proc, CMD_FLASH_FW_FINISH_PROGRAM, data);
        }

        public void SendProcReset(int proc)
        {
            this.SendRequest("SendProcReset", proc, CMD_RESET);
        }

        public void SendFlashProgrammingStart()
        {
            this.SendRequest("SendFlashProgrammingStart", MAIN, MAIN_CMD_FLASH_PROGRAMMING_START);
        }

        public void SendFlashProgrammingEnd()
        {
            this.SendRequest("SendFlashProgrammingEnd", MAIN, MAIN_CMD_FLASH_PROGRAMMING_END);
        }


        public void SendNetworkInterfacesQuery()
        {
            // Sends command 0x01 to OTHERS. The report is recognised as command 0x1602 & 0xFF,
            // which is 0x02, from OTHERS.
            this.SendRequestWithWaitVariableReset("SendNetworkInterfacesQuery", ref this.iNetworkInterfacesReportReceived, ref this.iNetworkInterfacesReportData, OTHERS, 0x01, null);
        }

        public void SendZwirGatewayInclusion(byte[] bytes)
        {
            this.SendRequestWithWaitVariableReset("SendZwirGatewayInclusion", ref this.iZwirGatewayInclusionStatusReceived, ref this.iZwirGatewayInclusionStatusData, OTHERS, COM_CMD_ZWIR_GW_INCLUSION & 0xFF, bytes);
        }

        public void SendZwirModuleInclusion(bool usb, byte[] bytes)
        {
            // USB picks 0x160D, sent as 0x0D, and the other choice is 0x1605, sent as 0x05. Both
            // share one status pair, matched at 0x06.
            int cmd = usb ? COM_CMD_ZWIR_MODULE_INCLUSION_USB : COM_CMD_ZWIR_MODULE_INCLUSION;
            this.SendRequestWithWaitVariableReset("SendZwirModuleInclusion", ref this.iZwirModuleInclusionStatusReceived, ref this.iZwirModuleInclusionStatusData, OTHERS, cmd & 0xFF, bytes);
        }

        public void SendScanGateways(byte[] data)
        {
            this.SendRequestWithWaitVariableReset("SendScanGateways", ref this.iZwirGatewayReportReceived, ref this.iZwirGatewayReportData, OTHERS, COM_CMD_ZWIR_GATEWAY_SCAN & 0xFF, data);
        }

        public void SendScanModules(bool usb, byte[] data)
        {
            int cmd = usb ? COM_CMD_ZWIR_MODULE_SCAN_USB : COM_CMD_ZWIR_MODULE_SCAN;
            this.SendRequestWithWaitVariableReset("SendScanModules", ref this.iZwirModulesReportReceived, ref this.iZwirModulesReportData, OTHERS, cmd & 0xFF, data);
        }

        public void SendEnOceanInclusion(byte[] bytes)
        {
            this.SendRequestWithWaitVariableReset("SendEnOceanInclusion", ref this.iEnOceanInclusionStatusReceived, ref this.iEnOceanInclusionStatusData, OTHERS, COM_CMD_ENOCEAN_INCLUSION & 0xFF, bytes);
        }

        public void SendGetProtocolsInfo()
        {
            // The request goes to ROUTER as 0xE5, and the reply is recognised only as 0xE6 coming
            // from ROUTER.
            this.SendRequestWithWaitVariableReset("SendGetProtocolsInfo", ref this.iGetProtocolsInfoReceived, ref this.iGetProtocolsInfoData, ROUTER, GET_PROTOCOLS_INFO, null);
        }

        public void SendGetGatewaysInfo()
        {
            this.SendRequestWithWaitVariableReset("SendGetGatewaysInfo", ref this.iGetGatewaysInfoReceived, ref this.iGetGatewaysInfoData, ROUTER, GET_GATEWAYS_INFO, null);
        }

        /// <summary>
        /// Runs on the formatter's receive thread. The order is RamQuery first, then the command
        /// queue, then the wait flags, then the GUI event. The checks are independent ifs, so one
        /// reply can set several pairs when codes coincide.
        /// </summary>
        private void CommandsFormatter_CommandReceived(int sender, int command, byte[] data, int count)
        {
            try
            {
                RamQuery.ProcessCommand(command, data, count);
                this.ProcessCommandQueue(sender, command, data, count);
                if (command == ECHO)
                {
                    this.iEchoReceived = true;
                }

                // Bootloader confirmations are recorded per sender, so MAIN and COM can be waited
                // on separately.
                if (command == CMD_ENTER_BL)
                {
                    if (sender == MAIN) this.iMainEnterBLConfirmed = true;
                    if (sender == COM) this.iComEnterBLConfirmed = true;
                }

                if (command == CMD_FLASH_FW_BLOCK_WRITE)
                {
                    this.iFWBlockProgrammed = true;
                }

                if (command == CMD_FLASH_FW_START_PROGRAM)
                {
                    this.iFWProgrammingStarted = true;
                }

                // main commands
                if ((sender == MAIN) && (command == MAIN_CMD_CONNECT_REQUEST))
                {
                    this.ProcessReceivedCommandDataForWaitEvents(count, data, ref this.iConnectRequestReceived, ref this.iConnectRequestRandomBytes);
                }

                if ((sender == MAIN) && (command == MAIN_CMD_MAIN_INFO))
                {
                    this.ProcessReceivedCommandDataForWaitEvents(count, data, ref this.iMainInfoReceived, ref this.iMainInfoBytes);
                }

                if ((sender == MAIN) && (command == MAIN_CMD_MAIN_NAME))
                {
                    this.ProcessReceivedCommandDataForWaitEvents(count, data, ref this.iMainNameReceived, ref this.iMainNameBytes);
                }

                if ((sender == MAIN) && (command == MAIN_CMD_MAIN_GEOPOSITION_SET))
                {
                    this.ProcessReceivedCommandDataForWaitEvents(count, data, ref this.iGeoPositionSetReceived, ref this.iGeoPositionSetBytes);
                }

                if ((sender == MAIN) && (command == MAIN_CMD_MAIN_GEOPOSITION_GET))
                {
                    this.ProcessReceivedCommandDataForWaitEvents(count, data, ref this.iGeoPositionGetReceived, ref this.iGeoPositionGetBytes);
                }

                if ((sender == MAIN) && (command == MAIN_CMD_RUN_SCRIPT))
                {
                    this.ProcessReceivedCommandDataForWaitEvents(count, data, ref this.iRunScriptReceived, ref this.iRunScriptBytes);
                }

                if ((sender == MAIN) && (command == MAIN_CMD_PROJECT_INFO))
                {
                    this.ProcessReceivedCommandDataForWaitEvents(count, data, ref this.iProjectInfoReceived, ref this.iProjectInfoBytes);
                }

                if ((sender == MAIN) && (command == MAIN_CMD_CONNECT_AUTH_KEY))
                {
                    this.ProcessReceivedCommandDataForWaitEvents(count, data, ref this.iConnectAuthKeyReceived, ref this.iConnectAuthKeyResponse);
                }

                if ((sender == MAIN) && (command == MAIN_CMD_SET_PASSWORD))
                {
                    this.ProcessReceivedCommandDataForWaitEvents(count, data, ref this.iNewConnectionAuthKeyReceived, ref this.iNewConnectionAuthKeyResponse);
                }

                // From here on the matches check only the command code, so a reply with these
                // codes from any sender fills the pair.
                if (command == GET_FLASH_INFO)
                {
                    this.ProcessReceivedCommandDataForWaitEvents(count, data, ref this.iGetFlashInfoReceived, ref this.iGetFlashInfoData);
                }

                if (command == MAIN_CMM_BLOCK_WRITE_FINISH)
                {
                    this.ProcessReceivedCommandDataForWaitEvents(count, data, ref this.iBlockWriteFinishReceived, ref this.iBlockWriteFinishData);
                }

                if (command == MAIN_CMD_WRITE_FS_FILE)
                {
                    this.ProcessReceivedCommandDataForWaitEvents(count, data, ref this.iBrinotiaFileSystemWriteFinishReceived, ref this.iBrinotiaFileSystemWriteFinishResponse);
                }

                if (command == MAIN_CMD_SAVE_RAM_BACKUP)
                {
                    this.ProcessReceivedCommandDataForWaitEvents(count, data, ref this.iBlockReadFinishReceived, ref this.iBlockReadFinishData);
                }

                if (command == MAIN_CMD_READ_FS_FILE)
                {
                    this.ProcessReceivedCommandDataForWaitEvents(count, data, ref this.iBrinotiaFileSystemBlockReadFinishReceived, ref this.iBrinotiaFileSystemBlockReadFinishData);
                }

                if (command == COM_CMD_SET_NET_DEVICE)
                {
                    this.ProcessReceivedCommandDataForWaitEvents(count, data, ref this.iSetNetDeviceReceived, ref this.iSetNetDeviceData);
                }

                if (command == MAIN_CMD_READ_RAM_FOR_ID)
                {
                    // Raised directly on the receive thread, unlike CommandReceived, which is
                    // posted to the GUI thread. Subscribers must not touch UI objects without
                    // dispatching.
                    if (this.ReadRamForIdEvent != null)
                    {
                        this.ReadRamForIdEvent(count, data);
                    }

                    this.ProcessReceivedCommandDataForWaitEvents(count, data, ref this.iReadRamForIdReceived, ref this.iReadRamForIdData);
                }

                if ((sender == COM) && (command == COM_CMD_VERSION))
                {
                    this.ProcessReceivedCommandDataForWaitEvents(count, data, ref this.iComInfoReceived, ref this.iComInfoBytes);
                }

                if ((sender == ROUTER) && (command == COM_CMD_VERSION))
                {
                    this.ProcessReceivedCommandDataForWaitEvents(count, data, ref this.iRouterReceived, ref this.iRouterReceivedBytes);
                }

                // Replies from OTHERS carry only the low byte of the 16-bit codes, so each code is
                // masked before comparing.
                if ((sender == OTHERS) && (command == (COM_CMD_NETWORK_IPv6_INTERFACE_REPORT & 0xff)))
                {
                    this.ProcessReceivedCommandDataForWaitEvents(count, data, ref this.iNetworkInterfacesReportReceived, ref this.iNetworkInterfacesReportData);
                }

                if ((sender == OTHERS) && (command == (COM_CMD_ZWIR_GW_INCLUSION_STATUS & 0xff)))
                {
                    this.ProcessReceivedCommandDataForWaitEvents(count, data, ref this.iZwirGatewayInclusionStatusReceived, ref this.iZwirGatewayInclusionStatusData);
                }

                if ((sender == OTHERS) && (command == (COM_CMD_ZWIR_MODULE_INCLUSION_STATUS & 0xff)))
                {
                    this.ProcessReceivedCommandDataForWaitEvents(count, data, ref this.iZwirModuleInclusionStatusReceived, ref this.iZwirModuleInclusionStatusData);
                }

                if ((sender == OTHERS) && (command == (COM_CMD_ZWIR_GATEWAY_REPORT & 0xff)))
                {
                    this.ProcessReceivedCommandDataForWaitEvents(count, data, ref this.iZwirGatewayReportReceived, ref this.iZwirGatewayReportData);
                }

                if ((sender == OTHERS) && (command == (COM_CMD_ZWIR_MODULE_REPORT & 0xff)))
                {
                    this.ProcessReceivedCommandDataForWaitEvents(count, data, ref this.iZwirModulesReportReceived, ref this.iZwirModulesReportData);
                }

                if ((sender == OTHERS) && (command == (COM_CMD_ENOCEAN_INCLUSION_STATUS & 0xff)))
                {
                    this.ProcessReceivedCommandDataForWaitEvents(count, data, ref this.iEnOceanInclusionStatusReceived, ref this.iEnOceanInclusionStatusData);
                }

                if ((sender == ROUTER) && (command == GET_PROTOCOLS_INFO_RECEIVED))
                {
                    this.ProcessReceivedCommandDataForWaitEvents(count, data, ref this.iGetProtocolsInfoReceived, ref this.iGetProtocolsInfoData);
                }

                if ((sender == ROUTER) && (command == GET_GATEAYS_INFO_RECEIVED))
                {
                    this.ProcessReceivedCommandDataForWaitEvents(count, data, ref this.iGetGatewaysInfoReceived, ref this.iGetGatewaysInfoData);
                }

                if (this.GUIDispatcher != null)
                {
                    // Every command, whether or not it matched anything above, is also forwarded
                    // to CommandReceived subscribers on the GUI thread.
                    this.GUIDispatcher.BeginInvoke(DispatcherPriority.Normal, new CommandReceivedEventHandler(this.OnCommandReceived), sender, command, data, count);
                }
            }
            catch (Exception e)
            {
                Log.Debug($"Error processing command: {command} : {sender}");
                Log.Debug(e);
                // Any exception while handling a reply, including one thrown by a
                // ReadRamForIdEvent subscriber, closes the link as if it were lost.
                this.PCBConnection_ConnectionLost();
            }
        }

        /// <summary>
        /// Takes the same lock as QueueProcessor, so a reply cannot complete a handler while the
        /// timeout pass is removing it.
        /// </summary>
        private void ProcessCommandQueue(int sender, int command, byte[] data, int count)
        {
            lock (this.CommandQueue)
            {
                try
                {
                    if (!this.CommandQueue.IsEmpty)
                    {
                        long processTask = 0;
                        foreach (KeyValuePair<long, CommandHandler> messages in this.CommandQueue)
                        {
                            CommandHandler handler = messages.Value;
                            // CheckIfNotify decides whether a reply belongs to a handler. Only the
                            // last matching key the loop reaches is removed for each reply.
                            if (handler.CheckIfNotify(sender, command, data, count))
                            {
                                processTask = messages.Key;
                            }
                        }
                        if (processTask > 0)
                        {
                            CommandHandler dequeued = new CommandHandler();
                            this.CommandQueue.TryRemove(processTask, out dequeued);
                            // The callback runs on the GUI thread with true and the handler's
                            // ReceivedData. If GUIDispatcher is null, the exception is caught and
                            // logged, and by then the command has already left the queue.
                            this.GUIDispatcher.BeginInvoke(dequeued.Callback, Tuple.Create(true, dequeued.ReceivedData));
                        }
                    }
                }
                catch (Exception exc)
                {
                    Log.Debug($"Error processing command queue: {command} : {sender}");
                    Log.Debug(exc);
                }
            }
        }
        #region events

        public event ConToPcb.ReadRamForIdEventHandler ReadRamForIdEvent;

        public event EventHandler ConnectionOpened;

        protected void OnConnectionOpened()
        {
            this.ConnectionOpened?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The public way to announce a new link. Subscribers run on the GUI thread, and nothing
        /// happens when no dispatcher is attached.
        /// </summary>
        public void FireConnectionOpened()
        {
            this.GUIDispatcher?.BeginInvoke(DispatcherPriority.Normal, new Action(this.OnConnectionOpened));
        }

        public event EventHandler ConnectionClosed;

        protected void OnConnectionClosed()
        {
            this.ConnectionClosed?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler ConnectionLost;

        protected void OnConnectionLost()
        {
            this.ConnectionLost?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Does the same cleanup as Close, except that ConnectedByType keeps its last value and
        /// ConnectionLost is raised instead of ConnectionClosed. Nulling the formatter makes
        /// IsOpened false, which ends the queue thread and any WaitProc loops.
        /// </summary>
        private void PCBConnection_ConnectionLost()
        {
            this.RamQuery.StopRamQuerying();
            if (this.CommandsFormatter != null)
            {
                this.CommandsFormatter.PCBConnection.Close();
            }

            this.CommandsFormatter = null;
            if (this.GUIDispatcher != null)
            {
                this.GUIDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(this.OnConnectionLost));
            }
        }

        /// <summary>
        /// Raised on the GUI thread for every incoming command, after the internal flags and queue
        /// have been updated.
        /// </summary>
        public event CommandReceivedEventHandler CommandReceived;

        protected void OnCommandReceived(int sender, int command, byte[] data, int count)
        {
            if (this.CommandReceived != null)
            {
                this.CommandReceived(sender, command, data, count);
            }
        }

        #endregion
    }
}
