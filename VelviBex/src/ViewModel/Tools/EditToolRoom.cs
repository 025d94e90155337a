using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Reflection;

using log4net;

using WELLERO.PropertiesOfVisuals;
using WELLERO.Visuals.Editable;
using WELLERO.Visuals.Transformable;
using VelviBex.Mediator;
using VelviBex.Model;
using VelviBex.Utils;
using VelviBex.ViewModel.Tools.UndoRedo;
using VelviBex.Model.ObjectIdGenerators;

namespace VelviBex.ViewModel.Tools
{
    /// <summary>
    /// Tool that draws a room outline point by point; any non-auxiliary button press starts the
    /// outline or adds a corner, and the auxiliary button finishes it and registers the room.
    /// </summary>
    public class EditToolRoom : EditToolObject
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly ILog AppFlowLog = LogManager.GetLogger("CurrentAppFlowLog");

        /// <summary>
        /// True only between the first corner of an outline and its completion; together with a
        /// non-null temporary polyline it decides whether a click starts an outline or extends one.
        /// </summary>
        private bool iCreatingRoom;

        #region IEditTool Members

        /// <summary>
        /// Pointer button down
        /// </summary>
        /// <param name="vm">View model</param>
        /// <param name="button">Which button</param>
        /// <param name="point">Pointer position at which the event happened</param>
        public override void PointerButtonDown(HomeDrawingViewModel vm, PointerButtonsEnum button, Point point)
        {
            // Recover the real point coordinates
            point = vm.DTP.TransformByRealScale(point);

            // Selected floor
            FloorViewModel fvm = vm.SelectedFloorViewModel;

            // Snap to guidelines
            double? xSnap;
            double? ySnap;
            // Snapping happens before the button is examined, so both the first corner and every
            // added corner land on a guideline when one is within the threshold.
            CalcSnapToGuidelines(vm, out xSnap, out ySnap, point);
            if (xSnap != null) point.X = xSnap.Value;
            if (ySnap != null) point.Y = ySnap.Value;

            // Select the button pressed
            if ((button == PointerButtonsEnum.Auxiliary) && (fvm.EditableRoomViewModel.TemporaryEditablePolyline != null))
            {
                // A zero duration replaces the open-ended hint shown while the outline was being
                // drawn.
                Mediator.Mediator.NotificationMessageSend(NotificationMessages.Hints.CreatingRoom(TimeSpan.Zero));

                // Stop the pointer release from behing overriden
                vm.Events.SuggestPointerRelease();

                // Must scale the polyline, so that it is drawn at the current zoom (but with the real, original, size)
                fvm.EditableRoomViewModel.TemporaryEditablePolyline.Scale(vm.DTP.AsRealInversedScale, vm.DTP.AsRealInversedScale, 0, 0);

                // Save the properties of the polyline
                PropertiesOfPolyline props = fvm.EditableRoomViewModel.TemporaryEditablePolyline.Properties.CloneAsPropertiesOfPolyline();

                // Get back to the original temporary polyline size
                fvm.EditableRoomViewModel.DettachTemporaryEditablePolyline();
                
                // Create the new Room
                Room newRoom = new Room { Walls = props };

                // Give suggestion for name and map number (constructor of the room window)
                vm.Events.SuggestSetRoomName(new HomeDrawingViewModel.EventBroker.SetRoomNameSuggestedEventArgs { Room = newRoom });

                // Show the dialog
                if (!String.IsNullOrWhiteSpace(newRoom.Name)) // Process if not blank
                {
                    // Tracks whether an id was assigned, so a failed registration adds no undo
                    // entry and raises no invalidation for a room that never joined the drawing.
                    bool registered = false;

                    try
                    {
                        // Registration comes before adding to the floor; if no free id exists, the
                        // room is not added to the floor.
                        vm.Correlations.RegisterAndAssignObjectId(newRoom);
                        registered = true;
                        vm.SelectedFloorViewModel.AddRoom(newRoom);
                    }
                    catch (NoFreeIdException e)
                    {
                        // The exception text is the caption and the full exception plus generator
                        // name is the body of the error message.
                        var caption = e.Message;
                        var message = e + " Generator: " + e.GeneratorName;
                        Mediator.Mediator.UIMessageSend(caption, message, UIMessageTypes.Error);
                    }

                    // Clear the mesaage written by the temporary polyline
                    vm.Events.SuggestProjection(null);

                    // Return to the previous tool
                    vm.SelectPointerTool();
                    // The tool leaves creation mode whether or not registration succeeded, so the
                    // next press begins a new outline.
                    iCreatingRoom = false;

                    // Clear the guidelines
                    vm.Events.DoSnapToGuidelines(null, null, false);

                    // Registering the command after the room is already drawn means the undo
                    // history starts from a state where the room exists.
                    if (registered)
                    {
                        vm.Events.SuggestInvalidateForAdded(newRoom);
                        UndoRedoManager.Singleton.RegisterCommand(new EditToolRoomCommand(newRoom, this, vm));
                        vm.Events.SuggestInvalidateForRefresh(newRoom);
                    }
                    // Logged even when registration failed, so a log line does not prove the room
                    // exists.
                    AppFlowLog.Debug(String.Format("Created Room: {0} On parent Floor: {1}", newRoom, vm.SelectedFloorViewModel.FloorModel));
                }
            }
            else
            {
                // A fresh outline starts when no polyline is attached or a previous one was
                // finished, even if a stale polyline is still attached.
                if ((fvm.EditableRoomViewModel.TemporaryEditablePolyline == null) || (!iCreatingRoom))
                {
                    // Start creating the room, attach a line object
                    iCreatingRoom = true;
                    fvm.EditableRoomViewModel.AttachTemporaryEditablePolyline(point);
                    vm.Events.SuggestPointerCapture();

                    // The open-ended hint stays until the outline is completed.
                    Mediator.Mediator.NotificationMessageSend(NotificationMessages.Hints.CreatingRoom(TimeSpan.MaxValue));
                }
                else
                {
                    // Add a point to the current line
                    fvm.EditableRoomViewModel.TemporaryEditablePolyline.AddPoint(point);
                }
            }
        }

