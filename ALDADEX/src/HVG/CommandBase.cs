/*
 * Undo/redo commands for the HVG edit canvas, each working on drawingCanvas.VectorSubElement.
 * CommandAdd keeps property clones of the visuals it was built from. Its Undo removes canvas
 * visuals with matching IDs, and its Redo rebuilds visuals from the clones. CommandDelete must be
 * built while the selected visuals are still on the canvas, because it records their clones and
 * positions at that moment; its Undo reinserts them and its Redo removes them again. Visuals are
 * matched by Properties.ID, not by reference, because Undo and Redo create new visual objects from
 * the clones with the same ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ALDADEX.Canvas;
using WELLERO.PropertiesOfVisuals;
using WELLERO.Visuals.Editable;

namespace ALDADEX.HVG
{
    abstract class CommandBase
    {
        public abstract void Undo(HVGEditCanvas drawingCanvas);
        public abstract void Redo(HVGEditCanvas drawingCanvas);
    }

    class CommandAdd : CommandBase
    {
        /// <summary>
        /// Property clones taken at construction; Redo builds visuals from these rather than from
        /// the original objects.
        /// </summary>
        private List<PropertiesOfVisual> iNewObjectClone = new List<PropertiesOfVisual>();

        public CommandAdd(EditableVisual newObject)
        {
            iNewObjectClone.Add(newObject.Properties.Clone());
        }

        public CommandAdd(List<EditableVisual> newObjects)
        {
            foreach (var newObject in newObjects)
            {
                iNewObjectClone.Add(newObject.Properties.Clone());
            }
        }

        public override void Undo(HVGEditCanvas drawingCanvas)
        {
            EditableVisual removeItem = null;

            foreach (var item in iNewObjectClone)
            {
                // Looks for the first canvas visual whose ID equals the clone's ID; the break
                // stops the scan at that match.
                foreach (var visual in drawingCanvas.VectorSubElement)
                {
                    if (visual.Properties.ID == item.ID)
                    {
                        removeItem = visual;
                        break;
                    }
                }

                if (removeItem != null)
                {
                    drawingCanvas.VectorSubElement.Remove(removeItem);
                }
            }
        }

        public override void Redo(HVGEditCanvas drawingCanvas)
        {
            // The selection is cleared before the visuals are re-added, and RefreshClip runs once
            // after all of them are in place.
            HVGHelpers.UnselectAll(drawingCanvas);
            foreach (var item in iNewObjectClone)
            {
                // Passing item.ID gives the recreated visual the clone's ID, so a later Undo can
                // find it again.
                drawingCanvas.VectorSubElement.Add(item.CreateVisual<EditableVisual>(item.ID));
            }
            drawingCanvas.RefreshClip();
        }
    }

    class CommandDelete : CommandBase
    {
        /// <summary>
        /// Clones and indexes are parallel lists, one entry per selected visual in canvas order.
        /// </summary>
        private readonly List<PropertiesOfVisual> iCloneList;
        private readonly List<Int32> iIndexes;
        
        /// <summary>
        /// Walks the whole canvas, so each recorded index is the visual's position among all
        /// visuals, not among the selected ones.
        /// </summary>
        public CommandDelete(HVGEditCanvas drawingCanvas)
        {
            iCloneList = new List<PropertiesOfVisual>();
            iIndexes = new List<Int32>();

            Int32 index = 0;
            foreach (var visual in drawingCanvas.VectorSubElement)
            {
                if (drawingCanvas.Selection.Contains(visual))
                {
                    iCloneList.Add(visual.Properties.Clone());
                    iIndexes.Add(index);
                }
                index++;
            }
        }

        public override void Undo(HVGEditCanvas drawingCanvas)
        {
            Int32 index = 0, itemIndex;
            // Indexes were recorded in ascending canvas order, so inserting in that order restores
            // the layout: canvas [A,B,C,D] with B and D deleted records indexes 1 and 3; from
            // [A,C], inserting B at 1 gives [A,B,C], then D at 3 gives [A,B,C,D].
            foreach (var item in iCloneList)
            {
                itemIndex = iIndexes[index];
                // An index equal to Count is accepted because Insert at Count appends; any larger
                // index falls through to Add plus a trace message.
                if (itemIndex >= 0 && itemIndex <= drawingCanvas.VectorSubElement.Count)
                {
                    drawingCanvas.VectorSubElement.Insert(itemIndex, item.CreateVisual<EditableVisual>(item.ID));
                }
                else
                {
                    drawingCanvas.VectorSubElement.Add(item.CreateVisual<EditableVisual>(item.ID));
                    System.Diagnostics.Trace.WriteLine("CommandDelete.Undo - incorrect index");
                }
                index++;
            }
            drawingCanvas.RefreshClip();
        }

        public override void Redo(HVGEditCanvas drawingCanvas)
        {
            Int32 cnt = drawingCanvas.VectorSubElement.Count;
            // Iterates from the end so that RemoveAt does not shift the positions of visuals still
            // to be checked.
            for (Int32 cntr = cnt - 1; cntr >= 0;cntr-- )
            {
                Boolean found = false;
                EditableVisual removeItem = drawingCanvas.VectorSubElement[cntr];

                foreach (var visual in iCloneList)
                {
                    if (visual.ID == removeItem.Properties.ID)
                    {
                        found = true;
                        break;
                    }
                }
                if (found)
                {
                    drawingCanvas.VectorSubElement.RemoveAt(cntr);
                }
            }
        }
    }
}
