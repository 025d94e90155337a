/*
 * Pointer tool for the compose canvas. A click selects the last visible element in the list whose
 * bounds contain the cursor, dragging moves the whole selection, and releasing snaps it to the
 * grid and records the move for undo. OnMouseDown sets the mode and takes a CommandChangeState
 * snapshot of the selection. OnMouseMove applies incremental deltas, and OnMouseUp snaps, releases
 * capture and calls AddChangeToHistory. For named elements, each move is also written into the
 * chosen preset's per-element changes.
 */
using System.Windows;
using System.Windows.Input;
using WELLERO.VectorSubElements;
using ALDADEX.Canvas;
using WELLERO.Visuals.DisplayOnly;

namespace ALDADEX.TELBENIA
{
    public class TELBENIAEditToolPointer : TELBENIAEditTool
    {
        private enum SelectionMode
        {
            None,
            Move
        }

        /// <summary>
        /// None means no element was hit on mouse down, and Move means the selection is being
        /// dragged.
        /// </summary>
        private SelectionMode iSelectMode = SelectionMode.None;
        private Point iLastPoint = new Point(0, 0);
        /// <summary>
        /// This is set on the first captured drag step, so a click without movement adds nothing to
        /// history.
        /// </summary>
        private bool iWasMove;
        /// <summary>
        /// This is created on mouse down only when an element is hit, and cleared once it is handed
        /// to history.
        /// </summary>
        private CommandChangeState iCommandChangeState;


        public override void OnMouseDown(TELBENIAComposeCanvas telbeniaComposeCanvas, MouseButtonEventArgs e)
        {
            iCommandChangeState = null;
            iWasMove = false;
            Point myPoint = e.GetPosition(telbeniaComposeCanvas);
            iSelectMode = SelectionMode.None;
            TELBENIAComposeVSE ec = null;
            // The preset named by Preset is created or fetched here, and is used only to check
            // whether hit elements are visible.
            var preset = telbeniaComposeCanvas.TELBENIAComposeXML.CreateOrGetPreset(telbeniaComposeCanvas.TELBENIAComposeXML.Preset);
            //
            // Nalezeni nejvrsiho objektu pod kurzorem mysi
            //
            if (iSelectMode == SelectionMode.None)
            {
                // Scans from the last element down, so later elements in the list win when several
                // contain the point. Elements hidden in the preset are skipped even when their
                // bounds contain the point.
                for (int index = telbeniaComposeCanvas.VectorSubElements.Count - 1; index >= 0; index--)
                {
                    TELBENIAComposeVSE comEntity;
                    comEntity = telbeniaComposeCanvas.VectorSubElements[index];
                    var vseChanges = preset.CreateOrGetPresetVSEChanges(comEntity.Name);
                    if (comEntity.ActualBoundingRect.Contains(myPoint) && vseChanges.IsVisible)
                    {
                        ec = telbeniaComposeCanvas.VectorSubElements[index];                        
                        break;
                    }

                }
                //
                // Zada se objekt pod kurzorem - tzn. zvoleno prvni povoleni, tedy Presunti
                //
                if (ec != null)
                {
                    iSelectMode = SelectionMode.Move;
                    // Only Ctrl alone counts, since Ctrl+Shift compares unequal to Control.
                    // Without it, clicking an unselected element replaces the selection, while
                    // clicking a selected one keeps the whole selection for dragging.
                    if (Keyboard.Modifiers != ModifierKeys.Control && !ec.IsSelected)
                    {
                        TELBENIAHelpers.UnselectAll(telbeniaComposeCanvas);
                    }
                    ec.IsSelected = true;
                    telbeniaComposeCanvas.Cursor = Cursors.SizeAll;
                    // The snapshot is taken after the hit element is marked selected, so that
                    // element is included.
                    iCommandChangeState = new CommandChangeState(telbeniaComposeCanvas);
                }
            }
            //
            // Jestlize ani jeden objekt nebyl zvolen, vsechny odznaci
            //
            if (iSelectMode == SelectionMode.None)
            {
                if (Keyboard.Modifiers != ModifierKeys.Control)
                {
                    TELBENIAHelpers.UnselectAll(telbeniaComposeCanvas);
                }
            }
            iLastPoint = myPoint;
            // Capture keeps move and up events coming to the canvas during the drag, even outside
            // its bounds.
            telbeniaComposeCanvas.CaptureMouse();
        }

