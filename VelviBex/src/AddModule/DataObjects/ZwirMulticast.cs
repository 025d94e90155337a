using WELLERO.Model;

namespace VelviBex.AddModule.DataObjects
{
    /// <summary>
    /// A multicast group of radio modules. It is not joined on the board; it keeps the gateway
    /// its members are reached through.
    /// </summary>
    public class ZwirMulticast : ZwirDevice
    {
        public ZwirGateway gateway { get; set; }

        public ZwirMulticast(VEInVDProperties veinvd)
        {
            if (veinvd != null)
            {
                this.NetworkInterface = GetInterface(veinvd.VE);
                this.IPv6Address = GetIPv6Address(veinvd.VE);
                this.ObjectID = veinvd.StandardROMObjectProperties.ObjectId;
                this.ClassID = veinvd.StandardROMObjectProperties.Class;
                this.veInVDProperties = veinvd;
            }
        }

        /// <summary>
        /// The group address and a gateway are needed.
        /// </summary>
        public override bool IsDataValid()
        {
            return gateway != null && !string.IsNullOrWhiteSpace(IPv6Address);
        }

        /// <summary>
        /// Stores the group address and the gateway's settings and object ID in the ROM.
        /// </summary>
        public override void UpdateRom()
        {
            if (gateway != null)
            {
                VEProperties v = veInVDProperties.VE;
                SetInterface(v, gateway.NetworkInterface);
                SetFrequency(v, (byte)gateway.RadioChannel.Value);
                SetModulation(v, (byte)gateway.Modulation.Value);
                SetPanid(v, gateway.PanID);
                SetGwId(v, gateway.ObjectID);
                SetIPv6Address(v, IPv6Address);
            }
        }
    }
}
