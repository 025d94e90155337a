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
		Modbus
	}
}
