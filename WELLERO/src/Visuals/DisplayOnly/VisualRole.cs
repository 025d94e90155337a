using System;

namespace WELLERO.Visuals.DisplayOnly
{
	/// <summary>
	/// Represents the roles of a visual in a Vector Element.
	/// </summary>
	[Flags]
	public enum VisualRole
	{
		/// <summary>
		/// No role specified
		/// </summary>
		None = 0x1,
		/// <summary>
		/// A part of a vector sub element
		/// </summary>
		VectorElementPartVSE = 0x2,
		/// <summary>
		/// An input or an output sub element of a vector element
		/// </summary>
		InputOrOutputVSE = 0x4,
		/// <summary>
		/// A connection to another visual, such as a DTE or block LOD Group
		/// </summary>
		Connection = 0x8,
		/// <summary>
		/// A part of a VE shape
		/// </summary>
		VectorElementShape = 0x10,
		/// <summary>
		/// A part ot the VE driving icon
		/// </summary>
		VectorElementDriver = 0x20,
		/// <summary>
		/// A part of a VE rf unit icon
		/// </summary>
		VectorElementRFUnit = 0x40,
		/// <summary>
		/// A part of the SpecialVectorElementShape
		/// </summary>
		SpecialVE = 0x80,
		/// <summary>
		/// A Connection that an SpecialVE has to a VE
		/// </summary>
		ConnectionToSpecialVE = 0x100,
		/// <summary>
		/// A part of the Room shape
		/// </summary>
		Room = 0x200,
		/// <summary>
		/// An SubElement instance that is a part of a view ONLY, and not represented in the Persistence model.
		/// </summary>
		ProjectViewSpecificVSE = 0x400,
		/// <summary>
		/// The display associated with the element
		/// </summary>
		VectorElementDisplay = 0x800,
		/// <summary>
		/// The tag is always visible.
		/// </summary>
		AlwaysVisible = 0x1000,
		/// <summary>
		/// Roles of the building connections, of the radar views and of visuals that the filters and
		/// the mouse leave alone.
		/// </summary>
		BuildingConnection = 0x2000,
		ElectricStrike = 0x4000,
		IgnoreFilter = 0x8000,
		NoInteraction = 0x10000,
		RadarView_Electro = 0x20000,
		RadarView_FireSystem = 0x40000,
		RadarView_Water = 0x80000,
		Stereo = 0x100000,
		/// <summary>
		/// Other names of the members above, with the same values.
		/// </summary>
		Display = VectorElementDisplay,
		Driver = VectorElementDriver,
		RFUnit = VectorElementRFUnit,
		Shape = VectorElementShape,
		ProjectSpecific = ProjectViewSpecificVSE,
		VectorElement = VectorElementPartVSE
	}

}
