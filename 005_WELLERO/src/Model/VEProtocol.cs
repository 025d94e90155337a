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
		/// Protocols of other element families; MemCellHelper has no wire id for them.
		/// </summary>
		AHLcoP,
		Aldadex,
		Bacnet,
		BidirectionalUart,
		BrinotiaGeneric,
		ConstantsProtocol,
		DigitalIPProtocol,
		EnOceanGeneric,
		FSR,
		Feedback,
		HC_p2_IR,
		HC_p8_URC,
		HC_p9_ESH,
		HHARM,
		HMI_IS55,
		HRF,
		HVACProtocol,
		IP,
		Klf200,
		LAN,
		LAN9IN1,
		MCP,
		MCP62,
		MCPs,
		MCPx,
		MiscellaneousProtocol,
		PCB,
		RF,
		RFM2,
		RS485,
		RS485a,
		VVNetwork_IS60,
		Velux,
		WLS,
		ZigBee,
		/// <summary>
		/// Other names of the members above, with the same values.
		/// </summary>
		BRINOTIA = Brinotia,
		ENOCEAN = EnOcean,
		ModBusMaster = Modbus
	}
}