        public override void OnMouseMove(TELBENIAComposeCanvas telbeniaComposeCanvas, MouseEventArgs e)
        {
            if (e.MiddleButton == MouseButtonState.Pressed || e.RightButton == MouseButtonState.Pressed)
            {
                telbeniaComposeCanvas.Cursor = TELBENIAHelpers.DefaultCursor;
            }
            else
            {
                Point myPoint = e.GetPosition(telbeniaComposeCanvas);
                if (e.LeftButton == MouseButtonState.Released)
                {
                    telbeniaComposeCanvas.Cursor = TELBENIAHelpers.DefaultCursor;
                }
                else
                {
                    // Without capture, a left-button move is ignored.
                    if (!telbeniaComposeCanvas.IsMouseCaptured)
                    {
                        return;
                    }
                    iWasMove = true;
                    // Deltas are relative to the previous move event, not to the mouse-down point.
                    double fX = myPoint.X - iLastPoint.X;
                    double fY = myPoint.Y - iLastPoint.Y;
                    iLastPoint = myPoint;
                    //
                    // Objekt je beran
                    //
                    if (iSelectMode == SelectionMode.Move)
                    {
                        var currentPreset = telbeniaComposeCanvas.TELBENIAComposeXML.GetCurrentPreset();
                        // Without a current preset the drag is cancelled and the user is told.
                        // Later moves in this drag do nothing because the mode is now None.
                        if (currentPreset == null)
                        {
                            iSelectMode = SelectionMode.None;
                            MessageBox.Show("Selected preset is not created. Please use 'Add Preset' and select newly created preset.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                            return;
                        }
                        foreach (TELBENIAComposeVSE comEntity in telbeniaComposeCanvas.Selection)
                        {
                            // Translation grows by twice the mouse delta, so a 3 pixel mouse move
                            // shifts TranslateX by 6.
                            comEntity.TranslateX += fX * 2;
                            comEntity.TranslateY += fY * 2;
                            // Unnamed elements move on screen but get no preset entry.
                            if (!string.IsNullOrEmpty(comEntity.Name))
                            {
                                var p = telbeniaComposeCanvas.TELBENIAComposeXML.CreateOrGetPreset(telbeniaComposeCanvas.TELBENIAComposeXML.Preset);
                                var vseChanges = p.CreateOrGetPresetVSEChanges(comEntity.Name);
                                vseChanges.TranslateX = comEntity.TranslateX;
                                vseChanges.TranslateY = comEntity.TranslateY;
                            }
                            comEntity.Refresh(true);
                        }
                    }


                }
            }
        }

        public override void OnMouseUp(TELBENIAComposeCanvas telbeniaComposeCanvas, MouseButtonEventArgs e)
        {
            if (iSelectMode == SelectionMode.Move)
            {
                // Holding Ctrl alone on release skips snapping.
                if (Keyboard.Modifiers != ModifierKeys.Control)
                {
                    foreach (TELBENIAComposeVSE comEntity in telbeniaComposeCanvas.Selection)
                    {
                        // Passes half the grid size and doubles the returned distance, the same
                        // doubling used for the mouse deltas.
                        comEntity.TranslateX += comEntity.GetCenterXDistanceToSnapLine(telbeniaComposeCanvas.SnapGridSize / 2) * 2;
                        comEntity.TranslateY += comEntity.GetCenterYDistanceToSnapLine(telbeniaComposeCanvas.SnapGridSize / 2) * 2;
                        if (!string.IsNullOrEmpty(comEntity.Name))
                        {
                            var p = telbeniaComposeCanvas.TELBENIAComposeXML.CreateOrGetPreset(telbeniaComposeCanvas.TELBENIAComposeXML.Preset);
                            var vseChanges = p.CreateOrGetPresetVSEChanges(comEntity.Name);
                            vseChanges.TranslateX = comEntity.TranslateX;
                            vseChanges.TranslateY = comEntity.TranslateY;
                        }
                        comEntity.Refresh(true);
                }
                }
            }
            //
            // jestlize uzivatel budto nezadal tah nebo zadal tah mysi mimo canvas,
            // nedojde k volani funkce MouseUp - canvas ted nema zachyceny mys
            // akce je ukoncena
            //
            if (!telbeniaComposeCanvas.IsMouseCaptured)
            {
                telbeniaComposeCanvas.Cursor = TELBENIAHelpers.DefaultCursor;
                iSelectMode = SelectionMode.None;
            }
            else
            {
                telbeniaComposeCanvas.ReleaseMouseCapture();
                telbeniaComposeCanvas.Cursor = TELBENIAHelpers.DefaultCursor;
                iSelectMode = SelectionMode.None;
                // A change is recorded only when capture was still held at release.
                AddChangeToHistory(telbeniaComposeCanvas);
            }
        }

        public override void SetCursor(TELBENIAComposeCanvas telbeniaComposeCanvas)
        {
            telbeniaComposeCanvas.Cursor = TELBENIAHelpers.DefaultCursor;
        }

        /// <summary>
        /// Takes the after-snapshot, pushes the command and clears the field, so one command is
        /// never added twice. Nothing is recorded unless an element was hit and the mouse moved.
        /// </summary>
        public void AddChangeToHistory(TELBENIAComposeCanvas telbeniaComposeCanvas)
        {
            if (iCommandChangeState != null && iWasMove)
            {
                iCommandChangeState.NewState(telbeniaComposeCanvas);
                telbeniaComposeCanvas.AddCommandToHistory(iCommandChangeState);
                iCommandChangeState = null;
            }
        }

    }
}