        /// <summary>
        /// Pointer move
        /// </summary>
        /// <param name="vm">View model</param>
        /// <param name="button">Which button</param>
        /// <param name="point">Pointer position at which the event happened</param>
        public override void PointerMove(HomeDrawingViewModel vm, PointerButtonsEnum button, Point point)
        {
            FloorViewModel fvm = vm.SelectedFloorViewModel;

            // Moves arrive in screen coordinates and are converted the same way as presses, so
            // snapping compares like with like.
            point = vm.DTP.TransformByRealScale(point);

            double? xSnap;
            double? ySnap;
            // The result is true when no outline is in progress; then only the guidelines are
            // updated and no rubber-band segment is drawn.
            bool snapCalculated = CalcSnapToGuidelines(vm, out xSnap, out ySnap, point);
            if (xSnap != null) point.X = xSnap.Value;
            if (ySnap != null) point.Y = ySnap.Value;
            vm.Events.DoSnapToGuidelines(xSnap, ySnap, snapCalculated);

            if (snapCalculated)
                return;

            Point originalPoint = point;
            // The last fixed corner is the anchor for the angle constraint and the length readout.
            Point previousPoint = fvm.EditableRoomViewModel.TemporaryEditablePolyline.GetHandle(fvm.EditableRoomViewModel.TemporaryEditablePolyline.HandleCount - 1);

            // Allow respecting whole angles
            Point alignedPoint = originalPoint;

            // Holding Shift or Control turns off whole-angle constraint, leaving the point free or
            // only guideline-snapped.
            if ((Keyboard.Modifiers & ModifierKeys.Shift) != ModifierKeys.Shift && (Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control)
                VelviBex.Utils.Math.ConstrainToWholeAngles(ref alignedPoint, originalPoint, previousPoint, xSnap, ySnap);

            // Index HandleCount addresses the moving end one past the last fixed corner.
            fvm.EditableRoomViewModel.TemporaryEditablePolyline.MoveHandleTo(alignedPoint, fvm.EditableRoomViewModel.TemporaryEditablePolyline.HandleCount);

            // Suggest the real length with the current width
            Vector v = new Vector(alignedPoint.X - previousPoint.X, alignedPoint.Y - previousPoint.Y);
            // The segment length is divided by the scale to give the real length; for example 50
            // units at scale 2 reports 25.
            vm.Events.SuggestProjection(VelviBex.Utils.Projection.LogicalToRealAsString(v.Length * (1 / vm.DTP.Scale)));
        }

        /// <summary>
        /// Double click
        /// </summary>
        /// <param name="vm">View model</param>
        /// <param name="point">Pointer position at which the event happened</param>
        public override void DoubleClick(HomeDrawingViewModel vm, PointerButtonsEnum pb, Point point)
        {
            // Do nothing
        }

        /// <summary>
        /// Pointer button up
        /// </summary>
        /// <param name="vm">View model</param>
        /// <param name="button">Which button</param>
        /// <param name="point">Pointer position at which the event happened</param>
        public override void PointerButtonUp(HomeDrawingViewModel vm, PointerButtonsEnum button, Point point)
        {
            // Do nothing
        }

        /// <summary>
        /// Returns true when no outline is in progress, which callers use to skip the drawing work
        /// of a move.
        /// </summary>
        private bool CalcSnapToGuidelines(HomeDrawingViewModel vm, out double? xSnap, out double? ySnap, Point point)
        {
            FloorViewModel fvm = vm.SelectedFloorViewModel;
            double snapTreshold;
            bool createRoomStarted = (fvm.EditableRoomViewModel.TemporaryEditablePolyline != null) && (iCreatingRoom);

            // Control alone disables guideline snapping entirely; Control combined with another
            // modifier does not.
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                xSnap = null;
                ySnap = null;
                return !createRoomStarted;
            }

            if (!createRoomStarted)
            {
                // A tight threshold before drawing starts, so the first corner snaps only when it
                // is very close to a guideline; while drawing, 10 units make alignment easier.
                snapTreshold = 2;
            }
            else
            {
                snapTreshold = 10;
            }

            // The last point of the temporary polyline is the one following the pointer, so it is
            // skipped to stop it snapping to itself.
            EditToolRoom.CalcSnapToGuidelines(vm, createRoomStarted, createRoomStarted ? fvm.EditableRoomViewModel.TemporaryEditablePolyline.Properties.Points.Length - 1 : 0,
                null, snapTreshold, point, out xSnap, out ySnap);

            return !createRoomStarted;
        }

