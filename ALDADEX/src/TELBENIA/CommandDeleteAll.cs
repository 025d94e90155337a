/*
 * Undo/redo command for clearing the canvas. The constructor snapshots every element in order
 * before the clear. Undo appends them all back and refreshes the clip, and Redo clears the canvas
 * again.
 */
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using ALDADEX.Canvas;

namespace ALDADEX.TELBENIA
{
    //
    // Ten command provadi ulozeni objektu
    //
    internal class CommandDeleteAll : CommandBase
    {
        readonly List<TELBENIA_VSESerializationHelper> iCloneList;

        public CommandDeleteAll(TELBENIAComposeCanvas drawingCanvas)
        {
            iCloneList = new List<TELBENIA_VSESerializationHelper>();
            foreach (TELBENIAComposeVSE verEntity in drawingCanvas.VectorSubElements)
                iCloneList.Add(verEntity.CreateSerializationHelper());
        }

        public override void Undo(TELBENIAComposeCanvas drawingCanvas)
        {
            // Undo appends rather than inserts, so any elements already on the canvas stay ahead
            // of the restored ones in the list.
            foreach (TELBENIA_VSESerializationHelper clone in iCloneList)
                drawingCanvas.AddVectorSubElement(clone.CreateTELBENIAComposeVSE(drawingCanvas, 0.5, drawingCanvas.TELBENIAComposeXML.GetDefaultPreset(), drawingCanvas.TELBENIAComposeXML.GetCurrentPreset()));
            drawingCanvas.RefreshClip();
        }

        public override void Redo(TELBENIAComposeCanvas drawingCanvas)
        {
            drawingCanvas.ClearAllVectorSubElements();
        }

    }
}
