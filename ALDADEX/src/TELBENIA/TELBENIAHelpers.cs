/*
 * Selection and arrangement helpers for the compose canvas, and the editing ones record an undo
 * command when there is something to change. Selection is just the IsSelected flag on each
 * element. Delete and reorder build their command before changing the element list, and reordering
 * calls NewState afterwards before adding it to history. DeleteAll adds its command first and then
 * clears. Deletions also remove the presets' per-element entries.
 */
using System.Windows;
using System.Windows.Input;
using WELLERO.Model;
using WELLERO.VectorSubElements;
using ALDADEX.Canvas;

namespace ALDADEX.TELBENIA
{
    internal static class TELBENIAHelpers
    {
        public static Cursor DefaultCursor
        {
            get { return Cursors.Arrow; }
        }

        public static void SelectAll(TELBENIAComposeCanvas telbeniaComposeCanvas)
        {
            foreach (TELBENIAComposeVSE comEntity in telbeniaComposeCanvas.VectorSubElements)
            {
                comEntity.IsSelected = true;
            }
        }

        public static void UnselectAll(TELBENIAComposeCanvas telbeniaComposeCanvas)
        {
            foreach (TELBENIAComposeVSE comEntity in telbeniaComposeCanvas.VectorSubElements)
            {
                comEntity.IsSelected = false;
            }
        }

        public static void DeleteSelection(TELBENIAComposeCanvas telbeniaComposeCanvas)
        {
            // The command is built before anything is removed, because its constructor reads the
            // current selection and positions.
            CommandDelete command = new CommandDelete(telbeniaComposeCanvas);
            bool needInvalidate = false;
            // Runs backward so that removing an element does not shift the indexes still to be
            // visited.
            for (int myIndex = telbeniaComposeCanvas.VectorSubElements.Count - 1; myIndex >= 0; myIndex--)
            {
                if (telbeniaComposeCanvas.VectorSubElements[myIndex].IsSelected)
                {
                    var vse = telbeniaComposeCanvas.VectorSubElements[myIndex];
                    // Each active preset loses its change entry for the element's name, if it has
                    // one.
                    foreach (Preset p in telbeniaComposeCanvas.TELBENIAComposeXML.ActivePresets)
                    {
                        var c = p.GetChangeFor(vse.Name);
                        if (c != null)
                            p.Changes.Remove(c);
                    }
                    telbeniaComposeCanvas.RemoveVectorSubElementAt(myIndex);
                    needInvalidate = true;
                }
            }
            // Nothing is added to history when no element was selected.
            if (needInvalidate)
            {
                telbeniaComposeCanvas.AddCommandToHistory(command);
            }
        }

        public static void DeleteAll(TELBENIAComposeCanvas telbeniaComposeCanvas)
        {
            if (telbeniaComposeCanvas.VectorSubElements.Count > 0)
            {
                // The command is added before the clear so that it snapshots the elements still
                // present.
                telbeniaComposeCanvas.AddCommandToHistory(new CommandDeleteAll(telbeniaComposeCanvas));
                for (int i = 1; i < 97; i++)
                    telbeniaComposeCanvas.TELBENIAComposeXML.Presets[i] = null;
                telbeniaComposeCanvas.TELBENIAComposeXML.Presets[0].Changes.Clear();
                telbeniaComposeCanvas.ClearAllVectorSubElements();
            }
        }

        public static void MoveSelectionToFront(TELBENIAComposeCanvas telbeniaComposeCanvas)
        {
            System.Collections.Generic.List<TELBENIA_VSESerializationHelper> shapesClone = new System.Collections.Generic.List<TELBENIA_VSESerializationHelper>();
            CommandChangeOrder command = new CommandChangeOrder(telbeniaComposeCanvas);
            // Walking backward, unselected elements are prepended and selected ones appended. For
            // example, A, B*, C, D* becomes A, C, D, B, so the selected elements end up last in
            // reverse order.
            for (int myIndex = telbeniaComposeCanvas.VectorSubElements.Count - 1; myIndex >= 0; myIndex--)
            {
                if (!telbeniaComposeCanvas.VectorSubElements[myIndex].IsSelected)
                {
                    shapesClone.Insert(0, telbeniaComposeCanvas.VectorSubElements[myIndex].CreateSerializationHelper());
                }
                else
                {
                    shapesClone.Add(telbeniaComposeCanvas.VectorSubElements[myIndex].CreateSerializationHelper());
                }

            }
            // Every element is rebuilt from its clone, so the live objects are replaced by new
            // ones.
            telbeniaComposeCanvas.ClearAllVectorSubElements();
            foreach (TELBENIA_VSESerializationHelper helper in shapesClone)
            {
                telbeniaComposeCanvas.AddVectorSubElement(helper.CreateTELBENIAComposeVSE(telbeniaComposeCanvas, 0.5, telbeniaComposeCanvas.TELBENIAComposeXML.GetDefaultPreset(), telbeniaComposeCanvas.TELBENIAComposeXML.GetCurrentPreset()));
            }
            // Any non-empty canvas records a command, even when the order did not change.
            if (shapesClone.Count > 0)
            {
                command.NewState(telbeniaComposeCanvas);
                telbeniaComposeCanvas.AddCommandToHistory(command);
            }
        }

        public static void MoveSelectionToBack(TELBENIAComposeCanvas telbeniaComposeCanvas)
        {
            System.Collections.Generic.List<TELBENIA_VSESerializationHelper> shapesClone = new System.Collections.Generic.List<TELBENIA_VSESerializationHelper>();
            CommandChangeOrder command = new CommandChangeOrder(telbeniaComposeCanvas);
            for (int myIndex = telbeniaComposeCanvas.VectorSubElements.Count - 1; myIndex >= 0; myIndex--)
            {
                // This mirrors MoveSelectionToFront with the roles swapped. For example, A, B*, C,
                // D* becomes B, D, C, A: the selected elements keep their order and come first,
                // and the unselected ones come after in reverse order.
                if (telbeniaComposeCanvas.VectorSubElements[myIndex].IsSelected)
                {
                    shapesClone.Insert(0, telbeniaComposeCanvas.VectorSubElements[myIndex].CreateSerializationHelper());
                }
                else
                {
                    shapesClone.Add(telbeniaComposeCanvas.VectorSubElements[myIndex].CreateSerializationHelper());
                }
            }
            telbeniaComposeCanvas.ClearAllVectorSubElements();
            foreach (TELBENIA_VSESerializationHelper helper in shapesClone)
            {
                telbeniaComposeCanvas.AddVectorSubElement(helper.CreateTELBENIAComposeVSE(telbeniaComposeCanvas, 0.5, telbeniaComposeCanvas.TELBENIAComposeXML.GetDefaultPreset(), telbeniaComposeCanvas.TELBENIAComposeXML.GetCurrentPreset()));
            }
            if (shapesClone.Count > 0)
            {
                command.NewState(telbeniaComposeCanvas);
                telbeniaComposeCanvas.AddCommandToHistory(command);
            }
        }


    }
}
