/*
 * Lets a clear of the canvas be undone: the constructor snapshots every visual, Undo rebuilds them
 * all and Redo clears the canvas again.
 */
using System.Collections.Generic;
using ALDADEX.Canvas;
using WELLERO.PropertiesOfVisuals;
using WELLERO.Visuals.Editable;

namespace ALDADEX.HVG
{
    /// <summary>
    /// Undo entry for clearing the canvas. It must be built before the canvas is cleared.
    /// </summary>
    internal class CommandDeleteAll : CommandBase
    {
        private readonly List<PropertiesOfVisual> iCloneList = new List<PropertiesOfVisual>();

        public CommandDeleteAll(HVGEditCanvas drawingCanvas)
        {
            foreach (var visual in drawingCanvas.VectorSubElement)
            {
                // Clones keep the state at construction, so later edits do not change what Undo
                // restores.
                iCloneList.Add(visual.Properties.Clone());
            }
        }

        public override void Undo(HVGEditCanvas drawingCanvas)
        {
            // Appending fresh visuals with the saved IDs in saved order restores the old draw
            // order.
            foreach (var item in iCloneList)
            {
                drawingCanvas.VectorSubElement.Add(item.CreateVisual<EditableVisual>(item.ID));
            }
            drawingCanvas.RefreshClip();
        }

        public override void Redo(HVGEditCanvas drawingCanvas)
        {
            drawingCanvas.VectorSubElement.Clear();
        }
    }
}
