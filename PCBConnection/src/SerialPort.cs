using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using log4net;
using System.Reflection;
using PCBConnection.Exceptions;

namespace PCBConnection
{
    #region Serial Port Connection

    /// <summary>
    /// A SerialPort object that deals with a Comm Port.
    /// </summary>
    internal class SerialPort : PCBConnectionBase
    {
        private SerialPortConfig iCommCfg;

        private bool iOpened;
        // Comm Handle
        private IntPtr iCommHandle;

        // Asyc Write Shared Varibles
        private WinAPISerialPort.OVERLAPPED iWriteOv;
        private IntPtr iWriteOvMemPtr;
        private ManualResetEvent iWriteEvent;

        // Receive Thread
        private Thread iRecThread;

        /// <summary>
        /// Set by the receive thread when it leaves its loop, so Close knows not to abort a thread
        /// that has already ended.
        /// </summary>
        private bool iAborting;

        /// <summary>
        /// Instantiate a SerialPort object with specified communication properties.
        /// </summary>
        internal SerialPort(SerialPortConfig commCfg)
        {
            iOpened = false;
            iCommHandle = IntPtr.Zero;
            SetCommConfig(commCfg);
        }

        ~SerialPort()
        {
            Close(); // Ensure closing the comm port
        }

        /// <summary>
        /// Opens the communication port with current parameters.
        /// </summary>
        public override void Open()
        {
            if (Opened)
                throw new ConnectionAlreadyOpenedException("Communication Port " + iCommCfg.PortName + " Already Opened And In Use.");

            // The "\\.\" prefix opens the port through the device namespace. Share mode 0 gives
            // exclusive access, so the port cannot be opened again while this handle is open.
            iCommHandle = WinAPISerialPort.CreateFile(
                "\\\\.\\" + iCommCfg.PortName,
                WinAPISerialPort.GENERIC_READ | WinAPISerialPort.GENERIC_WRITE,
                0, // non share
                IntPtr.Zero,
                WinAPISerialPort.OPEN_EXISTING,
                WinAPISerialPort.FILE_ATTRIBUTE_NORMAL | WinAPISerialPort.FILE_FLAG_OVERLAPPED, // Use Overlapped I/O
                IntPtr.Zero);

            // On failure CreateFile returns -1, not zero. iOpened stays false, so Close will do
            // nothing afterwards.
            if (iCommHandle == new IntPtr(WinAPISerialPort.INVALID_HANDLE_VALUE))
            {
                int errorCode = Marshal.GetLastWin32Error();
                switch ((uint)errorCode)
                {
                    case WinAPISerialPort.ERROR_ACCESS_DENIED:
                        throw new ConnectionOpeningException(
                            "SerialPort.Open() Failed. Access Denied To " + iCommCfg.PortName + "."
                        );

                    case WinAPISerialPort.ERROR_FILE_NOT_FOUND:
                        throw new ConnectionOpeningException(
                            "SerialPort.Open() Failed. " + iCommCfg.PortName + " Is Unavailable Or Invalid."
                        );

                    default:
                        throw new ConnectionOpeningException(
                            "SerialPort.Open() Failed. System Returned Error Code " + errorCode
                        );
                }
            }

            // Comm Port opened and ready for use.
            iCommCfg.SetState(iCommHandle);
            // State and timeouts are applied before the receive thread starts, so its first read
            // already uses them.
            iCommCfg.SetTimeouts(iCommHandle);

            iWriteOv = new WinAPISerialPort.OVERLAPPED();
            iWriteEvent = new ManualResetEvent(false);

            iWriteOv.offset = 0;
            iWriteOv.offsetHigh = 0;
            // This is the raw handle of iWriteEvent, so the event must stay alive for as long as
            // writes can use this block.
            iWriteOv.hEvent = iWriteEvent.SafeWaitHandle.DangerousGetHandle(); // New()ed ManualResetEvent
            // The OVERLAPPED block lives in unmanaged memory because the system keeps using it
            // until the I/O completes, and managed memory could move in that time.
            iWriteOvMemPtr = Marshal.AllocHGlobal(Marshal.SizeOf(iWriteOv)); // Alloc'd unmanaged memory
            Marshal.StructureToPtr(iWriteOv, iWriteOvMemPtr, false);

          

            // Launch Receive Thread
            iAborting = false;
            iRecThread = new Thread(new ThreadStart(ReceiveThread));
            iRecThread.Name = "COMReceiver";
            iRecThread.Priority = ThreadPriority.Normal;
            iRecThread.Start();

            iOpened = true;

            

        }

        /// <summary>
        /// Closes communication port.
        /// </summary>
        public override void Close()
        {
            // The flag is cleared before anything else, so a second call, including the one from
            // the finalizer, returns at once.
            if (!Opened) return;
            iOpened = false;
            if ((iRecThread != null) && !iAborting)
            {
                iRecThread.Abort();
            }
            iRecThread = null;

            if (WinAPISerialPort.CloseHandle(iCommHandle) != true)
                throw new ConnectionClosingException(
                    "SerialPort.Close() Failed. System Returned Error Code " + Marshal.GetLastWin32Error()
                );

            // Cleanup
            if (iWriteOvMemPtr != IntPtr.Zero) Marshal.FreeHGlobal(iWriteOvMemPtr);
            iWriteEvent = null; 
        }

        /// <summary>
        /// Sends a buffer.
        /// </summary>
        /// <param name="buf">The buffer.</param>
        /// <param name="count">The count, how many bytes.</param> 
        public override void SendBuf(byte[] buf, int count)
        {
            if (Opened == false) throw new Exception("Connection is not opened.");
            SendBufEx(buf, count);
        }

