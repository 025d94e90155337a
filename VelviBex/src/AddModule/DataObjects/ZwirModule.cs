/*
 * Represents a ZWIR module that is included through ConToPcb by way of a ZwirGateway. The module
 * keeps its own address and factory key but takes its interface, PAN id, channel and modulation
 * from the gateway. Include sends a packet whose layout depends on the gateway's class (USB or
 * Ethernet), waits for a one-byte status event and maps it to an ExecutionStatus. After
 * Registered(true), UpdateRom copies the gateway's settings into the module's ROM.
 */
using System;
using System.Text;
using VelviBex.Model;
using VelviBex.AddModule.View;
using VelviBex.AddModule.DataObjects;
using VelviBex.Utils;
using WELLERO.Model;

namespace VelviBex.AddModule.DataObjects
{
	public class ZwirModule : ZwirDevice
	{
		/// <summary>
		/// A reference, not a copy: the copy constructor shares the source's gateway object, so
		/// changes made through one module show in the other.
		/// </summary>
		public ZwirGateway gateway { get; set; }

		public ZwirModule ():base ()
		{
			// A fresh gateway starts with the default channel and modulation and a PAN id derived
			// from its initial address.
			this.gateway = new ZwirGateway();
		}

		public ZwirModule (ZwirDevice device): base (device)
		{
			this.gateway = new ZwirGateway();
		}

		public ZwirModule(ZwirModule module): base (module)
		{
			this.gateway = module.gateway;
		}
		
		/// <summary>
		/// Uses the given gateway as is, which may be null. With a null veinvd, only the gateway is
		/// set.
		/// </summary>
		public ZwirModule(WELLERO.Model.VEInVDProperties veinvd, ZwirGateway g) {
			this.gateway = g;
			if (veinvd!=null) {
				this.NetworkInterface = GetInterface(veinvd.VE);
				this.IPv6Address =GetIPv6Address(veinvd.VE);
				this.ObjectID = veinvd.StandardROMObjectProperties.ObjectId;
				this.ClassID = veinvd.StandardROMObjectProperties.Class;
				this.veInVDProperties = veinvd;
			}
		}
		

		/// <summary>
		/// Needs a gateway with a non-blank interface and IPv6 address, plus a non-blank module
		/// address and factory key, whatever the gateway's class.
		/// </summary>
		public override bool IsDataValid() {
			if (this.gateway!=null && !String.IsNullOrWhiteSpace(this.gateway.NetworkInterface) && !String.IsNullOrWhiteSpace(this.gateway.IPv6Address) && !String.IsNullOrWhiteSpace(this.FactoryPSK) && !String.IsNullOrWhiteSpace(this.IPv6Address)) {
				return true;
			} else return false;
		}

