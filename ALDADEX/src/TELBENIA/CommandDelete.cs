/*
 * Undo/redo command for deleting the selected elements. The constructor must run before the
 * deletion. It walks the canvas in order and stores a serialization helper plus the index for each
 * element found in the selection. Undo reinserts the clones at those indexes and refreshes the
 * clip. Redo removes again every element whose ID matches a stored clone.
 */
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Diagnostics;
using System;
using ALDADEX.Canvas;
using WELLERO.VectorSubElements;

namespace ALDADEX.TELBENIA
{
    internal class CommandDelete : CommandBase
    {
        readonly List<TELBENIA_VSESerializationHelper> iCloneList;
        readonly List<int> iIndexes;

        public CommandDelete(TELBENIAComposeCanvas drawingCanvas)
        {
            iCloneList = new List<TELBENIA_VSESerializationHelper>();
            iIndexes = new List<int>();
            int myCount = drawingCanvas.VectorSubElements.Count;
            for (int myI = 0; myI < myCount; myI++)
            {
                TELBENIAComposeVSE verEntity = drawingCanvas.VectorSubElements[myI];
                // The selection is matched by reference, not by ID, so only the very objects
                // present on the canvas count.
                foreach (TELBENIAComposeVSE selected in drawingCanvas.Selection)
                {
                    if (ReferenceEquals(selected, verEntity))
                    {
                        iCloneList.Add(verEntity.CreateSerializationHelper());
                        // These are canvas positions in ascending order. Undo inserts each clone
                        // back at its original position.
                        iIndexes.Add(myI);
                        break;
                    }
                }
            }
        }

        public override void Undo(TELBENIAComposeCanvas drawingCanvas)
        {
            int i = 0;
            int index;
            // Reinserting in ascending index order makes each saved index valid again. For
            // example, deleting positions 1 and 3 from A, B, C, D leaves A, C. Inserting B at 1
            // gives A, B, C, and inserting D at 3 gives A, B, C, D.
            foreach (TELBENIA_VSESerializationHelper clone in iCloneList)
            {
                index = iIndexes[i];
                // An index equal to the count still inserts at the end. Any index outside 0 to
                // Count appends instead and writes a trace line.
                if (index >= 0 && index <= drawingCanvas.VectorSubElements.Count)
                {
                    drawingCanvas.InsertVectorSubElement(index, clone.CreateTELBENIAComposeVSE(drawingCanvas, 0.5, drawingCanvas.TELBENIAComposeXML.GetCurrentPreset(), drawingCanvas.TELBENIAComposeXML.GetCurrentPreset()));
                }
                else
                {
                    drawingCanvas.AddVectorSubElement(clone.CreateTELBENIAComposeVSE(drawingCanvas, 0.5, drawingCanvas.TELBENIAComposeXML.GetCurrentPreset(), drawingCanvas.TELBENIAComposeXML.GetCurrentPreset()));
                    Trace.WriteLine("CommandDelete.Undo - incorrect index");
                }
                i++;
            }
            drawingCanvas.RefreshClip();
        }

        public override void Redo(TELBENIAComposeCanvas drawingCanvas)
        {
            int myCount = drawingCanvas.VectorSubElements.Count;
            // Runs from the end so that removing at myI does not shift the indexes still to be
            // visited.
            for (int myI = myCount - 1; myI >= 0; myI--)
            {
                bool wasRemoved = false;
                TELBENIAComposeVSE ec = drawingCanvas.VectorSubElements[myI];
                foreach (TELBENIA_VSESerializationHelper clone in iCloneList)
                {
                    if (clone.ID == ec.ID)
                    {
                        wasRemoved = true;
                        break;
                    }
                }
                if (wasRemoved)
                {
                    drawingCanvas.RemoveVectorSubElementAt(myI);
                }
            }
        }
    }
}
