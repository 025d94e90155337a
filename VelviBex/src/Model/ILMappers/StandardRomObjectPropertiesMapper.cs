/*
 * Copies the addressing, position, preset and tag fields common to ROM objects between
 * StandardROMObjectProperties and its DTO, one field to one field in both directions. Protocol is
 * the only field that changes form: the real object holds it as text and the DTO holds the value
 * returned by MemCellHelper.ParseProtocol. Import turns it back into text with ToString.
 */
using VelviBex.IL;
using WELLERO.Helpers;
using WELLERO.Model;

namespace VelviBex.Model.ILMappers
{
    public static class StandardRomObjectPropertiesMapper
    {
        /// <summary>
        /// Rotate is not set here; VectorElementMapper fills it in for vector elements.
        /// </summary>
        public static StandardRomObjectPropertiesDTO ToDTO(StandardROMObjectProperties prop)
        {
            var dto = new StandardRomObjectPropertiesDTO
                          {
                              Protocol = MemCellHelper.ParseProtocol(prop.Protocol),
                              Class = prop.Class,
                              RouterID = prop.RouterID,
                              NetworkID = prop.NetworkID,
                              ObjectId = prop.ObjectId,
                              ParentId = prop.ParentId,
                              PosX = prop.PosX,
                              PosY = prop.PosY,
                              Preset = prop.Preset,
                              Tag = prop.Tag,
                              NodeID = prop.NodeID
                          };
            return dto;
        }

        public static void ToRealObject(StandardROMObjectProperties prop, StandardRomObjectPropertiesDTO propDTO)
        {
            // A round trip keeps Protocol unchanged only if ToString of the parsed value gives
            // back the original text.
            prop.Protocol = propDTO.Protocol.ToString();
            prop.Class = propDTO.Class;
            prop.RouterID = propDTO.RouterID;
            prop.NetworkID = propDTO.NetworkID;
            prop.ObjectId = propDTO.ObjectId;
            prop.ParentId = propDTO.ParentId;
            prop.PosX = propDTO.PosX;
            prop.PosY = propDTO.PosY;
            prop.Preset = propDTO.Preset;
            prop.Tag = propDTO.Tag;
            prop.NodeID = propDTO.NodeID;
        }
    }
}
