/*
 * Win32 declarations for opening a device handle and doing overlapped byte reads and writes
 * through kernel32. The class holds no state; callers use its constants, struct and static extern
 * methods directly.
 */
using System;
using System.Runtime.InteropServices;

namespace PCBConnection
{
	internal sealed class WinAPISerialPort
	{
		public WinAPISerialPort()
		{
		}

		[StructLayout(LayoutKind.Sequential)]
		internal struct OVERLAPPED
		{
			internal UIntPtr internalLow;
			internal UIntPtr internalHigh;
			internal uint offset;
			internal uint offsetHigh;
			internal IntPtr hEvent;
		}
		internal const uint ERROR_FILE_NOT_FOUND = 2;
		internal const uint ERROR_ACCESS_DENIED = 5;
		/// <summary>
		/// With an overlapped handle, a false return plus this code means the I/O is still running.
		/// GetOverlappedResult with bWait set to true then blocks until it finishes and reports the
		/// byte count.
		/// </summary>
		internal const uint ERROR_IO_PENDING = 997;
		/// <summary>
		/// CreateFile returns this value as an IntPtr on failure. Because SetLastError is true,
		/// Marshal.GetLastWin32Error then gives codes such as ERROR_FILE_NOT_FOUND or
		/// ERROR_ACCESS_DENIED.
		/// </summary>
		internal const int INVALID_HANDLE_VALUE = (-1);
		/// <summary>
		/// Has the same value as GENERIC_WRITE, but it belongs in the flags argument, not the
		/// access argument.
		/// </summary>
		internal const uint FILE_FLAG_OVERLAPPED = 1073741824;
		internal const uint OPEN_EXISTING = 3;
		internal const uint GENERIC_READ = 2147483648;
		internal const uint GENERIC_WRITE = 1073741824;
		internal const uint FILE_ATTRIBUTE_NORMAL = 128;
		[DllImport("kernel32.dll", SetLastError = true)]
		internal static extern IntPtr CreateFile([MarshalAs(UnmanagedType.LPTStr)] string lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

		[DllImport("kernel32.dll")]
		internal static extern bool CloseHandle(IntPtr hObject);
		
		[DllImport("kernel32.dll", SetLastError = true)]
		internal static extern bool GetOverlappedResult(IntPtr hFile, IntPtr lpOverlapped, out uint nNumberOfBytesTransferred, [MarshalAs(UnmanagedType.Bool)] bool bWait);
		[DllImport("kernel32.dll", SetLastError = true)]
		internal static unsafe extern bool ReadFile(IntPtr hFile, [Out] byte* lpBuffer, uint nNumberOfBytesToRead, out uint nNumberOfBytesRead, IntPtr lpOverlapped);
		
		[DllImport("kernel32.dll", SetLastError = true)]
		internal static unsafe extern bool WriteFile(IntPtr fFile, byte* lpBuffer, uint nNumberOfBytesToWrite, out uint lpNumberOfBytesWritten, IntPtr lpOverlapped);

	}
}
