/*
 * Finds the COM port name for an attached CP210x USB device. It counts devices through
 * CP210xWrapper, opens each in turn and compares its product string with the requested name. On
 * the first match it reads the vendor ID, product ID and serial number. GetPortNum then builds a
 * registry path under HKLM\SYSTEM\CurrentControlSet\Enum\USB from those values and reads its
 * PortName value. Every opened device handle is closed before the loop moves on or returns.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using PCBConnection.Exceptions;

namespace PCBConnection
{
    class USBtoCOMLocator
    {
        /// <summary>
        /// Locate a COM port pertaining to a USB device.
        /// Only Silicon Labs CP210x devices are supported.
        /// </summary>
        /// <param name="deviceName"> the device name searched
        /// Silicon Labs CP210x devices return product string
        /// "MFG P/N CP210x" as their device names.
        /// </param>
        /// <returns> the COM port name associated with the USB device</returns>
        public string LocateCP210xCOMPort(string deviceName)
        {
            // Returns "NOT_FOUND" when no device is present and "UNKNOWN" when devices exist but
            // none matches. Callers must tell these strings apart from a real port name.
            uint numDevices = this.GetNumCP210xDevices();
            if (numDevices < 1)
            {
                return "NOT_FOUND";
            }
            // These arrays are allocated once and reused for every device. Only the bytes reported
            // as read are decoded each time.
            byte[] productName = new byte[CP210xWrapper.CP210x_MAX_PRODUCT_STRLEN];
            byte[] serialNum = new byte[CP210xWrapper.CP210x_MAX_SERIAL_STRLEN];
            // get information about all possible USB devices
            for (int i = 0; i < numDevices; i++)
            {
                IntPtr handle;
                // A device that fails to open is skipped without being closed, because no handle
                // was obtained.
                int rv = CP210xWrapper.CP210x_Open((uint)i, out handle);
                if (rv == CP210xWrapper.CP210x_SUCCESS)
                {
                    // get Device's product name
                    byte numBytesRead;
                    rv = CP210xWrapper.CP210x_GetDeviceProductString(handle, productName, out numBytesRead, 1);
                    // A terminating zero is stored after the bytes read, but decoding uses
                    // numBytesRead, so the zero never reaches the string.
                    productName[numBytesRead] = 0;
                    string prodName = Encoding.ASCII.GetString(productName, 0, numBytesRead);
                    // String.Compare here is case-sensitive and culture-aware, so the product
                    // string has to match deviceName exactly, letter case included.
                    bool nameFound = (String.Compare(prodName, deviceName) == 0);
                    if (rv == CP210xWrapper.CP210x_SUCCESS && nameFound == true)
                    {
                        // get Device's vendor and product IDs
                        ushort vendorID, productID;
                        rv = CP210xWrapper.CP210x_GetDeviceVid(handle, out vendorID);
                        if (rv == CP210xWrapper.CP210x_SUCCESS)
                        {
                            rv = CP210xWrapper.CP210x_GetDevicePid(handle, out productID);
                            if (rv == CP210xWrapper.CP210x_SUCCESS)
                            {
                                // get device's serial number
                                CP210xWrapper.CP210x_GetDeviceSerialNumber(handle, serialNum, out numBytesRead, 1);
                                string serNum = Encoding.ASCII.GetString(serialNum, 0, numBytesRead);
                                // A missing registry key throws ConnectionException from
                                // GetPortNum, and the device handle is left open when that
                                // happens.
                                string portNum = this.GetPortNum(vendorID, productID, serNum);
                                CP210xWrapper.CP210x_Close(handle);
                                return portNum;
                            }
                        }
                    }
                    // done querying the device. Close it at this point
                    CP210xWrapper.CP210x_Close(handle);
                }
            }
            // devices are present on the bus, but none of them could be matched to a COM port
            return "UNKNOWN";
        }

        /// <summary>
        /// Check if any Silicon Labs CP210x device has been enumerated on USB bus
        /// </summary>
        /// <param name="deviceName"></param>
        /// <returns></returns>
        public bool CheckIfExists(string deviceName)
        {
            // Only checks that the native count is at least one. It does not compare product
            // names.
            uint numDevices = this.GetNumCP210xDevices();
            if (numDevices < 1)
            {
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Get total number of connected Silicon Labs CP210x devices
        /// </summary>
        /// <returns></returns>
        private uint GetNumCP210xDevices()
        {
            uint numDevices;
            // Returns whatever count the native call leaves in numDevices, whatever result code it
            // reports.
            CP210xWrapper.CP210x_GetNumDevices(out numDevices);
            return numDevices;
        }


        /// <summary>
        /// Search windows registry for the USB device that matches the following parameters.
        /// Once found, return its COM port number.
        /// </summary>
        /// <param name="vid">Vendor ID</param>
        /// <param name="pid">Product ID</param>
        /// <param name="serialNum">device's serial number</param>
        /// <returns></returns>
        private string GetPortNum(UInt16 vid, UInt16 pid, string serialNum)
        {
            // Opens each level of the path in turn and throws ConnectionException naming the level
            // that could not be opened.
            RegistryKey rk1 = Registry.LocalMachine;
            if (rk1 == null)
                throw new ConnectionException("USBtoCOMLocator.GetPortNum() Failed. Registry entry to HKEY_LOCAL_MACHINE can't be opened");
            RegistryKey rk2 = rk1.OpenSubKey("SYSTEM\\CurrentControlSet\\");
            if (rk2 == null)
                throw new ConnectionException("USBtoCOMLocator.GetPortNum() Failed. Registry entry to CurrentControlSet can't be opened");
            RegistryKey rk3 = rk2.OpenSubKey("Enum\\USB\\");
            if (rk3 == null)
                throw new ConnectionException("USBtoCOMLocator.GetPortNum() Failed. Registry entry to Enum\\USB can't be opened");
            // Spaces in the serial number become underscores so that it matches the registry key
            // name.
            serialNum = serialNum.Replace(" ", "_");
            // {0,4:X} is uppercase hex padded with spaces to width 4. For example, vid 0x1234, pid
            // 0x5678 and serial "AB 12" give Vid_1234&Pid_5678&Mi_00\AB_12_00\Device Parameters\.
            string keyName = String.Format(
                @"Vid_{0,4:X}&Pid_{1,4:X}&Mi_00\" + serialNum + "_00\\Device Parameters\\",
                vid, pid);
            RegistryKey rk4 = rk3.OpenSubKey(keyName);
            if (rk4 == null)
                throw new ConnectionException("USBtoCOMLocator.GetPortNum() Failed. Registry entry to " + keyName + " can't be opened");
            // If the key has no PortName value, GetValue returns null and the method returns null.
            string portNum = (string)rk4.GetValue(@"PortName");
            rk4.Close();
            rk3.Close();
            rk2.Close();
            rk1.Close();
            return portNum;
        }
    }
}
