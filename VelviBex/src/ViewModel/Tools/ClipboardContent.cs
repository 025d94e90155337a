/*
 * Holds one copied item: its object properties, connection list, integer id, guid, floor view
 * model, and top-left and bottom-right points.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using WELLERO.Model;
using VelviBex.Model;
using System.Windows.Documents;
using VelviBex.ViewModel.Tools.UndoRedo;
using VelviBex.Utils;


namespace VelviBex.ViewModel.Tools
{
    internal class ClipboardContent
    {
        public VEInVDProperties Object{ get; set; }
        public List<MemCellsConnection> Connections { get; set; }
        public Int32 OriginalId { get; set; }
        public Point TopLeft{ get; set; }
        public Guid Guid { get; set; }
        public FloorViewModel Floor { get; set; }
        public Point BottomRight { get; internal set; }

        public override string ToString()
        {
            // The Connections list is printed through the list's own ToString, not its items;
            // Guid, Floor and BottomRight are left out.
            return string.Format("Object: {0}, Connections: {1}, OriginalId: {2}, TopLeft: {3}", this.Object, this.Connections, this.OriginalId, this.TopLeft);
        }
    }
}
