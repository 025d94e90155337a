/*
 * Undo/redo command for changes to the properties of selected elements, such as a drag move. The
 * constructor snapshots only the elements selected at that moment, and NewState snapshots the
 * selected ones again after the change. Undo and Redo swap in the matching snapshot by ID at each
 * element's current position, leave every other element untouched, then refresh the clip.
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
    internal class CommandChangeState : CommandBase
    {
        readonly List<TELBENIA_VSESerializationHelper> iListBefore;
        /// <summary>
        /// This stays null until NewState runs, and Redo reads it.
        /// </summary>
        List<TELBENIA_VSESerializationHelper> iListAfter;

        //
        // Tento command zajisti SaveState
        //
        public CommandChangeState(TELBENIAComposeCanvas drawingCanvas)
        {
            FillList(drawingCanvas.VectorSubElements, out iListBefore);
        }
        
        //
        // Tento command zajisti Undo
        //
        public override void Undo(TELBENIAComposeCanvas drawingCanvas)
        {
            ReplaceObjects(drawingCanvas, iListBefore);
            drawingCanvas.RefreshClip();
        }
        
        //
        // Tento command zajisti Redo
        //
        public override void Redo(TELBENIAComposeCanvas drawingCanvas)
        {
            ReplaceObjects(drawingCanvas, iListAfter);
            drawingCanvas.RefreshClip();
        }

        public void NewState(TELBENIAComposeCanvas drawingCanvas)
        {
            FillList(drawingCanvas.VectorSubElements, out iListAfter);
        }

        #region Privatni pomocne funkce

        private static void ReplaceObjects(TELBENIAComposeCanvas drawingCanvas, List<TELBENIA_VSESerializationHelper> list)
        {
            // Walks the canvas by index and replaces each element whose ID appears in the list,
            // keeping its position. For example, with elements A, B, C and a snapshot of B, only
            // index 1 is removed and reinserted, so the order stays A, B, C.
            for (int myI = 0; myI < drawingCanvas.VectorSubElements.Count; myI++)
            {
                foreach (TELBENIA_VSESerializationHelper clone in list)
                {
                    if (clone.ID == drawingCanvas.VectorSubElements[myI].ID)
                    {
                        drawingCanvas.RemoveVectorSubElementAt(myI);
                        drawingCanvas.InsertVectorSubElement(myI, clone.CreateTELBENIAComposeVSE(drawingCanvas, 0.5, drawingCanvas.TELBENIAComposeXML.GetDefaultPreset(), drawingCanvas.TELBENIAComposeXML.GetCurrentPreset()));
                    }
                }
            }
        }

        private static void FillList(List<TELBENIAComposeVSE> vectorList, out List<TELBENIA_VSESerializationHelper> listToFill)
        {
            listToFill = new List<TELBENIA_VSESerializationHelper>();
            foreach (TELBENIAComposeVSE obj in vectorList)
            {
                // The selection is read at snapshot time, so the before and after lists cover the
                // same elements only if the selection did not change in between.
                if (obj.IsSelected)
                {
                    listToFill.Add(obj.CreateSerializationHelper());
                }
            }
        }
        #endregion
    }
}
