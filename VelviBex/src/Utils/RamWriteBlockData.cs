/*
 * Carries one cell's start address, cell size, value as a string, and a separate integer size.
 */
using WELLERO.Model;

namespace VelviBex.Utils
{
  public class RamWriteBlockData
  {
    public int StartAddress { get; set; }
    public MEMCellSize CellSize { get; set; }
    public string Value { get; set; }
    public int RealSize { get; set; }
  }
}