		private void SendInclusion() {
			// Picks the layout by the gateway's class id. A class matching neither constant sends
			// nothing, and Include still goes on to wait for the status event.
			if (this.gateway.ClassID==Consts.ZWIR_USB_GATEWAY_CLASS_ID) { //usb
				byte[] ba_network_interface = ASCIIEncoding.ASCII.GetBytes(this.gateway.NetworkInterface);
				byte[] ba_ipv6url = ASCIIEncoding.ASCII.GetBytes(this.IPv6Address);
				byte[] ba_passphrase = ASCIIEncoding.ASCII.GetBytes(this.FactoryPSK);

				UInt32 panid = this.gateway.PanID;
				UInt16 radioChannel = (ushort)this.gateway.RadioChannel.Value;
                byte modulation = (byte)this.gateway.Modulation.Value;
                Int16 power = ZwirDevice.GetPower (this.veInVDProperties.VE);
                byte maxhopcount = ZwirDevice.GetMaxHopCount(this.veInVDProperties.VE);

				// Uses the gateway's interface, PAN id, channel and modulation with the module's
				// own address, key, power and hop count, in the same layout as the gateway packet.
				// E.g. "usb0", "fd00::2" and "key1" give 5 + 8 + 5 + 10 = 28 bytes.
				int packageLength = ba_network_interface.Length + 1 + ba_ipv6url.Length + 1 + ba_passphrase.Length + 1 + 4 + 2 + 2 + 1+1;
				byte[] data = new byte[packageLength];
				int i = 0;
				Buffer.BlockCopy(ba_network_interface, 0, data, i, ba_network_interface.Length); i += ba_network_interface.Length + 1;
				Buffer.BlockCopy(ba_ipv6url, 0, data, i, ba_ipv6url.Length); i += ba_ipv6url.Length + 1;
				Buffer.BlockCopy(ba_passphrase, 0, data, i, ba_passphrase.Length); i += ba_passphrase.Length + 1;
				Buffer.BlockCopy(BitConverter.GetBytes(panid), 0, data, i, 4); i += 4;
				Buffer.BlockCopy(BitConverter.GetBytes(radioChannel), 0, data, i, 2); i += 2;
				Buffer.BlockCopy(BitConverter.GetBytes(power), 0, data, i, 2); i += 2;
				data[i] = modulation; i += 1;
				data[i] = maxhopcount;

				ConToPcb.Singleton.SendZwirModuleInclusion(true, data);
			} else if (this.gateway.ClassID==Consts.ZWIR_ETH_GATEWAY_CLASS_ID) { //ethernet
				byte[] ba_gwnetwork_interface = ASCIIEncoding.ASCII.GetBytes(this.gateway.NetworkInterface);
				byte[] ba_gwipv6url = ASCIIEncoding.ASCII.GetBytes(this.gateway.IPv6Address);
				byte[] ba_ipv6url = ASCIIEncoding.ASCII.GetBytes(this.IPv6Address);
				byte[] ba_passphrase = ASCIIEncoding.ASCII.GetBytes(this.FactoryPSK);

				Int16 power = ZwirDevice.GetPower (this.veInVDProperties.VE);
				byte maxhopcount = ZwirDevice.GetMaxHopCount(this.veInVDProperties.VE);


				// Gateway interface, gateway address, module address and key, each
				// zero-terminated, followed by power (2 bytes) and hop count; there is no PAN id,
				// channel or modulation. With "eth0", "fd00::1", "fd00::2" and "abc" the packet is
				// 5 + 8 + 8 + 4 + 3 = 28 bytes.
				int packageLength = ba_gwnetwork_interface.Length + 1 + ba_gwipv6url.Length + 1 + ba_ipv6url.Length + 1  + ba_passphrase.Length + 1 + 2 + 1;
				byte[] data = new byte[packageLength];
				int i = 0;
				Buffer.BlockCopy(ba_gwnetwork_interface, 0, data, i, ba_gwnetwork_interface.Length); i += ba_gwnetwork_interface.Length + 1;
				Buffer.BlockCopy(ba_gwipv6url, 0, data, i, ba_gwipv6url.Length); i += ba_gwipv6url.Length + 1;
				Buffer.BlockCopy(ba_ipv6url, 0, data, i, ba_ipv6url.Length); i += ba_ipv6url.Length + 1;
				Buffer.BlockCopy(ba_passphrase, 0, data, i, ba_passphrase.Length); i += ba_passphrase.Length + 1;
				Buffer.BlockCopy(BitConverter.GetBytes(power), 0, data, i, 2); i += 2;
				data[i] = maxhopcount;

				ConToPcb.Singleton.SendZwirModuleInclusion(false, data);
			}
		}

		/// <summary>
		/// Same flow as the gateway's Include, but it waits for the module status event and has
		/// messages for codes 1 to 5; c.Value is the timeout in seconds.
		/// </summary>
		public override ExecutionStatus Include (NameValuePair c)
		{
			ExecutionStatus es = new ExecutionStatus();
			try
			{
				this.SendInclusion();

				byte[] p;
				int maxDelay = c.Value;
				es.Success = ConToPcb.Singleton.WaitForEvent(RecCommandsEvents.ZwirModuleInclusionStatus, new TimeSpan(0, 0, maxDelay), out p);
				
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
							es.ErrorMessage = AddModule_Res.ErrorModuleInclude1;
						else if (p[0] == 0x02)
							es.ErrorMessage = AddModule_Res.ErrorModuleInclude2;
						else if (p[0] == 0x03)
							es.ErrorMessage = AddModule_Res.ErrorModuleInclude3;
						else if (p[0] == 0x04)
							es.ErrorMessage = AddModule_Res.ErrorModuleInclude4;
						else if (p[0] == 0x05)
							es.ErrorMessage = AddModule_Res.ErrorModuleInclude5;
						else
							es.ErrorMessage = AddModule_Res.ErrorInclude + p[0];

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

		public override void UpdateRom ()
		{
			// Runs only once the tag is 1. Besides the gateway's settings, it stores the gateway's
			// ObjectID as the module's gateway id, along with the module's own address.
			if (veInVDProperties.StandardROMObjectProperties.Tag==1) {
				VEProperties v = veInVDProperties.VE;
				ZwirDevice.SetInterface(v,gateway.NetworkInterface);
				ZwirDevice.SetFrequency(v,(byte)gateway.RadioChannel.Value);
				ZwirDevice.SetModulation(v,(byte) gateway.Modulation.Value);
				ZwirDevice.SetPanid(v,gateway.PanID);
				ZwirDevice.SetGwId(v,gateway.ObjectID);
				ZwirDevice.SetIPv6Address(v,this.IPv6Address);
			}
		}
		
	}
}