        /// <summary>
        /// Sends a specified amount of bytes of a buffer starting from specified
        /// valid index.
        /// </summary>
        /// <param name="buf">The buffer.</param>
        /// <param name="count">The count, how many bytes.</param>
        /// <param name="startIndex">The start index.</param>
        public override void SendBuf(byte[] buf, int count, int startIndex)
        {
            if (!Opened) throw new ConnectionException("Connection is not opened.");
            if (count <= 0) throw new ArgumentException("count cannot be 0 or less.");
            // For example, with buf.Length 10 and startIndex 8, a count of 2 is accepted and a
            // count of 3 is rejected.
            if (startIndex < 0 || startIndex + count > buf.Length) throw new ArgumentException("startIndex is not in valid range.");

            // The slice is copied into its own array, so SendBufEx always writes from index 0.
            byte[] sendBuf = new byte[count];
            for (int i = startIndex; i < (count + startIndex); i++)
                sendBuf[i - startIndex] = buf[i];
            SendBuf(sendBuf, count);
        }

        /// <summary>
        /// Determines whether this connection opened.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if [is connection opened]; otherwise, <c>false</c>.
        /// </returns>
        protected override bool IsConnectionOpened()
        {
            return iOpened;
        }

        /// <summary>
        /// Gets the type of the connection.
        /// </summary>
        /// <returns></returns>
        public override ConnectionTypes GetConnectionType()
        {
            return ConnectionTypes.SerialPort;
        }

        /// <summary>
        /// Returns a string describing this connection.
        /// </summary>
        /// <returns></returns>
        public override string Describe()
        {
            return "";
        }

        /// <summary>
        /// Changes the communication configuration.
        /// </summary>
        /// <param name="commCfg">The new communication configuration.</param>
        public void SetCommConfig(SerialPortConfig commCfg)
        {
            // Changing the configuration closes an open port; Open must be called again for the
            // new settings to take effect.
            if (Opened) Close();
            iCommCfg = commCfg;
        }

        /// <summary>
        /// Sends a buffer through WinAPI Serial Ports.
        /// </summary>
        /// <param name="buf">The buffer.</param>
        /// <param name="count">The count, how many bytes.</param>
        private unsafe void SendBufEx(byte[] buf, int count)
        {
            if (Opened == false) throw new Exception("Connection is not opened.");

            // fixed pins buf for the whole call, and GetOverlappedResult is told to wait (true)
            // until the write completes, so the buffer cannot move while the system is still
            // writing from it.
            fixed (byte* pBuf = buf)
            {
                uint nBytesWritten = 0;
                WinAPISerialPort.WriteFile(iCommHandle, pBuf, (uint)count, out nBytesWritten, iWriteOvMemPtr);

                // Retrieve I/O operation overlap results
                if (WinAPISerialPort.GetOverlappedResult(iCommHandle, iWriteOvMemPtr, out nBytesWritten, true) != true)
                {
                    // Process operation error
                    int errorCode = Marshal.GetLastWin32Error();
                    // Any error code other than 997 is raised as a ConnectionException; with 997
                    // the send returns as if it completed.
                    if (errorCode != WinAPISerialPort.ERROR_IO_PENDING)
                        throw new ConnectionException("SerialPort.SendBuf() Failed. System Returned Error Code " + errorCode);
                }
            }
        }

        /// <summary>
        /// The serial port receive thread.
        /// </summary>
        private unsafe void ReceiveThread()
        {
            // Reads use their own OVERLAPPED block and event, so a read and a write can be pending
            // on the same handle at once.
            WinAPISerialPort.OVERLAPPED recOv;
            recOv = new WinAPISerialPort.OVERLAPPED();
            AutoResetEvent recEvent = new AutoResetEvent(false);

            recOv.offset = 0;
            recOv.offsetHigh = 0;
            recOv.hEvent = recEvent.Handle; // New()ed AutoResetEvent
            IntPtr recOvMemPtr = Marshal.AllocHGlobal(Marshal.SizeOf(recOv)); // Alloc'd unmanaged memory
            Marshal.StructureToPtr(recOv, recOvMemPtr, false);

            byte[] recBuf = new byte[512];

            try
            {
                // The loop only ends through an exception, which is why the unmanaged read block
                // is freed in the catch.
                while (true)
                {
                    fixed (byte* pdata = recBuf)
                    {
                        uint nBytesRead = 0;
                        // Only 1 byte is requested per read, so OnReceived gets at most one byte
                        // per call even though recBuf holds 512.
                        WinAPISerialPort.ReadFile(iCommHandle, pdata, 1, out nBytesRead, recOvMemPtr);

                        // Wait for overlap event
                        if (WinAPISerialPort.GetOverlappedResult(iCommHandle, recOvMemPtr, out nBytesRead, true) != true)
                        {
                            // Receive Error
                            int errorCode = Marshal.GetLastWin32Error();
                            if (errorCode != WinAPISerialPort.ERROR_IO_PENDING)
                                throw new ConnectionException("SerialPort.ReceiveThread() Failed. System Returned Error Code " + errorCode);
                        }

                        recEvent.Reset();

                        // A read that completes with no bytes is not passed on; the loop simply
                        // reads again.
                        if (nBytesRead != 0)
                        {
                            OnReceived(recBuf, (int)nBytesRead);
                            
                            
                        }
                    }

                   
                }
            }
            catch (Exception e)
            {
                Log.Info("SerialPort thread received exception: " + e);
                // Cleanup
                if (recOvMemPtr != IntPtr.Zero) Marshal.FreeHGlobal(recOvMemPtr);

                iAborting = true;
                // A ThreadAbortException comes from Close, which is an intended stop, so only
                // other failures are reported as a lost link.
                if(!(e is ThreadAbortException)) OnConnectionLost();
            }
        }
        
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
    #endregion
}
