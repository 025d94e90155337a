/*
 * Holds serial line settings in a Win32 DCB and a COMMTIMEOUTS structure and moves them between a
 * port handle and a text file. The properties read and write DCB fields directly. SetState and
 * SetTimeouts push the stored values to an open handle, and GetState and GetTimeouts overwrite
 * them with the handle's current ones, so property changes take effect only after a Set call.
 * LoadFromFile and SaveToFile use one tagged line per setting, written as numeric enum values.
 */
using System;
using System.IO;
using PCBConnection.Exceptions;

namespace PCBConnection
{
    /// <summary>
    /// A serial port configuration class, designed for use with PCBConnectionBase 
    /// overriden methods and constructors
    /// </summary>
    internal class SerialPortConfig
	{
        /// <summary>
        /// Baud rates supported by the serial port
        /// </summary>
		public enum BaudRatesEnum
		{
			/// <summary>
			/// Each member's value is the baud rate itself, and the BaudRate property stores it
			/// unchanged in the DCB.
			/// </summary>
			Baud_110 = 110,
			Baud_300 = 300,
			Baud_600 = 600,
			Baud_1200 = 1200,
			Baud_2400 = 2400,
			Baud_4800 = 4800,
			Baud_9600 = 9600,
			Baud_14400 = 14400,
			Baud_19200 = 19200,
			Baud_38400 = 38400,
			Baud_56000 = 56000,
			Baud_57600 = 57600,
			Baud_115200 = 115200,
			Baud_230400 = 230400
		}
       
        /// <summary>
        /// Parity types
        /// </summary>
		public enum ParityEnum : byte
		{
			/// <summary>
			/// The ordinal values 0 to 4 are stored directly as the DCB parity byte.
			/// </summary>
			None = 0,
			Odd,
			Even,
			Mark,
			Space
        }

        /// <summary>
        /// Supported stop bit types
        /// </summary>
		public enum StopBitsEnum : byte
		{
			/// <summary>
			/// One, OneFive and Two are 0, 1 and 2, the values stored in the DCB stop-bits byte.
			/// </summary>
			One = 0,
            OneFive,
            Two
		}

        /// <summary>
        /// Supported byte size
        /// </summary>
		public enum ByteSizeEnum : byte
        {
			/// <summary>
			/// Starting at 5 makes each member equal its bit count, so Eight is 8.
			/// </summary>
			Five = 5,
			Six,
			Seven,
			Eight
		}

        private string fPortName;
        /// <summary>
        /// The only place that holds baud rate, parity, byte size and stop bits. A successful
        /// GetState replaces all of them.
        /// </summary>
        private WinAPISerialPortConfig.DCB iDCB;
        private WinAPISerialPortConfig.COMMTIMEOUTS iCOMMTIMEOUTS;

        public SerialPortConfig()
        {
            iDCB = new WinAPISerialPortConfig.DCB();
            // Sets bit 0 of the DCB flag word, fBinary, and clears all the other flags.
            iDCB.bitfield = 0x00000001; // this must be set to 1
            iCOMMTIMEOUTS = new WinAPISerialPortConfig.COMMTIMEOUTS();
            // Read timeouts: 100 ms allowed between bytes, and a zero multiplier, so a read's
            // total limit is a flat 1000 ms whatever its length.
            iCOMMTIMEOUTS.readIntervalTimeout = 100;
            iCOMMTIMEOUTS.readTotalTimeoutMultiplier = 0;
            iCOMMTIMEOUTS.readTotalTimeoutConstant = 1000;

            iCOMMTIMEOUTS.writeTotalTimeoutMultiplier = unchecked(0xFFFFFFFF); ;
            iCOMMTIMEOUTS.writeTotalTimeoutConstant = 20000;
        }

        /// <summary>
        /// Applies the stored DCB to the open handle. A false result from the API becomes a
        /// ConnectionException that carries the last Win32 error.
        /// </summary>
        public void SetState(IntPtr hCOM)
        {
            if (!WinAPISerialPortConfig.SetCommState(hCOM, ref iDCB))
                throw new ConnectionException("SerialPortConfig.SetState() Failed. System Returned Error Code "
                    + System.Runtime.InteropServices.Marshal.GetLastWin32Error());
        }

        /// <summary>
        /// Overwrites the stored DCB with the port's current settings, so property values set
        /// earlier are lost.
        /// </summary>
        public void GetState(IntPtr hCOM)
        {
            if (!WinAPISerialPortConfig.GetCommState(hCOM, ref iDCB))
                throw new ConnectionException("SerialPortConfig.GetState() Failed. System Returned Error Code "
                    + System.Runtime.InteropServices.Marshal.GetLastWin32Error());
        }

