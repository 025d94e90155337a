/*
 * Vector element record: its definition file name, ROM cell values, RAM cell values and
 * connections, each linking one of its cells by source name to a cell of another object. The
 * constructor starts all three lists empty so callers can add to them directly.
 */
using System.Collections.Generic;

namespace VelviBex.IL
{
    public class BrinotiaVectorElementDTO : BrinotiaRomElementDTOBase
    {
        public BrinotiaVectorElementDTO()
        {
            MemCells = new List<MemCellDTO>();
            RamMemCells = new List<MemCellDTO>();
            Connections = new List<ConnectionDTO>();
        }

        public string VEFileName { get; set; }
        public List<MemCellDTO> MemCells { get; set; }
        public List<ConnectionDTO> Connections { get; set; }
        public List<MemCellDTO> RamMemCells { get; set; }

        public override string ToString()
        {
            return string.Format(
                "VEFileName: {0}, MemCells: {1}, Connections: {2}",
                VEFileName, MemCells, Connections
                );
        }
    }
}
