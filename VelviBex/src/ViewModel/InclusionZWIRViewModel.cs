/*
 * Collects the settings for including a ZWIR element, checks them, packs them into byte payloads
 * sent through ConToPcb.Singleton, waits for the matching status event, and on success writes the
 * chosen settings back into the ROM cells of the element given to the constructor. WhichType maps
 * that element's class id to a ZwirType, and that type picks the validation rules, the payload
 * layout and the settings written back. The network interface list needs
 * SendNetworkInterfacesQuery, then WaitForNetworkInterfacesReport (which stores the reply text),
 * then UpdateNetworkInterfaces; UpdateGateways fills the gateway list from other elements. The
 * combo-box handlers store the selections in private fields that IsDataValid, SendZwirInclusion
 * and UpdateRFMRegisteredStateInVE read later. Static getters read any element's ROM cells at
 * fixed offsets, and static lists map stored frequency and modulation bytes to display names.
 */
using System;
using System.Collections.Generic;
using System.Text;
using WELLERO.Model;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Collections.ObjectModel;
using System.Globalization;
using VelviBex.Model;
using System.ComponentModel;
using VelviBex.Utils;

namespace VelviBex.ViewModel
{
    /// <summary>
    /// PropertyChanged is raised only for IP6Address, PANID and FactoryPSK; the combo selections
    /// and GatewayData are plain state that raises no notification.
    /// </summary>
    public class InclusionZWIRViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Rebuilt by UpdateGateways; it holds only gateways whose interface and address cells are
        /// both non-blank.
        /// </summary>
        public ObservableCollection<GatewaysDataItem> GatewaysList { get; set; }
        /// <summary>
        /// Filled by UpdateNetworkInterfaces; each item's Value is its line position in the
        /// reported interface text.
        /// </summary>
        public ObservableCollection<DataItem> NetworkList { get; set; }

        /// <summary>
        /// Static and shared by every instance, built once by the static constructor; each Value is
        /// the byte stored in the frequency cell, e.g. "867.3 MHz" is stored as 102.
        /// </summary>
        public static ObservableCollection<DataItem> RadioChannelList { get; set; }
        public static ObservableCollection<DataItem> ModulationList { get; set; }