        public void SetTimeouts(IntPtr hCOM)
        {
            if (!WinAPISerialPortConfig.SetCommTimeouts(hCOM, ref iCOMMTIMEOUTS))
                throw new ConnectionException("SerialPortConfig.SetTimeouts() Failed. System Returned Error Code "
                    + System.Runtime.InteropServices.Marshal.GetLastWin32Error());
        }

        public void GetTimeouts(IntPtr hCOM)
        {
            // On success the whole stored timeout structure, including the constructor defaults,
            // is replaced.
            if (!WinAPISerialPortConfig.GetCommTimeouts(hCOM, out iCOMMTIMEOUTS))
                throw new ConnectionException("SerialPortConfig.GetTimeouts() Failed. System Returned Error Code "
                    + System.Runtime.InteropServices.Marshal.GetLastWin32Error());
        }
        /// <summary>
        /// Initializes serial port config from the configuration file.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>

        public virtual bool LoadFromFile(string fileName)
        {
            // A missing file returns false and leaves the settings unchanged. An existing file
            // always returns true unless parsing throws.
            var fi = new System.IO.FileInfo(fileName);
            if (!fi.Exists)
                return false;
            System.IO.FileStream fs;
            System.IO.StreamReader sr;
            string rds;

            fs = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            sr = new System.IO.StreamReader(fs);
            // Set the cursor at the beginning of the file
            sr.BaseStream.Seek(0, System.IO.SeekOrigin.Begin);

            string tfval;
            while ((rds = sr.ReadLine()) != null)
            {
                // The value is whatever follows the first colon. A line with no colon gives
                // IndexOf -1, so the whole line becomes the value.
                tfval = rds.Substring(rds.IndexOf(":") + 1);
                if (rds.StartsWith("<Port Name>"))
                    PortName = tfval;
                if (rds.StartsWith("<Baud Rate>"))
                    BaudRate = (BaudRatesEnum)int.Parse(tfval);
                if (rds.StartsWith("<Bits/Byte>"))
                    ByteSize = (ByteSizeEnum)byte.Parse(tfval);
                if (rds.StartsWith("<Parity>"))
                    Parity = (ParityEnum)byte.Parse(tfval);
                if (rds.StartsWith("<Stop Bits>"))
                    StopBits = (StopBitsEnum)byte.Parse(tfval);
            }

            // Closing the FileStream releases the file. A Parse exception before this line leaves
            // it open.
            fs.Close();

            return true;
        }

        public virtual void SaveToFile(string fileName)
        {
            System.IO.FileStream fs;
            System.IO.StreamWriter sw;

            // FileMode.Create truncates an existing file, so earlier contents are always replaced.
            fs = new System.IO.FileStream(fileName, System.IO.FileMode.Create, System.IO.FileAccess.Write);
            sw = new System.IO.StreamWriter(fs);
            // Set the cursor at the beginning of the file
            sw.BaseStream.Seek(0, System.IO.SeekOrigin.Begin);

            // Writes the tags that LoadFromFile matches, then padding and a colon. The padding
            // ends up before the colon, so it does not get into the parsed value.
            sw.WriteLine("<Port Name>             :{0}", PortName);
            sw.WriteLine("<Baud Rate>             :{0}", (int)BaudRate);
            sw.WriteLine("<Bits/Byte>             :{0}", (byte)ByteSize);
            sw.WriteLine("<Parity>                :{0}", (byte)Parity);
            sw.WriteLine("<Stop Bits>             :{0}", (byte)StopBits);
            // The writer's buffered text is flushed before the underlying stream is closed.
            sw.Flush();
            fs.Close();
        }


        /// <summary>
        /// Port name that we will be manipulating withing SerialPortConnection class methods
        /// </summary>
        public string PortName
        {
            get { return fPortName; }
            set { fPortName = value; }
        }

        /// <summary>
        /// Serial port baudrate
        /// </summary>
        public BaudRatesEnum BaudRate
        {
            get { return (BaudRatesEnum)iDCB.baudRate; }
            set { iDCB.baudRate = (int)value; }
        }

        /// <summary>
        /// Communication port parity.
        /// </summary>
        public ParityEnum Parity
        {
            get { return (ParityEnum)iDCB.prtyByte; }
            set { iDCB.prtyByte = (byte)value; }
        }

        /// <summary>
        /// Byte size.
        /// </summary>
        public ByteSizeEnum ByteSize
        {
            get { return (ByteSizeEnum)iDCB.byteSize; }
            set { iDCB.byteSize = (byte)value; }
        }

        /// <summary>
        /// Stop bits.
        /// </summary>
        public StopBitsEnum StopBits
        {
            get { return (StopBitsEnum)iDCB.stopBits; }
            set { iDCB.stopBits = (byte)value; }
        }
    }
}
