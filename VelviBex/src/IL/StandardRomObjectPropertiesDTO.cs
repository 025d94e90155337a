/*
 * Holds the standard properties of a ROM object (protocol, class, router, network and object ids,
 * parent, rotation, position, preset, tag and node id) and can render them as one text line.
 */
using System.Text;
using WELLERO.Model;

namespace VelviBex.IL
{
    public class StandardRomObjectPropertiesDTO
    {
        public VEProtocol Protocol { get; set; }
        public int Class { get; set; }
        public int RouterID { get; set; }
        public int NetworkID { get; set; }
        public int ObjectId { get; set; }
        public int ParentId { get; set; }
        public int Rotate { get; set; }
        public short PosX { get; set; }
        public short PosY { get; set; }
        public short Preset { get; set; }
        public short Tag { get; set; }
        /// <summary>
        /// Typed as object, so any value can be stored here; the text line uses that value's own
        /// ToString.
        /// </summary>
        public object NodeID { get; set; }

        public override string ToString()
        {
            var sb = new StringBuilder();
            // String concatenation prints a null NodeID as empty instead of throwing.
            sb.Append("StandardRomObjectPropertiesDTO: Protocol = " + Protocol + "; Class = " + Class + "; ObjectId = " + ObjectId + "; Routerid = " + RouterID + "; Networkid = " + NetworkID + "; ParentId = " + ParentId + "; PosX = " + PosX + "; PosY = " + PosY + "; Preset = " + Preset + "; Tag = " + Tag + "; Nodeid = " + NodeID);
            return sb.ToString();
        }
    }
}
