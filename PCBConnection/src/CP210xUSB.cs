/*
 * Serial connection to a USB-to-serial device whose COM port is found at open time by looking up
 * the configured device name through USBtoCOMLocator. Open parses the serial settings from string
 * config values, opens a SerialPort on the located port and starts a 500 ms timer; each tick
 * checks that the device still exists and raises ConnectionLost if it does not. Bytes from the
 * SerialPort are re-raised through OnReceived, and sends are refused unless the connection reports
 * itself opened.
 */
using System;
using PCBConnection;
using PCBConnection.Exceptions;

namespace PCBConnection
{
    internal class CP210xUSB : PCBConnectionBase
    {
        /// <summary>
        /// Polls device presence every 500 ms; created disabled, enabled only after a successful
        /// open and disabled again by Close.
        /// </summary>
        private readonly System.Timers.Timer iCheckConnectionTimer;
        private SerialPort fSerialConnection;
        private readonly PCBConnectionConfig iConnConfig;

        /// <summary>
        /// Kept so the presence check and the open-failure message use the name that was looked up.
        /// </summary>
        private string iDeviceName = "";

        private readonly USBtoCOMLocator iLocator = new USBtoCOMLocator();

        public CP210xUSB(PCBConnectionConfig connConf) {
            iConnConfig = connConf;

            iCheckConnectionTimer = new System.Timers.Timer(500);
            iCheckConnectionTimer.Elapsed += OnTimedEvent;
            iCheckConnectionTimer.Enabled = false;
        }

        public override void Open() {
            try {
                // Each value is an enum member name stored as a string under a fixed key;
                // Enum.Parse throws on an unknown name, and the catch below turns that into
                // ConnectionOpeningException.
                SerialPortConfig spconf = new SerialPortConfig()
                {
                    BaudRate = (SerialPortConfig.BaudRatesEnum)Enum.Parse(typeof(SerialPortConfig.BaudRatesEnum), iConnConfig["BaudRate"]),
                    ByteSize = (SerialPortConfig.ByteSizeEnum)Enum.Parse(typeof(SerialPortConfig.ByteSizeEnum), iConnConfig["ByteSize"]),
                    Parity = (SerialPortConfig.ParityEnum)Enum.Parse(typeof(SerialPortConfig.ParityEnum), iConnConfig["Parity"]),
                    StopBits = (SerialPortConfig.StopBitsEnum)Enum.Parse(typeof(SerialPortConfig.StopBitsEnum), iConnConfig["StopBits"]),
                };
                
                // The device name is stored before the lookup, so the timer checks the same name;
                // if parsing above fails first, iDeviceName keeps its previous value, initially
                // empty, in the error message.
                spconf.PortName = iLocator.LocateCP210xCOMPort ( iDeviceName = iConnConfig["DeviceName"] );
                SerialConnection = new SerialPort(spconf);
                SerialConnection.Open();
                
                // Enabled only after SerialConnection.Open succeeds, so a failed open never starts
                // presence polling.
                iCheckConnectionTimer.Enabled = true;
            }
            catch (Exception ex) {
                string sMessage = ex.Message;
                throw new ConnectionOpeningException("Connection.Open() Failed. '" + iDeviceName + "' USB Device Is Unavailable Or Invalid." + Environment.NewLine + "Detailed error message: " + sMessage);
            }
        }

        public override void Close()
        {
            // Stopped first so no further presence checks run once closing has begun.
            iCheckConnectionTimer.Enabled = false;

            if(SerialConnection != null)
                SerialConnection.Close();
        }//Close

        //------------------------------------------------------
        protected override bool IsConnectionOpened() {
            if(SerialConnection == null)
                return false;
            else
                return SerialConnection.Opened;
        }//IsConnectionOpened

        //------------------------------------------------------
        public override ConnectionTypes GetConnectionType() {
            return ConnectionTypes.CP210x_USB;
        }//GetConnectionType

        //------------------------------------------------------
        public override void SendBuf(byte[] buf, int count) {
            // Refuses to send before Open has created and opened the SerialPort, with a plain
            // Exception rather than a connection-specific one.
            if(!Opened)
                throw new System.Exception("Connection is not opened.");

            SerialConnection.SendBuf(buf, count);
        }//SendBuf

        //------------------------------------------------------
        public override void SendBuf(byte[] buf, int count, int startIndex) {
            if (!Opened)
                throw new System.Exception("Connection is not opened.");

            SerialConnection.SendBuf(buf, count, startIndex);
        }//SendBuf

        //------------------------------------------------------
        public override string Describe() {
            return "";
        }
   
        private SerialPort SerialConnection {
            get { return fSerialConnection; }
            // Each assignment subscribes DoReceive to the new port, so data from the SerialPort
            // that Open created reaches OnReceived.
            set {
                fSerialConnection = value;
                fSerialConnection.Received += DoReceive;
            }
        } 

        //------------------------------------------------------
        private void DoReceive (byte[] buf, int count) {
            OnReceived(buf, count);
        }//DoReceive

        //------------------------------------------------------
        private void OnTimedEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            // Runs on a timer thread; while the device stays missing, OnConnectionLost is raised
            // again on every 500 ms tick until Close disables the timer.
            if (!iLocator.CheckIfExists(iDeviceName))
            {
                OnConnectionLost();
            }
        }//OnTimedEvent
    }
}
