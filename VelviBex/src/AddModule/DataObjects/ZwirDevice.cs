using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using VelviBex.Utils;
using WELLERO.Model;

namespace VelviBex.AddModule.DataObjects
{
    /// <summary>
    /// zwir device actually represents both zwir devices and zwir configurators
    /// i.e. vector elements whose class id are all less than 500. devices and configurators
    /// can be distinguished via WhichType()
    /// </summary>
    public class ZwirDevice : Device, INotifyPropertyChanged
    {
        /// <summary>
        /// the order of these enumerated is based on zweis json
        /// </summary>
        public enum ZwirType
        {
            Undefined = 0,
            GatewayUSB = 1,
            GatewayETH = 2,
            Module = 3,
            Muticast = 4
        }

        /// <summary>
        /// Each offset is chained from the one before, so inserting or moving one shifts all later
        /// cells. Starting at 9 this gives: interface 9, IPv6 10, channel 11, modulation 12, PAN id
        /// 13, power 14, hop count 15, gateway id 17, prefix 18. Cell 16 is skipped.
        /// </summary>
        protected static int NETWORK_INTERFACE_OFFSET = 9;
        protected static int NETWORK_IPV6_ADDRESS_OFFSET = NETWORK_INTERFACE_OFFSET + 1;
        protected static int RADIO_CHANNEL_OFFSET = NETWORK_IPV6_ADDRESS_OFFSET + 1;
        protected static int RADIO_MODULATION_OFFSET = RADIO_CHANNEL_OFFSET + 1;
        protected static int PANID_OFFSET = RADIO_MODULATION_OFFSET + 1;
        protected static int RADIO_POWER_OFFSET = PANID_OFFSET + 1;
        protected static int MAX_HOP_COUNT_OFFSET = RADIO_POWER_OFFSET + 1;
        protected static int GW_ID_OFFSET = MAX_HOP_COUNT_OFFSET + 2;
        protected static int MA_PREFIX_OFFSET = GW_ID_OFFSET + 1;
        protected static uint DEFAULT_PAN_ID = 0xCAAC;

        protected const char ID_SEPARATOR = '%';


        private NameValuePair _vendor;
        private NameValuePair _classID;
        private int _objectID;
        private string _ipv6Address;
        private string _factoryPSK;

        public ZwirDevice(ZwirDevice device)
        {
            // New pairs are created so the copy never shares vendor or class objects with the
            // source. ObjectID is not copied.
            _vendor = new NameValuePair { Value = device.VendorID };
            _classID = new NameValuePair { Value = device.ClassID };
            IPv6Address = device.IPv6Address;
            FactoryPSK = device.FactoryPSK;
            NetworkInterface = device.NetworkInterface;
            Version = device.Version;
        }

        public ZwirDevice()
        {
            _vendor = new NameValuePair();
            _classID = new NameValuePair();
        }

        /// <summary>
        /// return the gateway id: the interface, preceded by the ipv6 address and a separator
        /// when an ipv6 address is set
        /// </summary>
        /// <param name="ve"></param>
        /// <returns></returns>
        internal static string GetGatewayID(VEProperties ve)
        {
            string id = GetInterface(ve);
            string ipv6Address = GetIPv6Address(ve);
            if (!string.IsNullOrEmpty(ipv6Address))
                id = ipv6Address + ID_SEPARATOR + id ;
            return id;
        }

        internal static string GetInterface(VEProperties ve)
        {
            // Trailing NUL padding is trimmed, so an all-NUL cell reads as empty. IsIncluded
            // relies on this.
            return Encoding.ASCII.GetString(ve.GetROMCell(NETWORK_INTERFACE_OFFSET).Value).TrimEnd('\0');
        }

        internal static bool IsIncluded(VEProperties ve)
        {
            return !string.IsNullOrEmpty(GetInterface(ve));
        }

        internal static string GetIPv6Address(VEProperties ve)
        {
            return Encoding.ASCII.GetString(ve.GetROMCell(NETWORK_IPV6_ADDRESS_OFFSET).Value).TrimEnd('\0');
        }

        internal static uint GetPanid(VEProperties ve)
        {
            // A null element yields the default PAN id. Otherwise the cell must hold at least 4
            // bytes.
            if(ve != null)
                return BitConverter.ToUInt32(ve.GetROMCell(PANID_OFFSET).Value, 0);
            return DEFAULT_PAN_ID;
        }

        internal static byte GetMaxHopCount(VEProperties ve)
        {
            return ve.GetROMCell(MAX_HOP_COUNT_OFFSET).Value[0];
        }

        internal static short GetPower(VEProperties ve)
        {
            // The power is read as a signed 16-bit value from the first two bytes.
            return BitConverter.ToInt16(ve.GetROMCell(RADIO_POWER_OFFSET).Value, 0);
        }

        internal static void SetPanid(VEProperties ve, uint iPanid)
        {
            // This writes 4 bytes in machine byte order, matching the BitConverter read in
            // GetPanid.
            ve.GetROMCell(PANID_OFFSET).Value = BitConverter.GetBytes(iPanid);
        }

        internal static void SetGwId(VEProperties ve, int id)
        {
            ve.GetROMCell(GW_ID_OFFSET).Value = BitConverter.GetBytes(id);
        }

        /// <summary>
        /// The gateway's object ID kept by SetGwId; 0 while the cell holds none.
        /// </summary>
        internal static int GetGwId(VEProperties ve)
        {
            byte[] value = ve.GetROMCell(GW_ID_OFFSET).Value;
            return value != null && value.Length >= 4 ? BitConverter.ToInt32(value, 0) : 0;
        }

