/*
 * Declares the native entry points of CP210xMan.dll and the result codes and string-length limits
 * that go with them, so that managed code can count CP210x devices, open one by index, read its
 * product string, serial number, vendor ID and product ID, and then close it. Every call returns
 * an int result code to compare against CP210x_SUCCESS, and gives back its values through out
 * parameters. The calls that read a device need the handle that CP210x_Open returned, and that
 * handle stays valid until CP210x_Close.
 */
using System;
using System.Runtime.InteropServices;

namespace PCBConnection
{
    sealed class CP210xWrapper
    {
        // Return Codes: values returned by methods
        internal const int CP210x_SUCCESS            = 0x00;
        internal const int CP210x_DEVICE_NOT_FOUND   = 0xFF;
        internal const int CP210x_INVALID_HANDLE     = 0x01;
        internal const int CP210x_INVALID_PARAMETER  = 0x02;
        internal const int CP210x_DEVICE_IO_FAILED   = 0x03;

        /// <summary>
        /// USBtoCOMLocator sizes its product-name and serial-number receive arrays from these
        /// limits, so the native string calls write into arrays of exactly these lengths.
        /// </summary>
        internal const int CP210x_MAX_DEVICE_STRLEN  = 256;
        internal const int CP210x_MAX_PRODUCT_STRLEN = 126;
        internal const int CP210x_MAX_SERIAL_STRLEN  = 63;
        internal const int CP210x_MAX_MAXPOWER       = 250;

        [DllImport("CP210xMan.dll")]
        internal static extern int CP210x_GetNumDevices(out UInt32 numDevices);

        [DllImport("CP210xMan.dll")]
        internal static extern int CP210x_Open(uint devNr, out IntPtr handle);

        [DllImport("CP210xMan.dll")]
        internal static extern int CP210x_Close(IntPtr handle);

        /// <summary>
        /// The native side fills lpProductString and reports the byte count in nNumberOfBytesRead,
        /// which the caller uses as the length of the string. convertToASCII is passed as an int
        /// flag, and USBtoCOMLocator always passes 1.
        /// </summary>
        [DllImport("CP210xMan.dll")]
        internal static extern int CP210x_GetDeviceProductString(
            IntPtr handle, 
            [Out]byte[] lpProductString, 
            out byte nNumberOfBytesRead,
            int convertToASCII);

        [DllImport("CP210xMan.dll")]
        internal static extern int CP210x_GetDeviceSerialNumber(
            IntPtr handle,
            [Out]byte[] lpSerialNumber,
            out byte nNumberOfBytesRead,
            int convertToASCII);

        [DllImport("CP210xMan.dll")]
        internal static extern int CP210x_GetDeviceVid(
            IntPtr handle,
            out UInt16 lpwVid);

        [DllImport("CP210xMan.dll")]
        internal static extern int CP210x_GetDevicePid(
            IntPtr handle,
            out UInt16 lpwPid);
    }
}