        /// <summary>
        /// Set by GatewaysChanged; the Module and multicast paths of SendZwirInclusion and
        /// UpdateRFMRegisteredStateInVE read it, while IsDataValid checks it for null only in the
        /// Module case.
        /// </summary>
        public GatewaysDataItem GatewayData { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        private void CatchPropertyChange(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        #region Data models
        /// <summary>
        /// Values come only from WhichType, which derives them from the element's class id.
        /// </summary>
        public enum ZwirType { Unknown = 0, GatewayUSB = 1, GatewayETH = 2, Module = 3, Muticast = 4 }

        /// <summary>
        /// Snapshot of one gateway element's ROM settings, built by UpdateGateways and later copied
        /// into a module's payload and cells.
        /// </summary>
        public class GatewaysDataItem
        {
            private int _value;
            private string _interface;
            private string _address;
            private byte _frequency;
            private byte _modulation;
            private uint _panid;
            /// <summary>
            /// Holds the gateway element's ObjectId; a module's GW_ID cell receives it on
            /// successful inclusion.
            /// </summary>
            private int _id;

            private int _classid;
            /// <summary>
            /// Lets SendZwirInclusion tell a USB gateway from an Ethernet one when building a
            /// module payload.
            /// </summary>
            public int ClassId { get { return _classid; } set { _classid = value; } }
            
            
            /// <summary>
            /// Position among the gateways that UpdateGateways actually added, so the values run
            /// 0..n-1 in list order.
            /// </summary>
            public int Value { get { return _value; } set { _value = value; } }
            public string Interface { get { return _interface; } set { _interface = value; } }
            public string Address { get { return _address; } set { _address = value; } }
            public byte Frequency { get { return _frequency; } set { _frequency = value; } }
            public byte Modulation { get { return _modulation; } set { _modulation = value; } }
            public uint Panid { get { return _panid; } set { _panid = value; } }
            public int ID { get { return _id; } set { _id = value; } }
            
            public override string ToString()
            {
                // Shows interface and address joined by " / ", e.g. "eth0 / fe80::1".
                return _interface + " / " + _address;
            }
        }

        /// <summary>
        /// Name/value pair for combo boxes; the lookups here match by Name or Value and take the
        /// first match.
        /// </summary>
        public class DataItem
        {
            //it is assumed that Name is unique
            private int _value;
            private string _name;
            public int Value { get { return _value; } set { _value = value; } }
            public string Name { get { return _name; } set { _name = value; } }
            public override string ToString()
            {
                return _name;
            }
        }

        #endregion
        #region Object zwir data - bitfields
        /// <summary>
        /// Cell indexes passed to GetROMCell; PANID is read as 4 bytes (ToUInt32), power as 2 bytes
        /// (ToInt16), and the GW_ID cell receives 4 bytes from an int.
        /// </summary>
        static int NETWORK_INTERFACE_OFFSET = 9;
        static int NETWORK_IPV6_ADDRESS_OFFSET = 10;
        static int RADIO_FREQUENCY_OFFSET = 11; //byte
        static int RADIO_MODULATION_OFFSET = 12; //byte
        static int PANID_OFFSET = 13; //int
        static int RADIO_POWER_OFFSET = 14;
        static int MAX_HOP_COUNT_OFFSET = 15; //byte
        static int GW_ID_OFFSET = 17;
        static int MA_PREFIX_OFFSET = 18;


        private VEInVDProperties ve = null;
        private VelviBex.Model.CorrelationsManager cm = null;
        #endregion

        /// <summary>
        /// Runs once, before the type is first used; the order of Add calls fixes the indexes used
        /// by GetRadioChannelIndex and GetModulationIndex, where index 2 is "867.3 MHz" and index 1
        /// is "QPSK".
        /// </summary>
        static InclusionZWIRViewModel()
        {
            //radio channel
            RadioChannelList = new ObservableCollection<DataItem>();
            RadioChannelList.Add(new DataItem() { Name = "865.3 MHz", Value = 100 });
            RadioChannelList.Add(new DataItem() { Name = "866.3 MHz", Value = 101 });
            RadioChannelList.Add(new DataItem() { Name = "867.3 MHz", Value = 102 });
            RadioChannelList.Add(new DataItem() { Name = "906 MHz", Value = 1 });
            RadioChannelList.Add(new DataItem() { Name = "908 MHz", Value = 2 });
            RadioChannelList.Add(new DataItem() { Name = "910 MHz", Value = 3 });
            RadioChannelList.Add(new DataItem() { Name = "912 MHz", Value = 4 });
            RadioChannelList.Add(new DataItem() { Name = "914 MHz", Value = 5 });
            RadioChannelList.Add(new DataItem() { Name = "916 MHz", Value = 6 });
            RadioChannelList.Add(new DataItem() { Name = "918 MHz", Value = 7 });
            RadioChannelList.Add(new DataItem() { Name = "920 MHz", Value = 8 });
            RadioChannelList.Add(new DataItem() { Name = "922 MHz", Value = 9 });
            RadioChannelList.Add(new DataItem() { Name = "924 MHz", Value = 10 });

            //modulation
            ModulationList = new ObservableCollection<DataItem>();
            ModulationList.Add(new DataItem() { Name = "BPSK", Value = 0 });
            ModulationList.Add(new DataItem() { Name = "QPSK", Value = 1 });
        }

        /// <summary>
        /// The PANID defaults to the text "0xCAAC"; it is set through the field, so no change event
        /// fires, and both lists stay empty until their Update methods run.
        /// </summary>
        public InclusionZWIRViewModel(VEInVDProperties ve, VelviBex.Model.CorrelationsManager cm)
        {
            NetworkList = new ObservableCollection<DataItem>();
            GatewaysList = new ObservableCollection<GatewaysDataItem>();
            panid = "0xCAAC";
            this.ve = ve;
            this.cm = cm;
        }
        
        /// <summary>
        /// USB gateways and multicast elements send nothing here; WaitForZwirInclusionStatus
        /// returns a success status for them without waiting.
        /// </summary>
        public void SendZwirInclusion()
        {
            switch (WhichType())
            {
                case ZwirType.GatewayUSB:
                    break;
                case ZwirType.GatewayETH:
                    // Ethernet gateway payload: ASCII interface, IPv6 and PSK, each followed by
                    // one zero byte, then PANID (4 bytes), frequency (2), power (2), modulation
                    // (1) and hop count (1), in BitConverter's machine byte order. Example: 4-char
                    // interface, 10-char address and 8-char PSK give 5+11+9+4+2+2+1+1 = 35 bytes.
                    byte[] network = System.Text.Encoding.ASCII.GetBytes(networkInterfaceData.Name);
                    byte[] ip6 = System.Text.Encoding.ASCII.GetBytes(ip6Address);
                    byte[] psk = System.Text.Encoding.ASCII.GetBytes(factoryPSK);
                    // Can throw on text that is not a valid number; IsDataValid runs the same
                    // parse first.
                    uint panidI = this.PanidToInt();
                    // The item's Value is widened to two bytes, so 102 is sent as a ushort.
                    ushort freq = (ushort)radioChannelData.Value;
                    short pwr = GetPower();
                    byte hop = GetMaxHopCount();
                    byte mod = (byte)modulationData.Value;
                    int size = network.Length + 1 + ip6.Length + 1 + psk.Length + 1 + sizeof(uint) + sizeof(ushort) + sizeof(short) + sizeof(byte) + sizeof(byte);
                    byte[] data = new byte[size];
                    int pos = 0;
                    Buffer.BlockCopy(network, 0, data, pos, network.Length);
                    // The extra +1 skips one byte, which keeps the zero separator that the newly
                    // allocated array already holds.
                    pos += network.Length + 1;
                    Buffer.BlockCopy(ip6, 0, data, pos, ip6.Length);
                    pos += ip6.Length + 1;
                    Buffer.BlockCopy(psk, 0, data, pos, psk.Length);
                    pos += psk.Length + 1;
                    Buffer.BlockCopy(BitConverter.GetBytes(panidI), 0, data, pos, sizeof(uint));
                    pos += sizeof(uint);
                    Buffer.BlockCopy(BitConverter.GetBytes(freq), 0, data, pos, sizeof(ushort));
                    pos += sizeof(ushort);
                    Buffer.BlockCopy(BitConverter.GetBytes(pwr), 0, data, pos, sizeof(short));
                    pos += sizeof(short);
                    // Modulation is placed before hop count, the same as in the USB-module
                    // payload.
                    data[pos++] = mod;
                    data[pos] = hop;
                    ConToPcb.Singleton.SendZwirGatewayInclusion(data);
                    break;
                case ZwirType.Module:
                    // Module behind a USB gateway: same layout as the Ethernet gateway payload,
                    // but the interface, PANID, frequency and modulation come from the selected
                    // gateway's snapshot. The IPv6 address and PSK come from this view, and power
                    // and hop count from this element's own cells; it is sent with flag true.
                    if (GatewayData.ClassId == Consts.ZWIR_USB_GATEWAY_CLASS_ID) //usb
                    {
                        byte[] network_m = System.Text.Encoding.ASCII.GetBytes(GatewayData.Interface);
                        byte[] ip6_m = System.Text.Encoding.ASCII.GetBytes(this.ip6Address);
                        byte[] psk_m = System.Text.Encoding.ASCII.GetBytes(factoryPSK);
                        uint panidI_m = GatewayData.Panid;
                        ushort freq_m = GatewayData.Frequency;
                        byte mod_m = GatewayData.Modulation;
                        short pwr_m = GetPower();
                        byte hop_m = GetMaxHopCount();
                        int size_m = network_m.Length + 1 + ip6_m.Length + 1 + psk_m.Length + 1 + sizeof(uint) + sizeof(ushort) + sizeof(short) + sizeof(byte) + sizeof(byte);
                        byte[] data_m = new byte[size_m];
                        // pos was declared in the Ethernet case; a variable declared in one case
                        // section is in scope for the whole switch block but is not assigned on
                        // this path, so it is set here.
                        pos = 0;
                        Buffer.BlockCopy(network_m, 0, data_m, pos, network_m.Length);
                        pos += network_m.Length + 1;
                        Buffer.BlockCopy(ip6_m, 0, data_m, pos, ip6_m.Length);
                        pos += ip6_m.Length + 1;
                        Buffer.BlockCopy(psk_m, 0, data_m, pos, psk_m.Length);
                        pos += psk_m.Length + 1;
                        Buffer.BlockCopy(BitConverter.GetBytes(panidI_m), 0, data_m, pos, sizeof(uint));
                        pos += sizeof(uint);
                        Buffer.BlockCopy(BitConverter.GetBytes(freq_m), 0, data_m, pos, sizeof(ushort));
                        pos += sizeof(ushort);
                        Buffer.BlockCopy(BitConverter.GetBytes(pwr_m), 0, data_m, pos, sizeof(short));
                        pos += sizeof(short);
                        data_m[pos++] = mod_m;
                        data_m[pos] = hop_m;
                        ConToPcb.Singleton.SendZwirModuleInclusion(true, data_m);
                    }
                    else
                    {
                        // Module behind an Ethernet gateway: no radio fields. The gateway's
                        // address string follows the interface, and the tail is only power (2
                        // bytes) and hop count (1). Example: 4+10+10+8 chars give 5+11+11+9+2+1 =
                        // 39 bytes, sent with flag false.
                        byte[] network_m = System.Text.Encoding.ASCII.GetBytes(GatewayData.Interface);
                        byte[] meta_m = System.Text.Encoding.ASCII.GetBytes(GatewayData.Address);
                        byte[] ip6_m = System.Text.Encoding.ASCII.GetBytes(this.ip6Address);
                        byte[] psk_m = System.Text.Encoding.ASCII.GetBytes(factoryPSK);                        
                        short pwr_m = GetPower();
                        byte hop_m = GetMaxHopCount();
                        int size_m = network_m.Length + 1 + meta_m.Length + 1 + ip6_m.Length + 1 + psk_m.Length + 1 + sizeof(short) + sizeof(byte);
                        byte[] data_m = new byte[size_m];
                        pos = 0;
                        Buffer.BlockCopy(network_m, 0, data_m, pos, network_m.Length);
                        pos += network_m.Length + 1;
                        Buffer.BlockCopy(meta_m, 0, data_m, pos, meta_m.Length);
                        pos += meta_m.Length + 1;
                        Buffer.BlockCopy(ip6_m, 0, data_m, pos, ip6_m.Length);
                        pos += ip6_m.Length + 1;
                        Buffer.BlockCopy(psk_m, 0, data_m, pos, psk_m.Length);
                        pos += psk_m.Length + 1;
                        Buffer.BlockCopy(BitConverter.GetBytes(pwr_m), 0, data_m, pos, sizeof(short));
                        pos += sizeof(short);
                        data_m[pos] = hop_m;
                        ConToPcb.Singleton.SendZwirModuleInclusion(false, data_m);
                    }
                    break;
                case ZwirType.Muticast:
                    break;
            }
        }

        /// <summary>
        /// For USB gateways and multicast elements, returns true at once with a single zero byte.
        /// Ethernet gateways and modules block on their own status event for up to timeout, and
        /// doBreak is passed through to WaitForEvent. retData stays null unless the result is
        /// success, and Unknown returns false.
        /// </summary>
        public bool WaitForZwirInclusionStatus(out byte[] retData, TimeSpan timeout, ref bool doBreak)
        {
            byte[] data = null;
            retData = null;
            bool success = false;
            switch (WhichType())
            {
                case ZwirType.GatewayUSB:
                    data = new byte[1];
                    data[0] = 0;
                    success = true;
                    break;
                case ZwirType.GatewayETH:
                    success = ConToPcb.Singleton.WaitForEvent(RecCommandsEvents.ZwirGatewayInclusionStatus, timeout, out data, ref doBreak);
                    break;
                case ZwirType.Module:
                    success = ConToPcb.Singleton.WaitForEvent(RecCommandsEvents.ZwirModuleInclusionStatus, timeout, out data, ref doBreak);
                    break;
                case ZwirType.Muticast:
                    success = true;
                    data = new byte[1];
                    data[0] = 0;
                    break;
            }
            if (success)
            {
                retData = data;
            }
            return success;
        }

        public void UpdateRFMRegisteredStateInVE(bool successful)
        {
            // The Tag is written for both outcomes: 1 on success, 0 on failure.
            byte data = successful ? (byte)0x01 : (byte)0;
            ve.StandardROMObjectProperties.Tag = (short)data;
            if (successful)
            {
                // USB gateways and Unknown have no case here, so on success they get only the IPv6
                // address written below.
                switch (WhichType())
                {
                    case ZwirType.GatewayETH:
                        // Writes the same combo selections and parsed PANID that SendZwirInclusion
                        // sent for an Ethernet gateway.
                        this.SetInterface(networkInterfaceData.Name);
                        this.SetFrequency((byte)radioChannelData.Value);
                        this.SetModulation((byte)modulationData.Value);
                        this.SetPanid(PanidToInt());
                        break;
                    case ZwirType.Module:
                    case ZwirType.Muticast:
                        // Modules and multicast elements copy the selected gateway's radio
                        // settings and its object id.
                        this.SetInterface(GatewayData.Interface);
                        this.SetFrequency(GatewayData.Frequency);
                        this.SetModulation(GatewayData.Modulation);
                        this.SetPanid(GatewayData.Panid);
                        this.SetGwId(GatewayData.ID);
                        break;
                }
                // Runs for every type on success; with the interface cell it makes IsIncluded true
                // for gateways and modules.
                this.SetIPv6Address(this.ip6Address);
            }
        }

        private string ip6Address;
        public string IP6Address
        {
            get { return ip6Address; }
            // GenerateMulticastAddress sets this property rather than the field, so bound views
            // see the new value.
            set { ip6Address = value; CatchPropertyChange("IP6Address"); }
        }

        internal void NetworkAdapterChanged(System.Windows.Controls.ComboBox combo1)
        {
            // Stores whatever the combo holds, including null when nothing is selected;
            // IsDataValid checks it for null.
            networkInterfaceData = (DataItem)combo1.SelectedItem;
        }

        DataItem networkInterfaceData = null;

        DataItem radioChannelData = null;

        DataItem modulationData = null;

        /// <summary>
        /// PANID as text; PanidToInt accepts either "0x"/"0X"-prefixed hex or plain decimal.
        /// </summary>
        string panid;
        public string PANID {
            get { return panid; }
            set { panid = value; CatchPropertyChange("PANID"); }
        }

        /// <summary>
        /// IsDataValid replaces a blank value with a fixed default string, writing the field
        /// directly so no change event fires.
        /// </summary>
        string factoryPSK;
        public string FactoryPSK
        {
            get { return factoryPSK; }
            set { factoryPSK = value; CatchPropertyChange("FactoryPSK"); }
        }

        internal void RadioChannelChanged(System.Windows.Controls.ComboBox combo1)
        {
            radioChannelData = (DataItem)combo1.SelectedItem;
        }

        internal void ModulationChanged(System.Windows.Controls.ComboBox combo1)
        {
            modulationData = (DataItem)combo1.SelectedItem;
        }

        internal void SendNetworkInterfacesQuery()
        {
            // Only sends the request; WaitForNetworkInterfacesReport receives the reply.
            ConToPcb.Singleton.SendNetworkInterfacesQuery();
        }

        internal void UpdateNetworkInterfaces()
        {
            // Needs the text stored by WaitForNetworkInterfacesReport. Splits on CRLF or LF and
            // drops empty lines, e.g. "eth0\r\nwlan0\n\n" gives eth0 (Value 0) and wlan0 (Value
            // 1).
            List<string> networkAdapters = new List<string>(networksString.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries));
            int index = 0;
            NetworkList.Clear();
            foreach (var entry in networkAdapters)
            {
                NetworkList.Add(new DataItem() { Name = entry, Value = index });
                index++;
            }
        }

        private string networksString;

        /// <summary>
        /// Throws "NoInterfaces" when WaitForEvent leaves data null; otherwise it stores the ASCII
        /// text and returns WaitForEvent's result.
        /// </summary>
        internal bool WaitForNetworkInterfacesReport(TimeSpan timeSpan, ref bool iDoBreak)
        {
            byte[] data;
            var result = ConToPcb.Singleton.WaitForEvent(RecCommandsEvents.NetworkInterfacesReport, timeSpan, out data, ref iDoBreak);
            if (data == null)
            {
                throw new Exception("NoInterfaces");
            }
            networksString = System.Text.Encoding.ASCII.GetString(data);
            return result;
        }

        internal int GetNetworkIndex(string networkInterface)
        {
            int index;
            try
            {
                // Pairs each item with its position and takes the first whose Name matches; First
                // throws when none matches, so an unknown or empty name yields index 0.
                index = NetworkList.Select((item, i) => new { Item = item, Index = i }).First(x => x.Item.Name == networkInterface).Index;
            }
            catch(Exception)
            {
                index = 0;
            }
            return index;
        }

        internal void GatewaysChanged(ComboBox combo1)
        {
            GatewayData = (GatewaysDataItem)combo1.SelectedItem;
        }

        public int ClassID
        {
            get { return ve.StandardROMObjectProperties.Class; }
        }

        /// <summary>
        /// Scans every value in cm.IdsToReferences for ZWIR-protocol elements that WhichType
        /// classes as USB or Ethernet gateways.
        /// </summary>
        internal void UpdateGateways()
        {
            GatewaysList.Clear();
            int x = 0;
            foreach (IRomObject riom in cm.IdsToReferences.Values)
            {
                if (riom is VEInVDProperties)
                {
                    VEInVDProperties v = (VEInVDProperties)riom;
                    if (v.StandardROMObjectProperties.Protocol == VEProtocol.ZWIR.ToString())
                    {
                        if (WhichType(v) == ZwirType.GatewayETH || WhichType(v) == ZwirType.GatewayUSB)
                        {
                            var data = new GatewaysDataItem()
                            {
                                Interface = GetInterface(v),
                                Address = GetIPv6Address(v),
                                Frequency = GetFrequencyValue(v),
                                Modulation = GetModulationValue(v),
                                Panid = GetPanid(v),
                                ID = v.StandardROMObjectProperties.ObjectId,
                                ClassId = v.StandardROMObjectProperties.Class,
                                Value = x
                            };
                            // Gateways with a blank address or interface, meaning not yet
                            // included, are skipped and don't use up a Value number.
                            if (!string.IsNullOrWhiteSpace(data.Address) && !string.IsNullOrWhiteSpace(data.Interface))
                            {
                                GatewaysList.Add(data);
                                x++;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks run in order: the exact USB and Ethernet gateway ids first, then above 500 for
        /// multicast, then above 100 for modules. For example, 600 gives Muticast, 150 gives Module
        /// and 100 gives Unknown.
        /// </summary>
        private ZwirType WhichType(VEInVDProperties ve)
        {
            if (ve.StandardROMObjectProperties.Class == Consts.ZWIR_USB_GATEWAY_CLASS_ID)
            {
                return ZwirType.GatewayUSB;
            }
            else if (ve.StandardROMObjectProperties.Class == Consts.ZWIR_ETH_GATEWAY_CLASS_ID)
            {
                return ZwirType.GatewayETH;
            }
            else if (ve.StandardROMObjectProperties.Class > 500)
            {
                return ZwirType.Muticast;
            }
            else if (ve.StandardROMObjectProperties.Class > 100)
            {
                return ZwirType.Module;
            }
            else
            {
                return ZwirType.Unknown;
            }
        }

        public ZwirType WhichType()
        {
            return WhichType(ve);
        }

        /// <summary>
        /// The getter writes a default PSK when it is blank, so the PSK checks after it always
        /// pass. USB gateways need only a parseable PANID; Ethernet gateways also need an interface
        /// and an IPv6 address. Modules need a selected gateway with an interface and address, plus
        /// an IPv6 address; multicast needs only the IPv6 address; Unknown is false.
        /// </summary>
        public bool IsDataValid
        {
            get
            {
                if (string.IsNullOrWhiteSpace(this.factoryPSK))
                {
                    factoryPSK = "FACTORY_PSK_PLACEHOLDER";
                }
                switch (WhichType())
                {
                    case ZwirType.GatewayUSB:
                        try
                        {
                            this.PanidToInt();
                        }
                        catch (Exception)
                        {
                            return false;
                        }
                        if (!string.IsNullOrWhiteSpace(factoryPSK))
                        {
                            return true;
                        }                        
                        break;
                    case ZwirType.GatewayETH:                        
                        try
                        {
                            this.PanidToInt();
                        }
                        catch (Exception)
                        {
                            return false;
                        }
                        if (this.networkInterfaceData != null &&
                            !string.IsNullOrWhiteSpace(this.networkInterfaceData.Name) &&
                            !string.IsNullOrWhiteSpace(this.ip6Address) &&
                            !string.IsNullOrWhiteSpace(this.factoryPSK))
                        {
                            return true;
                        }
                        break;
                    case ZwirType.Module:
                        if (this.GatewayData != null &&
                            !string.IsNullOrWhiteSpace(this.GatewayData.Interface) &&
                            !string.IsNullOrWhiteSpace(this.GatewayData.Address) &&
                            !string.IsNullOrWhiteSpace(this.factoryPSK) &&
                            !string.IsNullOrWhiteSpace(this.ip6Address))
                        {
                            return true;
                        }
                        break;
                    case ZwirType.Muticast:
                        if (!string.IsNullOrWhiteSpace(this.ip6Address))
                        {
                            return true;
                        }
                        break;
                }
                return false;
            }
        }

        /// <summary>
        /// "0xCAAC" drops its prefix and parses as hex to 51884, while "1234" parses as decimal
        /// 1234. Bad text, or a value above uint.MaxValue, throws out to the caller.
        /// </summary>
        private uint PanidToInt()
        {
            if (panid.StartsWith("0x") || panid.StartsWith("0X"))
            {
                string s = panid.Substring(2);
                return UInt32.Parse(s, NumberStyles.HexNumber);
            }
            else
            {
                return UInt32.Parse(panid);
            }
        }

        internal static string GetInterface(VEInVDProperties v)
        {
            // Decodes the cell as ASCII and trims trailing zero bytes, so a zero-padded cell
            // yields the bare text.
            return System.Text.Encoding.ASCII.GetString(v.VE.GetROMCell(NETWORK_INTERFACE_OFFSET).Value).TrimEnd(new char[] { '\0' });
        }

        internal static bool IsIncluded(VEInVDProperties v)
        {
            // An element counts as included once its interface cell holds text, which
            // UpdateRFMRegisteredStateInVE writes on success.
            return !String.IsNullOrEmpty(GetInterface(v));
        }

        internal static string GetIPv6Address(VEInVDProperties v)
        {
            return System.Text.Encoding.ASCII.GetString(v.VE.GetROMCell(NETWORK_IPV6_ADDRESS_OFFSET).Value).TrimEnd(new char[] { '\0' });
        }

        internal static byte GetModulationValue(VEInVDProperties v)
        {
            // Only the first byte of the cell is used.
            return v.VE.GetROMCell(RADIO_MODULATION_OFFSET).Value[0];
        }

        internal static string GetModulationName(VEInVDProperties v)
        {
            // Maps the stored byte to a display name, or "" when no item has that value.
            foreach (DataItem item in ModulationList)
            {
                if (item.Value == (v.VE.GetROMCell(RADIO_MODULATION_OFFSET).Value[0]))
                {
                    return item.Name;
                }
            }
            return "";
        }

        internal static byte GetFrequencyValue(VEInVDProperties v)
        {
            return v.VE.GetROMCell(RADIO_FREQUENCY_OFFSET).Value[0];
        }

        internal static string GetFrequencyName(VEInVDProperties v)
        {
            // Maps the stored frequency byte to a display name such as "906 MHz" for 1, or "" when
            // no item matches.
            foreach (DataItem item in RadioChannelList)
            {
                if (item.Value == (v.VE.GetROMCell(RADIO_FREQUENCY_OFFSET).Value[0]))
                {
                    return item.Name;
                }
            }
            return "";
        }

        internal static uint GetPanid(VEInVDProperties v)
        {
            // Reads the first four bytes in machine order, the same order SetPanid writes.
            return BitConverter.ToUInt32(v.VE.GetROMCell(PANID_OFFSET).Value, 0);
        }

        private byte GetMaxHopCount()
        {
            // Hop count and power come from this element's own cells, not from user input.
            return ve.VE.GetROMCell(MAX_HOP_COUNT_OFFSET).Value[0];
        }

        private short GetPower()
        {
            return BitConverter.ToInt16(ve.VE.GetROMCell(RADIO_POWER_OFFSET).Value, 0);
        }

        private void SetPanid(uint iPanid)
        {
            // Replaces the whole cell array; SetGwId does the same with the 4 bytes of an int.
            ve.VE.GetROMCell(PANID_OFFSET).Value = BitConverter.GetBytes(iPanid);
        }

        private void SetGwId(int id)
        {
            ve.VE.GetROMCell(GW_ID_OFFSET).Value = BitConverter.GetBytes(id);
        }

        private void SetModulation(byte val)
        {
            // Writes into the cell's existing array at index 0, so the cell must already hold at
            // least one byte; SetFrequency does the same.
            ve.VE.GetROMCell(RADIO_MODULATION_OFFSET).Value[0] = val;
        }

        private void SetFrequency(byte val)
        {
            ve.VE.GetROMCell(RADIO_FREQUENCY_OFFSET).Value[0] = val;
        }

        private void SetInterface(string s)
        {
            // Replaces the cell with the exact ASCII bytes and adds no trailing zero; the getters
            // trim zeros anyway.
            ve.VE.GetROMCell(NETWORK_INTERFACE_OFFSET).Value = System.Text.Encoding.ASCII.GetBytes(s);
        }

        private void SetIPv6Address(string s)
        {
            ve.VE.GetROMCell(NETWORK_IPV6_ADDRESS_OFFSET).Value = System.Text.Encoding.ASCII.GetBytes(s);
        }

        internal string GetIPv6Address()
        {
            return GetIPv6Address(this.ve);
        }

        /// <summary>
        /// Returns the list position of the stored modulation, for preselecting a combo; falls back
        /// to 1 ("QPSK") when the element isn't included or the value isn't listed.
        /// </summary>
        internal int GetModulationIndex()
        {
            if (IsIncluded(this.ve))
            {
                int i = 0;
                foreach (DataItem item in ModulationList)
                {
                    if (item.Value == (ve.VE.GetROMCell(RADIO_MODULATION_OFFSET).Value[0]))
                    {
                        return i;
                    }
                    i++;
                }
            }
            return 1;
        }

        /// <summary>
        /// Unlike GetModulationIndex, this has no inclusion check; an unlisted byte falls back to
        /// index 2 ("867.3 MHz").
        /// </summary>
        internal int GetRadioChannelIndex()
        {
            int i = 0;
            foreach (DataItem item in RadioChannelList)
            {
                if (item.Value == (ve.VE.GetROMCell(RADIO_FREQUENCY_OFFSET).Value[0]))
                {
                    return i;
                }
                i++;
            }
            return 2;
        }

        internal int GetNetworkIndex()
        {
            // Looks up this element's stored interface in NetworkList, giving 0 when it is absent.
            return GetNetworkIndex(System.Text.Encoding.ASCII.GetString(ve.VE.GetROMCell(NETWORK_INTERFACE_OFFSET).Value).TrimEnd(new char[] { '\0' }));
        }

        /// <summary>
        /// Formats the stored PANID as uppercase hex without a prefix, e.g. 51884 gives "CAAC"; a
        /// zero PANID gives "".
        /// </summary>
        internal string GetPanid()
        {
            uint panid = GetPanid(this.ve);
            if (panid != 0)
            {
                return panid.ToString("X");
            }
            else return "";
        }

        internal string GetGatewayInterface()
        {
            return GatewayData.Interface;
        }

        /// <summary>
        /// Only multicast elements read the prefix cell; every other type gets "".
        /// </summary>
        private string GetMulticastAddressPrefix()
        {
            if (WhichType() == ZwirType.Muticast)
            {
                return System.Text.Encoding.ASCII.GetString(ve.VE.GetROMCell(MA_PREFIX_OFFSET).Value).TrimEnd(new char[] { '\0' });
            }
            else return "";
        }

        /// <summary>
        /// Appends the object id in uppercase hex to the prefix, e.g. prefix "ff15::" with id 26
        /// gives "ff15::1A".
        /// </summary>
        internal string GenerateMulticastAddress()
        {            
            IP6Address = this.GetMulticastAddressPrefix() + ve.StandardROMObjectProperties.ObjectId.ToString("X");
            return this.ip6Address;
        }
    }
}
