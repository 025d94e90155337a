/*
 * Adds a PCBLayout child to each serialized vector element, holding two lists. RamCellOffsets
 * gives the absolute RAM byte address of each RAM cell in the element's definition, and
 * RomCellValues gives each stored ROM cell's value. A ROM cell that is the source of a connection
 * gets, instead of its stored value, the absolute RAM address of the connected target cell,
 * encoded as a Word-sized cell string. Addresses come from the RAM index table built in the
 * constructor plus each definition's cell offsets.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using WELLERO.Helpers;
using WELLERO.Model;
using VelviBex.Model;

namespace VelviBex.IL.Extensions
{
    public class PcbLayoutForVEExtension : IBrinotiaProjectXmlSerializationExtension
    {
        private CorrelationsManager Correlations { get; set; }
        private int[] RamIndexTable { get; set; }

        public PcbLayoutForVEExtension(CorrelationsManager correlations)
        {
            if (correlations == null)
                throw new ArgumentNullException("correlations");

            Correlations = correlations;
            // The RAM index table is built once here and reused for every element this instance
            // processes.
            RamIndexTable = Correlations.GenerateRAMIndexTable();
        }

        public void ProcessVectorElementDto(BrinotiaVectorElementDTO veDto, XElement veXmlElement)
        {
            XElement pcbLayoutEl = new XElement("PCBLayout");
            ProcessVectorElementProc(veDto, pcbLayoutEl);
            veXmlElement.Add(pcbLayoutEl);
        }

        private void ProcessVectorElementProc(BrinotiaVectorElementDTO veDto, XElement pcbLayoutEl)
        {
            //build RamCellOffsets element
            XElement ramCellOffsetsEl = new XElement("RamCellOffsets");
            AddRamCellOffsets(veDto, ramCellOffsetsEl);

            //build RomCellValues element
            XElement romCellOffsetsEl = new XElement("RomCellValues");
            AddRomCellValues(veDto, romCellOffsetsEl);

            //put them inside parent
            pcbLayoutEl.Add(new XElement[] { ramCellOffsetsEl, romCellOffsetsEl });
        }

        private void AddRamCellOffsets(BrinotiaVectorElementDTO veDto, XElement ramCellOffsetsEl)
        {
            // The object behind this id must be a VEInVDProperties or the cast throws; each
            // address is the object's RAM start plus the cell's byte offset within the definition.
            VEInVDProperties ve = (VEInVDProperties)Correlations.IdsToReferences[veDto.StandardRomObjectPropertiesDTO.ObjectId];
            foreach (MEMCellData ramCell in ve.VE.RAMCells)
            {
                int ramCellAbsoluteIndexInBytes = RamIndexTable[ve.ID] + ve.VE.CalcRAMCellOffsetInBytes(ramCell.Id);

                XElement element = new XElement("RamCell");
                element.Add(new XElement("Name", ramCell.Name.DefaultPhrase));
                element.Add(new XElement("Offset", ramCellAbsoluteIndexInBytes));
                element.Add(new XElement("CellSize", ramCell.CellSize));
                ramCellOffsetsEl.Add(element);
            }
        }

        private void AddRomCellValues(BrinotiaVectorElementDTO veDto, XElement romCellOffsetsEl)
        {
            foreach (MemCellDTO memCell in veDto.MemCells)
            {
                // A connected cell must have exactly one connection with that source name; Single
                // throws when there are two or more.
                if (CellIsInput(memCell, veDto))
                {
                    ConnectionDTO connection = ThenGrabItsConnection(memCell, veDto);
                    VEInVDProperties targetVe = (VEInVDProperties)Correlations.IdsToReferences[connection.TargetObjectId];
                    // Example: if the target starts at RAM byte 500 and its named cell lies 6
                    // bytes in, this ROM cell's value becomes the encoding of 506.
                    int romCellAbsoluteIndexInBytes = RamIndexTable[targetVe.StandardROMObjectProperties.ObjectId];
                    romCellAbsoluteIndexInBytes += targetVe.VE.CalcRAMCellOffsetInBytes(targetVe.VE.GetRAMCell(connection.TargetCellName).Id);
                    AddRomCell(connection.SourceCellName, ConvertToString(romCellAbsoluteIndexInBytes), romCellOffsetsEl);
                }
                else
                {
                    AddRomCell(memCell.CellName, memCell.CellValue, romCellOffsetsEl);
                }
            }
        }

        private static bool CellIsInput(MemCellDTO memCell, BrinotiaVectorElementDTO veDto)
        {
            return veDto.Connections.Any(con => con.SourceCellName.Equals(memCell.CellName));
        }

        private static ConnectionDTO ThenGrabItsConnection(MemCellDTO memCell, BrinotiaVectorElementDTO veDto)
        {
            return veDto.Connections.Where(con => con.SourceCellName.Equals(memCell.CellName)).Single();
        }

        private static string ConvertToString(int ramIndex)
        {
            // BitConverter uses the machine's byte order; only the first Word-size bytes are kept,
            // which on a little-endian machine are the low-order bytes, so the address must fit in
            // that width.
            byte[] valueInBytes = BitConverter.GetBytes(ramIndex);

            byte[] cellValue = new byte[MemCellHelper.CalcMemCellSizeInBytesForSimpleCells(MEMCellSize.Word)];
            Array.Copy(valueInBytes, cellValue, cellValue.Length);

            return MemCellHelper.BuildStringFromBytes(cellValue);
        }

        private static void AddRomCell(string name, string value, XElement romCellOffsetsEl)
        {
            XElement element = new XElement("RomCell");
            element.Add(new XElement("Name", name));
            element.Add(new XElement("Value", value));
            romCellOffsetsEl.Add(element);
        }
    }
}
