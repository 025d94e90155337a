/*
 * Holds a ZWIR gateway's network settings (interface, IPv6 address, PAN id, radio channel and
 * modulation) and includes the gateway through ConToPcb. The settings come either from the
 * gateway's ROM cells or from a gateway id plus defaults; in the second case the PAN id is derived
 * from the IPv6 address. Include packs the settings into one byte packet, sends it, waits for a
 * one-byte status event and turns the result into an ExecutionStatus. Once Registered(true) has
 * set the ROM tag to 1, UpdateRom writes the settings back into the VE's ROM. The channel and
 * modulation choices are static lists shared by every instance.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using VelviBex.Model;
using VelviBex.AddModule.View;
using WELLERO.Model;
using VelviBex.AddModule.DataObjects;

namespace VelviBex.AddModule.DataObjects
{
    public class ZwirGateway : ZwirDevice
    {
        #region Private Constants
        /// <summary>
        /// These are list positions, not Values: index 3 is "867.3 MHz" (Value 102) and index 1 is
        /// QPSK (Value 1).
        /// </summary>
        private static int DEFAULT_RADIO_CHANNEL_ID = 3;
        private static int DEFAULT_MODULATION_ID = 1;
        #endregion

        #region Private Members
        private uint panID;
        private NameValuePair _radioChannel;
        private NameValuePair _modulation;
        #endregion

        #region Public members
        /// <summary>
        /// Static and shared by all instances. The default indexes and the Index methods depend on
        /// entry order, so reordering a list changes what they pick.
        /// </summary>
        public static ObservableCollection<NameValuePair> RadioChannelList{ get; set;}
        public static ObservableCollection<NameValuePair> ModulationList{get;set;}
        #endregion

        #region Public static methods
		/// <summary>
		/// Returns the first entry whose Value equals the ROM modulation byte. A null ve, or a byte
		/// with no match, gives QPSK at the default index.
		/// </summary>
		internal static NameValuePair GetModulation(VEProperties ve)
		{
			if (ve!=null) {
				foreach(NameValuePair m in ModulationList) {
					if (m.Value ==ve.GetROMCell(RADIO_MODULATION_OFFSET).Value[0])
						return m;
				}
			}
			return ModulationList[DEFAULT_MODULATION_ID];
		}

		/// <summary>
		/// The same lookup for the channel byte: byte 101 gives "866.3 MHz". A null ve, or an
		/// unknown byte such as 50, gives the index-3 default.
		/// </summary>
		internal static NameValuePair GetRadioChannel(VEProperties ve)
		{
			if (ve!=null) {
				foreach(NameValuePair c in RadioChannelList) {
					if (c.Value ==ve.GetROMCell(RADIO_CHANNEL_OFFSET).Value[0])
						return c;
				}
			}
			return RadioChannelList[DEFAULT_RADIO_CHANNEL_ID];
		}
        #endregion

		#region Internal static methods
		/// <summary>
		/// Returns the list position, not the Value. An unmatched value gives the default index,
		/// and p must be non-null.
		/// </summary>
		internal static int GetModulationIndex (NameValuePair p)
		{
			int counter = 0;
			foreach(NameValuePair m in ModulationList) {
				if (m.Value == p.Value)
					return counter;
				counter++;
			}
			return DEFAULT_MODULATION_ID;
		}

		/// <summary>
		/// Reads the ROM byte only when IsIncluded(ve) holds; otherwise it returns the default
		/// index without touching the cell.
		/// </summary>
		internal static int GetModulationIndex (VEProperties ve)
		{
			if (IsIncluded(ve)) {
				int counter = 0;
				foreach(NameValuePair m in ModulationList) {
					if (m.Value==ve.GetROMCell(RADIO_MODULATION_OFFSET).Value[0])
						return counter;
					counter++;
				}
			}
			return DEFAULT_MODULATION_ID;
		}

		/// <summary>
		/// For channels, position and Value differ: Value 1 ("906 MHz") is at position 4.
		/// </summary>
		internal static int GetRadioChannelIndex (NameValuePair p)
		{
			int counter = 0;
			foreach(NameValuePair c in RadioChannelList) {
				if (c.Value == p.Value)
					return counter;
				counter++;
			}
			return DEFAULT_RADIO_CHANNEL_ID;
		}

		/// <summary>
		/// Reads the ROM cell with no guard, so ve must be non-null.
		/// </summary>
		internal static int GetRadioChannelIndex(VEProperties ve)
		{
			int counter = 0;
			foreach(NameValuePair c in RadioChannelList) {
				if (ve.GetROMCell(RADIO_CHANNEL_OFFSET).Value[0] == c.Value)
					return counter;
				counter++;
			}
			return DEFAULT_RADIO_CHANNEL_ID;
		}
		#endregion

		static ZwirGateway() {
			ZwirGateway.RadioChannelList = new ObservableCollection<NameValuePair>();
			ZwirGateway.RadioChannelList.Add( new NameValuePair{ Name = "868.3 MHz", Value=0});
			ZwirGateway.RadioChannelList.Add( new NameValuePair{ Name = "865.3 MHz", Value=100});
			ZwirGateway.RadioChannelList.Add( new NameValuePair{ Name = "866.3 MHz", Value=101});
			ZwirGateway.RadioChannelList.Add( new NameValuePair{ Name = "867.3 MHz", Value=102});
			ZwirGateway.RadioChannelList.Add( new NameValuePair{ Name = "906 MHz", Value=1});
			ZwirGateway.RadioChannelList.Add( new NameValuePair{ Name = "908 MHz", Value=2});
			ZwirGateway.RadioChannelList.Add( new NameValuePair{ Name = "910 MHz", Value=3});
			ZwirGateway.RadioChannelList.Add( new NameValuePair{ Name = "912 MHz", Value=4});
			ZwirGateway.RadioChannelList.Add( new NameValuePair{ Name = "914 MHz", Value=5});
			ZwirGateway.RadioChannelList.Add( new NameValuePair{ Name = "916 MHz", Value=6});
			ZwirGateway.RadioChannelList.Add( new NameValuePair{ Name = "918 MHz", Value=7});
			ZwirGateway.RadioChannelList.Add( new NameValuePair{ Name = "920 MHz", Value=8});
			ZwirGateway.RadioChannelList.Add( new NameValuePair{ Name = "922 MHz", Value=9});
			ZwirGateway.RadioChannelList.Add( new NameValuePair{ Name = "924 MHz", Value=10});

			ZwirGateway.ModulationList = new ObservableCollection<NameValuePair>();
			ZwirGateway.ModulationList.Add(new NameValuePair{ Name ="BPSK", Value=0});
			ZwirGateway.ModulationList.Add(new NameValuePair{ Name ="QPSK", Value=1});
		}

		
        /// <summary>
        /// Reads the interface, address, channel, modulation and PAN id from the ROM cells, and the
        /// ids from the standard ROM properties. With a null argument nothing is set, so
        /// RadioChannel, Modulation and veInVDProperties stay null, and SendInclusion and UpdateRom
        /// dereference all three.
        /// </summary>
        public ZwirGateway(VEInVDProperties veinvd) {
			if (veinvd!=null) {
				this.NetworkInterface = GetInterface(veinvd.VE);
				this.IPv6Address =GetIPv6Address(veinvd.VE);
				this.RadioChannel =GetRadioChannel(veinvd.VE);
				this.Modulation = GetModulation(veinvd.VE);
				this.PanID = GetPanid(veinvd.VE);
				this.ObjectID = veinvd.StandardROMObjectProperties.ObjectId;
				this.ClassID = veinvd.StandardROMObjectProperties.Class;
				this.veInVDProperties = veinvd;
			}
		}

        /// <summary>
        /// GatewayID must be set first. It splits the id into interface and address, and
        /// PanIDFromIP then derives the PAN id from that address. Channel and modulation take the
        /// list defaults.
        /// </summary>
        public ZwirGateway(GatewayData g)
        {
            VEProperties v = g.ViewModel.VEProperties;
			this.VeInVDFromCloneVE(v);

			this.GatewayID = g.GatewayId;
			this.PanIDFromIP();
			this.RadioChannel = GetRadioChannel (null);
			this.Modulation = GetModulation(null);
        }

        public ZwirGateway()
        {
			// Derives the PAN id from the address as ZwirDevice initialized it; if parsing fails,
			// DEFAULT_PAN_ID is used.
			this.PanIDFromIP();
			this.RadioChannel = GetRadioChannel (null);
			this.Modulation = GetModulation(null);
        }

        /// <summary>
        /// The base copies the common fields. Channel and modulation come from the copied VE's ROM
        /// when there is one, otherwise from the defaults. The PAN id is re-derived from the
        /// address, because PanID lives in this class.
        /// </summary>
        public ZwirGateway(ZwirDevice device) : base(device) {
			VEProperties ve =null;
			if (this.veInVDProperties!=null) {
				ve=this.veInVDProperties.VE;
			} 
			this.RadioChannel = GetRadioChannel(ve);
			this.Modulation = GetModulation(ve);
			PanIDFromIP();
		}

        /// <summary>
        /// Joins the last two colon groups and parses them as hex: "fd00::12:34" gives "1234" =
        /// 0x1234 = 4660. The groups are joined without padding, so "fd00::1:2" gives 0x12 = 18. An
        /// address with no colon is parsed whole. A null address, non-hex text or more than eight
        /// hex digits throws inside the try and leaves DEFAULT_PAN_ID.
        /// </summary>
        private void PanIDFromIP()
        {
            try
            {
                string[] ss = IPv6Address.Split(':');
                if (ss.Length > 1)
                {
                    PanID = Convert.ToUInt32(ss[ss.Length - 2] + ss[ss.Length - 1], 16);
                }
                else
                {
                    PanID = Convert.ToUInt32(ss[ss.Length - 1], 16);
                }
            }
            catch (Exception)
            {
                PanID = DEFAULT_PAN_ID;
            }
        }

		/// <summary>
		/// Formatted as address%interface, or as the interface alone when the address is empty:
		/// "fe80::1" on "eth0" gives "fe80::1%eth0". The setter reverses this. "eth0" alone clears
		/// the address, and in "a%b%c" the part after the second '%' is dropped. A null value
		/// throws on Split.
		/// </summary>
		public string GatewayID {
			get {
				string s = this.NetworkInterface;
				if (!String.IsNullOrEmpty(this.IPv6Address)) s =  this.IPv6Address+"%"+s;
				return s;
			}
			set {
				string [] ss= value.Split(new char[] { '%' });
				if (ss.Length==1) {
					this.NetworkInterface = ss[0];
					this.IPv6Address="";
				} else if (ss.Length>1) {
					this.NetworkInterface=ss[1];
					this.IPv6Address=ss[0];
				}
			}
		}

		public override string ToString ()
		{
			return this.NetworkInterface+"/"+this.IPv6Address;
		}

        #region Public Properties
        public uint PanID
        {
            get { return panID; }
            set { panID = value; }
        }

		/// <summary>
		/// Shown as 0x followed by upper-case hex, e.g. 4660 as "0x1234". Input with a 0x or 0X
		/// prefix is parsed as hex and anything else as decimal, so "1234" sets 1234, not 0x1234.
		/// Unparsable text throws out of the setter.
		/// </summary>
		public string PanIDString {
			get {
				return "0x"+panID.ToString("X");
			}
			set {
				if (value.StartsWith("0x")||value.StartsWith("0X")) {
					panID = Convert.ToUInt32(value,16);
				} else {
						panID = Convert.ToUInt32(value,10);
				}
			}
		}

		public NameValuePair RadioChannel {
			get {
				return this._radioChannel;
			}
			set {
				this._radioChannel = value;
			}
		}

		public NameValuePair Modulation {
			get {
				return this._modulation;
			}
			set {
				this._modulation = value;
			}
		}
        #endregion

        /// <summary>
        /// A USB gateway needs only a nonzero PAN id. An Ethernet gateway also needs a non-blank
        /// interface, IPv6 address and factory key. Any other ZwirType is invalid.
        /// </summary>
        public override bool IsDataValid()
        {
            if (this.WhichType() == ZwirType.GatewayUSB)
            {
                if (this.PanID != 0) return true;
            } else if (this.WhichType() == ZwirType.GatewayETH) { 
                if (this.PanID > 0 && !String.IsNullOrWhiteSpace(this.NetworkInterface) && !String.IsNullOrWhiteSpace(this.IPv6Address) && !String.IsNullOrWhiteSpace(this.FactoryPSK)) return true;
            }
            return false;
        }

        /// <summary>
        /// Packet fields, in order: interface, IPv6 address and passphrase as ASCII, each followed
        /// by one zero byte (the array starts zeroed and i skips that byte). Then come the PAN id
        /// (4 bytes), channel (2), power (2), modulation (1) and max hop count (1), with numbers in
        /// BitConverter's host byte order. With "usb0", "fd00::1" and an empty key the packet is 5
        /// + 8 + 1 + 10 = 24 bytes.
        /// </summary>
        private void SendInclusion()
        {
            byte[] ba_network_interface = ASCIIEncoding.ASCII.GetBytes(this.NetworkInterface);
            byte[] ba_ipv6url = ASCIIEncoding.ASCII.GetBytes(this.IPv6Address);
            // The form asks no key for a USB gateway; it is then sent empty.
            byte[] ba_passphrase = ASCIIEncoding.ASCII.GetBytes(this.FactoryPSK ?? string.Empty);
            UInt16 radioChannel = (ushort)this.RadioChannel.Value;
            Int16 power = ZwirDevice.GetPower(this.veInVDProperties.VE);
            byte maxhopcount = ZwirDevice.GetMaxHopCount (this.veInVDProperties.VE);
            byte modulation = (byte)this.Modulation.Value;
            int packageLength = ba_network_interface.Length + 1 + ba_ipv6url.Length + 1 + ba_passphrase.Length + 1 + 4 + 2 + 2 + 1+1;
                byte[] data = new byte[packageLength];
                int i = 0;
            Buffer.BlockCopy(ba_network_interface, 0, data, i, ba_network_interface.Length); i += ba_network_interface.Length + 1;
				Buffer.BlockCopy(ba_ipv6url, 0, data, i, ba_ipv6url.Length); i += ba_ipv6url.Length + 1;
				Buffer.BlockCopy(ba_passphrase, 0, data, i, ba_passphrase.Length); i += ba_passphrase.Length + 1;
				Buffer.BlockCopy(BitConverter.GetBytes(this.PanID), 0, data, i, 4); i += 4;
				Buffer.BlockCopy(BitConverter.GetBytes(radioChannel), 0, data, i, 2); i += 2;
				Buffer.BlockCopy(BitConverter.GetBytes(power), 0, data, i, 2); i += 2;
				data[i] = modulation; i += 1;
				data[i] = maxhopcount;

			ConToPcb.Singleton.SendZwirGatewayInclusion(data);
        }

        /// <summary>
        /// c.Value is the wait in seconds, e.g. 30 waits up to 30 s. Success needs the event in
        /// time and a payload of exactly one byte equal to 0. Codes 1 and 2 get their own messages,
        /// and any other code is appended to the generic include error. An IOException maps to the
        /// PCB connection message and any other exception to its own message, so the method returns
        /// a status instead of throwing.
        /// </summary>
        public override ExecutionStatus Include(NameValuePair c)
        {
            ExecutionStatus es = new ExecutionStatus();
            try
            {
				this.SendInclusion();

                byte[] p;
                int maxDelay = c.Value;
                es.Success = ConToPcb.Singleton.WaitForEvent(RecCommandsEvents.ZwirGatewayInclusionStatus, new TimeSpan(0, 0, maxDelay), out p);
                
                if (!es.Success)
                {
                    es.ErrorMessage = AddModule_Res.ErrorTimeoutDuringWaitingForPCBConfirmation;
                }
                else
                {
                    if (p.Length != 1)
                    {
                        es.Success = false;
                        es.ErrorMessage = AddModule_Res.ErrorPCBReturnedInvalidDataStructure;
                    }
                    else if (p[0] != 0x00)
                    {
                        es.Success = false;
                        if (p[0] == 0x01)
                            es.ErrorMessage = AddModule_Res.ErrorGatewayInclude1;
                        else if (p[0] == 0x02)
                            es.ErrorMessage = AddModule_Res.ErrorGatewayInclude2;
                        else
                            es.ErrorMessage = AddModule_Res.ErrorInclude+ p[0];
                    }
                }

            }
            catch (System.IO.IOException)
            {
                es.Success = false;
                es.ErrorMessage = AddModule_Res.ErrorConToPCB;
            }
            catch (Exception exc)
            {
                es.Success = false;
                es.ErrorMessage = exc.Message;
            }

            return es;
		}
		

		/// <summary>
		/// Writes only when the tag is 1, i.e. after Registered(true). The channel and modulation
		/// Values are stored as single bytes, e.g. channel 102 as byte 102.
		/// </summary>
		public override void UpdateRom ()
		{
			if (veInVDProperties.StandardROMObjectProperties.Tag==1) {
				VEProperties v = veInVDProperties.VE;
				ZwirDevice.SetInterface(v,NetworkInterface);
				ZwirDevice.SetFrequency(v,(byte)RadioChannel.Value);
				ZwirDevice.SetModulation(v,(byte) Modulation.Value);
				ZwirDevice.SetPanid(v,PanID);
				ZwirDevice.SetIPv6Address(v,this.IPv6Address);
			}
		}
    }
}
