/*
 * Undo/redo command for elements added to the canvas. It keeps a serialization helper for each
 * added element, taken at construction, and matches them back to live elements by ID. Undo removes
 * the matching elements. Redo clears the selection, recreates each element from its helper with
 * the current preset, then refreshes the clip and redraws.
 */
using System.Collections.Generic;
using ALDADEX.Canvas;

namespace ALDADEX.TELBENIA
{
    internal class CommandAdd : CommandBase
    {
        readonly List<TELBENIA_VSESerializationHelper> iNewObjectClone = new List<TELBENIA_VSESerializationHelper>();

        public CommandAdd(TELBENIAComposeVSE newObject)
        {
            // The snapshot is taken here, so later edits to the live element are not part of what
            // Redo recreates.
            iNewObjectClone.Add(newObject.CreateSerializationHelper());
        }

        public CommandAdd(IEnumerable<TELBENIAComposeVSE> newObjects)
        {
            foreach (TELBENIAComposeVSE myOE in newObjects)
            {
                iNewObjectClone.Add(myOE.CreateSerializationHelper());
            }
        }

        public override void Undo(TELBENIAComposeCanvas drawingCanvas)
        {
            TELBENIAComposeVSE vec = null;
            foreach (TELBENIA_VSESerializationHelper clone in iNewObjectClone)
            {
                // This is a linear search by ID for each stored helper, so Undo costs helpers
                // times elements.
                foreach (TELBENIAComposeVSE verEntity in drawingCanvas.VectorSubElements)
                {
                    if (verEntity.ID == clone.ID)
                    {
                        vec = verEntity;
                        break;
                    }
                }
                if (vec != null)
                {
                    drawingCanvas.RemoveVectorSubElement(vec);
                }
            }
        }

        public override void Redo(TELBENIAComposeCanvas drawingCanvas)
        {
            TELBENIAHelpers.UnselectAll(drawingCanvas);
            foreach (TELBENIA_VSESerializationHelper clone in iNewObjectClone)
            {
                drawingCanvas.AddVectorSubElement(clone.CreateTELBENIAComposeVSE(drawingCanvas, 0.5, drawingCanvas.TELBENIAComposeXML.GetCurrentPreset(), drawingCanvas.TELBENIAComposeXML.GetCurrentPreset()));
            }
            drawingCanvas.RefreshClip();
            drawingCanvas.RedrawShapes();
        }

    }
}
