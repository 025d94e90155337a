namespace VelviBex.IL
{
    using WELLERO.Helpers;
    using WELLERO.Model;

    public partial class BrinotiaProjectBinarySerializer
    {
        /// <summary>
        /// Writes an in/out (rich) ROM cell: its type byte and the bytes that follow it. The
        /// cell's place is recorded in ModbusRom, so rich connections to it can be given its
        /// address once every element is written.
        /// </summary>
        /// <returns>The offset after the cell.</returns>
        private int SerializeInOutRomCell(MemCellDTO memCellDto, MEMCellSize cellSize, int offset, VEInVDProperties veProps, MEMCellData realMemCell)
        {
            MemoryVectorCellDescriptor[] descriptor = MemCellHelper.MemCellValueAsCellDescriptorArray(realMemCell);
            ModbusRom.Add(new DynamicRomEntry
            {
                addressOffset = offset,
                values = descriptor,
                Ve = veProps,
                VeID = veProps.ID,
                realMemCell = realMemCell
            });
            for (int i = 0; i < descriptor.Length; i++)
            {
                descriptor[i].Description = memCellDto.CellName + "_" + cellSize + "_Byte_" + i;
                this.RomVector[offset++] = descriptor[i];
            }
            return offset;
        }
    }
}
