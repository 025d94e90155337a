/*
 * Chooses and builds the concrete transport for a ConnectionTypes value and wraps it in
 * Connection, or in EmulatedConnection for emulation so callers can record expected traffic
 * through IEmulator. A second overload wraps an existing connection in a decorator instead. Both
 * throw ConnectionException for enum values they don't handle.
 */
using System;
using PCBConnection.Exceptions;

namespace PCBConnection {
    public static class ConnectionFactory {


        //-------------------------------------------------------
        public static IByteSenderReceiver CreateConnection(ConnectionTypes connType, PCBConnectionConfig connConf) {

            Connection connection;

            switch (connType) {
                // Serial settings come as enum member names under the keys BaudRate, ByteSize,
                // Parity and StopBits; Enum.Parse throws on an unknown name before any port is
                // created, and PortName is used as given.
                case ConnectionTypes.SerialPort:
                    SerialPortConfig spconf = new SerialPortConfig();
                    spconf.BaudRate = (SerialPortConfig.BaudRatesEnum)Enum.Parse(typeof(SerialPortConfig.BaudRatesEnum), connConf["BaudRate"]);
                    spconf.ByteSize = (SerialPortConfig.ByteSizeEnum)Enum.Parse(typeof(SerialPortConfig.ByteSizeEnum), connConf["ByteSize"]);
                    spconf.Parity = (SerialPortConfig.ParityEnum)Enum.Parse(typeof(SerialPortConfig.ParityEnum), connConf["Parity"]);
                    spconf.StopBits = (SerialPortConfig.StopBitsEnum)Enum.Parse(typeof(SerialPortConfig.StopBitsEnum), connConf["StopBits"]);
                    spconf.PortName = connConf["PortName"];

                    SerialPort spcon = new SerialPort(spconf);
                    connection = new Connection(spcon);
                    break;
                // The remaining transports receive the whole config and read their own keys;
                // CP210xUSB, for one, parses its serial settings only in Open.
                case ConnectionTypes.CP210x_USB:
                    CP210xUSB usbcon = new CP210xUSB(connConf);
                    connection = new Connection(usbcon);
                    break;
                case ConnectionTypes.Tcp:
                    Tcp tcp = new Tcp(connConf);
                    connection = new Connection(tcp);
                    break;
                case ConnectionTypes.TcpOverSSH:
                    TcpOverSSH tcpssh = new TcpOverSSH(connConf);
                    connection = new Connection(tcpssh);
                    break;
                case ConnectionTypes.Emulation:
                    // Emulation gets EmulatedConnection rather than Connection, which is what
                    // makes the result an IEmulator for RecordEmulation.
                    Emulation emucon = new Emulation(connConf);
                    connection = new EmulatedConnection(emucon);
                    break;
                case ConnectionTypes.WebSocket:
                    WebSocket webscon = new WebSocket(connConf);
                    connection = new Connection(webscon);
                    break;
                default:
                    throw new ConnectionException("ConnectionFactory: Invalid connection type was specified.");
            }

            return connection;
        }
        //------------------------------------------------------
        public static IByteSenderReceiver CreateConnection(ConnectionDecorators connDecorator, IByteSenderReceiver wrapped) {
            if(wrapped== null)
                throw new ArgumentNullException("wrapped");

            IByteSenderReceiver connection;

            switch (connDecorator) {
                case ConnectionDecorators.TEA:
                connection = new TEAByteSenderReceiver(wrapped);
                break;
                default:
                    throw new ConnectionException("ConnectionFactory: Invalid connection decorator was specified.");
            }

            return connection;
        }

    }
}
