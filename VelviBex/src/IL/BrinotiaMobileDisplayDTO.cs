/*
 * Holds a display's description text, row and column counts, and two integer-keyed maps of cell
 * descriptions and attached object ids.
 */
using System.Collections.Generic;

namespace VelviBex.IL
{
  public class BrinotiaMobileDisplayDTO : BrinotiaRomElementDTOBase
  {
    public string DescriptionText { get; set; }
    public int RowCount { get; set; }
    public int ColumnCount { get; set; }
    public Dictionary<int, string> CellDescriptions { get; set; }
    public Dictionary<int, int> AttachedVeObjectIds { get; set; }
  }
}