        // This method will be resued in other tools
        internal static void CalcSnapToGuidelines(HomeDrawingViewModel vm,
            bool useTemporaryEditablePolyline, int skipHandleNr, Room skipRoom, double snapTreshold, Point point, out double? xSnap, out double? ySnap)
        {
            // Reusable snapping: collects X and Y values of every corner on the floor and snaps
            // each axis independently to the nearest one within the threshold.
            FloorViewModel fvm = vm.SelectedFloorViewModel;

            // First, collect all important guidlinepoints
            HashSet<double> guidelinesX = new HashSet<double>();
            HashSet<double> guidelinesY = new HashSet<double>();

            foreach (Room existingRoom in fvm.FloorModel.Rooms)
            {
                // Lets a tool editing an existing room exclude that room's own corners.
                if (skipRoom != null)
                    if (skipRoom == existingRoom)
                        continue;

                foreach (Point p in existingRoom.Walls.Points)
                {
                    // Stored room points are in real coordinates and are converted to the same
                    // space as the pointer.
                    Point transP = vm.DTP.TransformByRealScale(p);
                    guidelinesX.Add(transP.X);
                    guidelinesY.Add(transP.Y);
                }
            }

            if (useTemporaryEditablePolyline)
            {
                // Temporary polyline points are added without conversion, unlike room corners.
                Point[] points = fvm.EditableRoomViewModel.TemporaryEditablePolyline.Properties.Points.ToArray();
                for (int i = 0; i < points.Length; i++)
                {
                    if (i == skipHandleNr)
                        continue;
                    guidelinesX.Add(points[i].X);
                    guidelinesY.Add(points[i].Y);
                }
            }

            // Calculate the guidelines to which the point snaps

            double pointX = point.X;
            double pointY = point.Y;

            xSnap = null;
            ySnap = null;

            // MaxValue means an empty guideline set never passes the threshold, leaving both snaps
            // null.
            double delta_snapX = double.MaxValue;
            double delta_snapY = double.MaxValue;
            double xSnapTest = 0;
            double ySnapTest = 0;

            foreach (double d in guidelinesX)
            {
                // Strict less-than keeps the first of equally distant guidelines.
                if (System.Math.Abs(d - pointX) < delta_snapX)
                {
                    delta_snapX = System.Math.Abs(d - pointX);
                    xSnapTest = d;
                }
            }
            foreach (double d in guidelinesY)
            {
                if (System.Math.Abs(d - pointY) < delta_snapY)
                {
                    delta_snapY = System.Math.Abs(d - pointY);
                    ySnapTest = d;
                }
            }
            // The threshold is inclusive; with threshold 10 a guideline exactly 10 away still
            // snaps.
            if (delta_snapX <= snapTreshold)
            {
                xSnap = xSnapTest;
            }
            if (delta_snapY <= snapTreshold)
            {
                ySnap = ySnapTest;
            }
        }
        #endregion
    }
}
