/*
 * Holds a cell name, its value kept as a string, and its MemCellSubType.
 */
using WELLERO.Model;

namespace VelviBex.IL
{
    public class MemCellDTO
    {
        public string CellName { get; set; }

        public string CellValue { get; set; }

        public MemCellSubType SubType { get; set; }
    }
}
