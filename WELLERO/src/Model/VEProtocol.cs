using System.Windows;

namespace WELLERO.Model
{
    /// <summary>
    /// An identifier for the protocol a protocol handling device uses for communcation with another device.
    /// </summary>
	public enum VEProtocol
	{
		/// <summary>
		/// Internal Homevision 6 protocol
		/// </summary>
		Main,
		/// <summary>
		/// System level protocol for configuration
		/// </summary>
		SYSTEM,
		/// <summary>
		/// Homevision 5 protocol
		/// </summary>
		Brinotia,
		/// <summary>
		/// Z-wave protocol
		/// </summary>
		ZWave,
		/// <summary>
		/// REST protocol
		/// </summary>
		Rest,
		/// <summary>
		/// SMS protocol
		/// </summary>
		SMS,
		/// <summary>
		/// Raw TCP protocol
		/// </summary>
		TCP,
		/// <summary>
		///HTTP protocol
		/// </summary>
		HTTP,
		/// <summary>
		/// Zwave via IR
		/// </summary>
		ZWIR,
		/// <summary>
		/// EnOcean protocol
		/// </summary>
		EnOcean,
        /// <summary>
        /// Modbus protocol
        /// </summary>
		Modbus,
		/// <summary>
		/// Protocols of other element families; their wire ids follow Modbus's, from 25 on in this
		/// order (see MemCellHelper.GetProtocolValue).
		/// </summary>
		AHLcoP,
		Aldadex,
		Bacnet,
		ConstantsProtocol,
		DigitalIPProtocol,
		FSR,
		Feedback,
		HVACProtocol,
		IP,
		LAN9IN1,
		MCP,
		MCP62,
		MCPs,
		MCPx,
		MiscellaneousProtocol,
		PCB,
		RS485,
		RS485a,
		Velux,
		WLS,
		ZigBee,
		/// <summary>
		/// The elements of classes 4 to 255, 752 and 952 in pre-2 project files, which keep a node
		/// id.
		/// </summary>
		Klf200,
		/// <summary>
		/// Other names of the members above, with the same values.
		/// </summary>
		BRINOTIA = Brinotia,
		ENOCEAN = EnOcean,
		ModBusMaster = Modbus,
		/// <summary>
		/// The radio modules of the Brinotia wizard: RF ids for classes 4 to 255, the USB gateway
		/// class 752, and the retask menu.
		/// </summary>
		BrinotiaGeneric = Brinotia,
		RF = Brinotia,
		RFM2 = Brinotia,
		HRF = Brinotia,
		HC_p2_IR = Brinotia,
		/// <summary>
		/// The devices of the EnOcean wizard and its USB gateway class 600.
		/// </summary>
		EnOceanGeneric = EnOcean,
		HC_p9_ESH = EnOcean,
		/// <summary>
		/// The ZWIR gateways, classes 11 and 12.
		/// </summary>
		HC_p8_URC = ZWIR,
		HHARM = ZWIR,
		/// <summary>
		/// The LAN wizard's protocol, listed with HTTP's id 0x15.
		/// </summary>
		LAN = HTTP,
		/// <summary>
		/// The elements whose name cell goes to the ROM with dynamic memory.
		/// </summary>
		HMI_IS55 = TCP,
		/// <summary>
		/// The displays whose cell 15 holds UTF-16 text.
		/// </summary>
		VVNetwork_IS60 = Rest,
		/// <summary>
		/// The mobile grid, class 261.
		/// </summary>
		BidirectionalUart = Velux
	}
}