        internal static void SetModulation(VEProperties ve, byte val)
        {
            // Only the first byte is overwritten in place, so the cell keeps its length.
            ve.GetROMCell(RADIO_MODULATION_OFFSET).Value[0] = val;
        }

        internal static void SetFrequency(VEProperties ve, byte val)
        {
            ve.GetROMCell(RADIO_CHANNEL_OFFSET).Value[0] = val;
        }

        internal static void SetInterface(VEProperties ve, string s)
        {
            // The cell is replaced by the unpadded ASCII bytes of the string. Non-ASCII characters
            // are encoded as '?'.
            ve.GetROMCell(NETWORK_INTERFACE_OFFSET).Value = Encoding.ASCII.GetBytes(s);
        }

        internal static void SetIPv6Address(VEProperties ve, string s)
        {
            ve.GetROMCell(NETWORK_IPV6_ADDRESS_OFFSET).Value = Encoding.ASCII.GetBytes(s);
        }

        public static ZwirType WhichType(VEProperties ve)
        {
            return WhichType(ve.Class);
        }

        public static ZwirType WhichType(int cid)
        {
            // Order matters: the >500 test must come before >100. Class 501 and above is
            // multicast, 101..500 is a module, and 500 itself counts as a module.
            if (cid > 500)
                return ZwirType.Muticast;

            if (cid > 100)
                return ZwirType.Module;

            if (cid == Consts.ZWIR_USB_GATEWAY_CLASS_ID)
                return ZwirType.GatewayUSB;

            if (cid == Consts.ZWIR_ETH_GATEWAY_CLASS_ID)
                return ZwirType.GatewayETH;

            // Class 0 and every other id up to 100 except 11 and 12 are undefined.
            return ZwirType.Undefined;
        }

        //could just parse the read vector element
        public bool Parse(byte[] data)
        {
            // Null input or input shorter than 8 bytes is rejected before any trailer offset is
            // computed.
            if (data == null || data.Length < 8)
                return false;
            // The last 6 bytes are the trailer: vendor id (2 bytes), class id (2 bytes), then two
            // version bytes. Everything before the trailer is NUL-separated ASCII text, and empty
            // pieces are dropped.
            string adresses = Encoding.ASCII.GetString(data, 0, data.Length - 6);
            List<string> details = new List<string>( adresses.Split(new string[1] { "\0" },StringSplitOptions.RemoveEmptyEntries));
            if (details.Capacity == 2)
            {
                NetworkInterface = details[0];
                IPv6Address = details[1];
            }
            else
                return false;
            VendorID = BitConverter.ToUInt16(data, (data.Length - 6));
            ClassID = BitConverter.ToUInt16(data, (data.Length - 4));
            // The version bytes are printed in reverse order. For example, trailer bytes 0x03,
            // 0x01 give "1.3".
            Version = "" + data[data.Length - 1] + "." + data[data.Length - 2] + "";
            return true;
        }

        /// <summary>
        /// zwir configuration id for gateways interface and related device id
        /// </summary>
        public string NetworkInterface
        {
            get;
            set;
        }

        /// <summary>
        /// object id: quasi unique id of the device may define using mac address
        /// </summary>
        public int ObjectID
        {
            get { return _objectID; }
            set { _objectID = value; }
        }

        /// <summary>
        /// link-local address required for CoAP communication
        /// </summary>
        public string IPv6Address
        {
            get { return _ipv6Address; }
            set { _ipv6Address = value; CatchPropertyChange("IPv6Address"); }
        }

        /// <summary>
        /// factory PSK is a 26 byte zwis secure data used to include the device in the network.
        /// </summary>
        public string FactoryPSK
        {
            get { return _factoryPSK; }
            set { _factoryPSK = value; CatchPropertyChange("FactoryPSK"); }
        }

        /// <summary>
        /// device vendor (Name value pair)
        /// </summary>
        public NameValuePair Vendor
        {
            get { return _vendor; }
            set { _vendor = value; }
        }

        /// <summary>
        /// device vendor id
        /// </summary>
        public int VendorID
        {
            get { return _vendor.Value; }
            // This mutates the current pair object. Replacing Vendor changes what VendorID reads
            // and writes.
            set { _vendor.Value = value; }
        }

        /// <summary>
        /// device class id
        /// </summary>
        public int ClassID
        {
            get { return _classID.Value; }
            set { _classID.Value = value; }
        }

        /// <summary>
        /// device version
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// as name value pair ToString()
        /// </summary>
        public string VendorName
        {
            get { return "Vendor: " + _vendor.ToString(); }
        }

        /// <summary>
        /// get the veinvd ve name
        /// </summary>
        public string ClassName
        {
            get { return veInVDProperties.VE.VectorElementName.Phrase; }
        }

        /// <summary>
        /// This hides the base event. Only IPv6Address and FactoryPSK raise it.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;

        private void CatchPropertyChange(string property)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        public ZwirType WhichType()
        {
            return WhichType(ClassID);
        }

        public override void VeInVDFromCloneVE(VEProperties ve)
        {
            // The base call must run first because the ids are read from the properties it sets.
            base.VeInVDFromCloneVE(ve);
            ClassID = veInVDProperties.StandardROMObjectProperties.Class;
            ObjectID = veInVDProperties.StandardROMObjectProperties.ObjectId;
        }

        public override bool Equals(Device d)
        {
            // Equality depends only on the IPv6 address, and both devices must have
            // veInVDProperties set.
            return d is ZwirDevice && veInVDProperties != null && d.veInVDProperties != null && (IPv6Address == ((ZwirDevice)d).IPv6Address);
        }
    }
}
