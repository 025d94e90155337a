/*
 * Undo/redo command for reordering the canvas elements, holding two full snapshots of every
 * element in canvas order. The constructor records the order before the change. NewState must be
 * called after the change to record the order after it, and Redo needs that list. Both Undo and
 * Redo clear the canvas and re-add every element from the chosen snapshot, so the whole element
 * list is rebuilt from clones, not just the moved elements.
 */
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using ALDADEX.Canvas;
using WELLERO.VectorSubElements;

namespace ALDADEX.TELBENIA
{
    //
    // Ten command provadi dve akce
    // 1) v konstruktoru zjisti stav prestrenu v editoru pred zmenou
    // 2) v NewState zjisti stav po zmene
    //
    internal class CommandChangeOrder : CommandBase
    {
        readonly List<TELBENIA_VSESerializationHelper> iListBefore;
        /// <summary>
        /// This is not readonly because NewState fills it after construction, and it stays null
        /// until then.
        /// </summary>
        List<TELBENIA_VSESerializationHelper> iListAfter;

        //
        // Tento command zajisti SaveState
        //
        public CommandChangeOrder(TELBENIAComposeCanvas drawingCanvas)
        {
            FillList(drawingCanvas, out iListBefore);
        }

        //
        // Tento command zajisti Undo
        //
        public override void Undo(TELBENIAComposeCanvas drawingCanvas)
        {
            ChangeOrder(drawingCanvas, iListBefore);
        }

        //
        // Tento command zajisti Redo
        //
        public override void Redo(TELBENIAComposeCanvas drawingCanvas)
        {
            ChangeOrder(drawingCanvas, iListAfter);
        }

        public void NewState(TELBENIAComposeCanvas drawingCanvas)
        {
            FillList(drawingCanvas, out iListAfter);
        }

        #region Privatni pomocne funkce

        private static void FillList(TELBENIAComposeCanvas drawingCanvas, out List<TELBENIA_VSESerializationHelper> listToFill)
        {
            listToFill = new List<TELBENIA_VSESerializationHelper>();
            foreach (TELBENIAComposeVSE obj in drawingCanvas.VectorSubElements)
                listToFill.Add(obj.CreateSerializationHelper());
        }

        private static void ChangeOrder(TELBENIAComposeCanvas drawingCanvas, IEnumerable<TELBENIA_VSESerializationHelper> indexList)
        {
            drawingCanvas.ClearAllVectorSubElements();
            // Elements are re-added in snapshot order, which is what restores the stacking order.
            // Each is rebuilt with the default preset and the current preset as its two preset
            // arguments.
            foreach (TELBENIA_VSESerializationHelper clone in indexList)
                drawingCanvas.AddVectorSubElement(clone.CreateTELBENIAComposeVSE(drawingCanvas, 0.5, drawingCanvas.TELBENIAComposeXML.GetDefaultPreset(), drawingCanvas.TELBENIAComposeXML.GetCurrentPreset()));
        }

        #endregion
    }
}
