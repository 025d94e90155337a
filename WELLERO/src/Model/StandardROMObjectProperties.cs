/*
 * Holds the identifying and placement fields shared by ROM objects, with a reset and a one-line
 * text dump. Elsewhere, PosX and PosY place an object's drawing and ParentId links it to its
 * owner.
 */
using System.Text;

namespace WELLERO.Model
{
/// <summary>Beschreibt Standard-Attribute für alle ROM-Objekte (prozessabgebild des Antriebsblocks)</summary>
	public class StandardROMObjectProperties
	{
		#region constants
		#endregion

		#region constructors
		#endregion

		#region properties
		public string Protocol { get; set; }
		public int Class { get; set; }
		public int RouterID { get; set; }
		public int NetworkID { get; set; }
		public int ObjectId { get; set; }
		public int ParentId { get; set; }
		public short PosX { get; set; }
		public short PosY { get; set; }
		public short Preset { get; set; }
		public short Tag { get; set; }
		public object NodeID { get; set; }
		#endregion

		#region methods

		/// <summary>
		/// Resets every field to an empty protocol or zero; NodeID gets a boxed int 0, not null.
		/// </summary>
		public void Clear()
		{
			Protocol = "";
			Class = 0;
			RouterID = 0;
			NetworkID = 0;
			ObjectId = 0;
			ParentId = 0;
			PosX = 0;
			PosY = 0;
			Preset = 0;
			Tag = 0;
			NodeID = 0;
		}

		/// <summary>
		/// Builds "Name = value" pairs separated by semicolons after a fixed prefix; a null
		/// Protocol or NodeID appears as empty text.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("StandardROMObjectProperties: Protocol = " + Protocol + "; Class = " + Class +
			          "; RouterID = " + RouterID +
			          "; NetworkID = " + NetworkID +
			          "; ObjectId = " + ObjectId +
			          "; ParentId = " + ParentId +
			          "; PosX = " + PosX +
			          "; PosY = " + PosY +
			          "; Preset = " + Preset +
			          "; Tag = " + Tag +
			          "; NodeID = " + NodeID
				);
			return sb.ToString();
		}

		#endregion
	}
}
