/*
 * Declares the Win32 DCB and COMMTIMEOUTS structures and the kernel32 functions that read and
 * write them on a port handle. SerialPortConfig keeps one instance of each structure and passes it
 * by reference to these functions. Each function returns false on failure, and SerialPortConfig
 * turns that into a ConnectionException.
 */
using System;
using System.Runtime.InteropServices;

namespace PCBConnection
{
    sealed class WinAPISerialPortConfig
    {
        /// <summary>
        /// Sequential layout keeps the fields in declaration order, so the marshalled struct
        /// matches the Win32 DCB field by field. Reordering or changing any field type would break
        /// that match.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct DCB
        {
            [MarshalAs(UnmanagedType.I4)]
           internal int dcbLength;
           [MarshalAs(UnmanagedType.I4)]
           internal int baudRate;
           [MarshalAs(UnmanagedType.I4)]
           internal int bitfield; // GENERAL NOTE: BITFIELD (use with caution)
                                  // bit 0: fBinary - Specifies whether the port will use binary mode.
                                  // bit 1: fParity - Specifies whether the parity checking is enabled.
                                  // bit 2: fOutxCtsFlow - Specifies whether CTS signal flow control will be used.
                                  // bit 3: fOutxDsrFlow - Specifies whether the DSR signal flow control will be used.
                                  // bits 4-5: fDtrControl - Specifies the DTR control.
                                  // bit 6: fDsrSensitivity - Specifies whether the communications driver is sensitive to the state of the DSR signal.
                                  // bit 7: fTXContinueOnXoff - Specifies whether transmission continues after the input buffer is full.
                                  // bit 8: fOutX - XON/XOFF flow control is used during transmission.
                                  // bit 9: fInX - XON/XOFF flow control is used during reception.
                                  // bit 10: fErrorChar - Specifies whether the bytes received with parity errors are replaced with the character specified by the ErrorChar member.
                                  // bit 11: fNull - When set, null bytes are discarded when received.
                                  // bits 12-13: fRtsControl - Specifies the RTS control.
                                  // bit 14: fAbortOnError - When set, the driver terminates all read and write operations with an error status if an error occurs.
                                  // bits 15 and up are reserved
                                  
           [MarshalAs(UnmanagedType.I2)]
           internal short wReserved;
           [MarshalAs(UnmanagedType.I2)]
           internal short xonLim;
           [MarshalAs(UnmanagedType.I2)]
           internal short xoffLim;
           /// <summary>
           /// SerialPortConfig's enums map onto these single bytes: ByteSizeEnum to byteSize,
           /// ParityEnum to prtyByte and StopBitsEnum to stopBits.
           /// </summary>
           [MarshalAs(UnmanagedType.I1)]
           internal byte byteSize;
           [MarshalAs(UnmanagedType.I1)]
           internal byte prtyByte;
           [MarshalAs(UnmanagedType.I1)]
           internal byte stopBits;
           [MarshalAs(UnmanagedType.I1)]
           internal byte xonChar;
           [MarshalAs(UnmanagedType.I1)]
           internal byte xoffChar;
           [MarshalAs(UnmanagedType.I1)]
           internal byte errorChar;
           [MarshalAs(UnmanagedType.I1)]
           internal byte eofChar;
           [MarshalAs(UnmanagedType.I1)]
           internal byte evtChar;
           [MarshalAs(UnmanagedType.I2)]
           internal short wReserved1;
        }

        /// <summary>
        /// All of the timeouts are in milliseconds. A time-out of MAXDWORD is allowed for the read interval time-out. 
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct COMMTIMEOUTS
        {
            /// <summary>
            /// Under the Win32 rule, a read's total timeout is the multiplier times the bytes
            /// requested, plus the constant, in milliseconds.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            internal uint readIntervalTimeout;
            [MarshalAs(UnmanagedType.U4)]
            internal uint readTotalTimeoutMultiplier;
            [MarshalAs(UnmanagedType.U4)]
            internal uint readTotalTimeoutConstant;
            [MarshalAs(UnmanagedType.U4)]
            internal uint writeTotalTimeoutMultiplier;
            [MarshalAs(UnmanagedType.U4)]
            internal uint writeTotalTimeoutConstant;
        }

        /// <summary>
        /// Fills the struct passed by ref with the port's current settings. SerialPortConfig uses
        /// this to replace its stored DCB.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern bool GetCommState(IntPtr hFile, ref DCB lpDCB);

        [DllImport("kernel32.dll")]
        public static extern bool SetCommState(IntPtr hFile, [In] ref DCB lpDCB);

        /// <summary>
        /// The structure is passed as out, so the caller's copy is fully replaced by the one the
        /// API returns.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern bool GetCommTimeouts(IntPtr hFile, out COMMTIMEOUTS lpCommTimeouts);

        [DllImport("kernel32.dll")]
        public static extern bool SetCommTimeouts(IntPtr hFile, [In] ref COMMTIMEOUTS lpCommTimeouts);
    }
}
