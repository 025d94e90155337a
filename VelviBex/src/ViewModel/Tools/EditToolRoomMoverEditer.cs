/*
 * Drives mouse editing of rooms on the selected floor. A press grabs a handle or the name of the
 * selected room, or else selects the visible room under the point, and sets the mode later moves
 * follow. While a room is selected, its walls live in a temporary polyline scaled to display space
 * and the real room is hidden. Moves translate that copy along with the name and the room's
 * children, drag one handle, or slide the name. On release the copy is scaled back into the room's
 * walls and the name offsets are stored.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using VelviBex.Model;
using VelviBex.Utils;
using Math = System.Math;
using WELLERO.PropertiesOfVisuals;
using WELLERO.Visuals.Editable;
using log4net;
using System.Windows.Input;
using WELLERO.Model;

namespace VelviBex.ViewModel.Tools
{
    public class EditToolRoomMoverEditer : EditToolMoverBase
    {
        #region Fields

        /// <summary>
        /// Set on each press and read by later moves and the release; None means the press hit
        /// nothing this tool handles.
        /// </summary>
        private SelectionMode iSelectMode = SelectionMode.None;
        private Room iSelectedRoom = null;
        /// <summary>
        /// Remember which handle of dragging polyline was moved
        /// </summary>
        private int iMovedHandle = 0;
        /// <summary>
        /// Gates the write-back in PointerButtonUp; set by every move mode and by a quick second
        /// press on the name.
        /// </summary>
        private bool iRoomModified = false;
        /// <summary>
        /// The press point in real units, plus the display-space translation already applied to the
        /// temporary outline; each move applies only the difference.
        /// </summary>
        private Point iRoomMoveClickPoint;
        private double iRoomMoveCurrentXTranslation;
        private double iRoomMoveCurrentYTranslation;
        /// <summary>
        /// Display-space name offset summed over one drag; converted to real units and added to the
        /// room on release, then reset.
        /// </summary>
        private double iNameTranslationX;
        private double iNameTranslationY;
        /// <summary>
        /// Tick count of the last press on the name; two presses less than NameDoubleClickDelay
        /// milliseconds apart switch to name editing.
        /// </summary>
        private int iLastClickMS;
        private const int NameDoubleClickDelay = 250;        

        #endregion

        #region EditToolObject implementation

        public override void PointerButtonDown(HomeDrawingViewModel vm, PointerButtonsEnum button, Point point)
        {
            // Every press starts with no mode and no modification, so a press that hits nothing
            // leaves the tool idle.
            iRoomModified = false;
            iSelectMode = SelectionMode.None;
            //we will work on editable floor viewmodel
            FloorViewModel fvm = vm.SelectedFloorViewModel;
            // The temporary visuals are in display space, so their hit tests use the transformed
            // point, while room walls below are tested with the raw point.
            Point transformedPoint = vm.DTP.TransformByRealScale(point);

            EditablePolyline dragPolyline = fvm.EditableRoomViewModel.TemporaryEditablePolyline;
            // Handles and the name can be grabbed only when a room is already selected and its
            // outline is marked selected.
            if (iSelectedRoom != null && dragPolyline != null && dragPolyline.IsSelected)
            {
                // A positive result is a handle index; any other value falls through to the name
                // test.
                iMovedHandle = dragPolyline.MakeHitTest(transformedPoint);
                if (iMovedHandle > 0)
                {
                    //we will be editing room polyline
                    PointerDown(vm, point);
                    IsInUse = true;
                    vm.Events.SuggestPointerCapture();
                    iSelectMode = SelectionMode.RoomEdit;
                }
                else if (fvm.EditableRoomViewModel.TemporaryTransformableName != null 
                    && fvm.EditableRoomViewModel.TemporaryTransformableName.Properties.BoundingRect.Contains(transformedPoint))
                {
                    //we will be moving room name
                    PointerDown(vm, point);
                    IsInUse = true;
                    iNameTranslationX = 0;
                    iNameTranslationY = 0;
                    // Example: presses at ticks 1000 and 1200 differ by 200, under 250, so the
                    // second press enters NameEdit and marks the room modified so that release
                    // requests a name edit.
                    if (Environment.TickCount - iLastClickMS < NameDoubleClickDelay)
                    {
                        iSelectMode = SelectionMode.NameEdit;
                        iRoomModified = true;
                    }
                    iLastClickMS = Environment.TickCount;
                    vm.Events.SuggestPointerCapture();
                    if (iSelectMode != SelectionMode.NameEdit)
                        iSelectMode = SelectionMode.NameMove;
                }
            }

            // Reached when nothing of the current selection was hit, including when no room is
            // selected yet.
            if (iSelectMode == SelectionMode.None)
            {
                //we will be looking for another room for selection
                UnselectAll(vm);
                ObservableCollection<Room> rooms = fvm.FloorModel.Rooms;
                for (int i = 0; i < rooms.Count; i++)
                {
                    // Hidden rooms cannot be picked; the first visible room whose walls contain
                    // the point wins.
                    if (!rooms[i].Visible)
                        continue;
                    if (rooms[i].Walls.Contains(point))
                    {
                        //select this room
                        PointerDown(vm, point);
                        IsInUse = true;
                        vm.Events.SuggestPointerCapture();
                        iSelectedRoom = rooms[i];
                        iRoomMoveClickPoint = point;
                        iRoomMoveCurrentXTranslation = 0;
                        iRoomMoveCurrentYTranslation = 0;

                        // Builds the display-space copy that subsequent moves transform.
                        AttachScreenVisuals(vm, fvm);

                        //hide the room projection
                        iSelectedRoom.Visible = false;
                        vm.Events.SuggestInvalidateForHidden(iSelectedRoom);

                        iSelectMode = SelectionMode.RoomMove;

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the selected room's walls and name properties into temporary visuals and scales
        /// them about the origin by AsRealScale, which puts them in the same space as
        /// TransformByRealScale output. iSelectedRoom must be set first.
        /// </summary>
        private void AttachScreenVisuals(HomeDrawingViewModel vm, FloorViewModel fvm)
        {
            fvm.EditableRoomViewModel.AttachTemporaryEditablePolyline(iSelectedRoom.Walls, iSelectedRoom.CreateNameProperties());
            fvm.EditableRoomViewModel.TemporaryEditablePolyline.Scale(vm.DTP.AsRealScale, vm.DTP.AsRealScale, 0, 0);
            if (fvm.EditableRoomViewModel.TemporaryTransformableName != null)
            {
                fvm.EditableRoomViewModel.TemporaryTransformableName.Scale(vm.DTP.AsRealScale, vm.DTP.AsRealScale, 0, 0);
                fvm.EditableRoomViewModel.TemporaryTransformableNameRect.Scale(vm.DTP.AsRealScale, vm.DTP.AsRealScale, 0, 0);
            }
        }

        public override void PointerMove(HomeDrawingViewModel vm, PointerButtonsEnum button, Point point)
        {
            // Moves count only while a press was handled and the main button is held.
            if (IsInUse && button == PointerButtonsEnum.Main)
            {

                // Updates the base-class deltas first; the name move reads LastDisplayDiffX and
                // LastDisplayDiffY.
                PointerMove(vm, point);

                FloorViewModel fvm = vm.SelectedFloorViewModel;
                EditablePolyline dragPolyline = fvm.EditableRoomViewModel.TemporaryEditablePolyline;
                if (dragPolyline != null)
                {
                    //we are moving the room
                    if (iSelectMode == SelectionMode.RoomMove)
                    {
                        Point realRoomMovePoint = point;
                        double? xSnap, ySnap;
                        // Snapping may shift realRoomMovePoint, in real units, so that an outline
                        // vertex lands on another room's vertex coordinate.
                        CalcSnapToGuidelinesForWholeRoom(vm, ref realRoomMovePoint, out xSnap, out ySnap);
                        vm.Events.DoSnapToGuidelines(xSnap, ySnap, false);
                        realRoomMovePoint = vm.DTP.TransformByRealScale(realRoomMovePoint);
                        // The distance is measured from the click point each time rather than
                        // summed from deltas. Example: with the click at display x 100, the
                        // pointer at 130 and 20 already applied, xDiff is 10 and the running
                        // translation becomes 30.
                        double xDistance = realRoomMovePoint.X - vm.DTP.TransformByRealScale(iRoomMoveClickPoint).X;
                        double yDistance = realRoomMovePoint.Y - vm.DTP.TransformByRealScale(iRoomMoveClickPoint).Y;
                        double xDiff = xDistance - iRoomMoveCurrentXTranslation;
                        double yDiff = yDistance - iRoomMoveCurrentYTranslation;
                        iRoomMoveCurrentXTranslation += xDiff;
                        iRoomMoveCurrentYTranslation += yDiff;

                        dragPolyline.Translate(xDiff, yDiff);
                        if (fvm.EditableRoomViewModel.TemporaryTransformableName != null)
                        {
                            fvm.EditableRoomViewModel.TemporaryTransformableName.Translate(xDiff, yDiff);
                            fvm.EditableRoomViewModel.TemporaryTransformableNameRect.Translate(xDiff, yDiff);
                        }


                        //move all children temporarily
                        try
                        {
                            // Children move in real units, so the display step is multiplied by
                            // the inverse scale; failures are logged and do not stop the drag.
                            vm.SelectedFloorViewModel.TranslateChildrenOf(iSelectedRoom, xDiff * vm.DTP.AsRealInversedScale, yDiff * vm.DTP.AsRealInversedScale);
                        }
                        catch (Exception x)
                        {
                            LogManager.GetLogger("appFlowLog").Error(x);
                        }

                        iRoomModified = true;
                    }

                    //we are moving a handle
                    if (iSelectMode == SelectionMode.RoomEdit && iMovedHandle > 0)
                    {
                        // Each axis independently takes the snapped value or the raw pointer
                        // coordinate, so snapping on one axis leaves the other following the
                        // pointer.
                        Point handlePoint = dragPolyline.GetHandle(iMovedHandle);
                        point = vm.DTP.TransformByRealScale(point);
                        double? xSnap, ySnap;
                        // The point is now in display space, matching the outline's coordinates.
                        CalcSnapToGuidelines(vm, out xSnap, out ySnap, point);
                        if (xSnap != null)
                            handlePoint.X = xSnap.Value;
                        else
                            handlePoint.X = point.X;
                        if (ySnap != null)
                            handlePoint.Y = ySnap.Value;
                        else
                            handlePoint.Y = point.Y;

                        vm.Events.DoSnapToGuidelines(xSnap, ySnap, false);

                        dragPolyline.MoveHandleTo(handlePoint, iMovedHandle);

                        iRoomModified = true;
                    }

                    //we are moving the room name
                    if (iSelectMode == SelectionMode.NameMove)
                    {
                        // A step on an axis is dropped when it would carry the name's edge past
                        // the outline's bounding box in the direction of motion; steps back inward
                        // stay allowed. Example: name Left 12, outline Left 10 and diffX -3 give 9
                        // <= 10, so diffX becomes 0.
                        double diffX = LastDisplayDiffX;
                        double diffY = LastDisplayDiffY;
                        //check bounding rect so that name does not escape
                        double leftX = fvm.EditableRoomViewModel.TemporaryEditablePolyline.Properties.BoundingRect.Left;
                        double topY = fvm.EditableRoomViewModel.TemporaryEditablePolyline.Properties.BoundingRect.Top;
                        double rightX = fvm.EditableRoomViewModel.TemporaryEditablePolyline.Properties.BoundingRect.Right;
                        double bottomY = fvm.EditableRoomViewModel.TemporaryEditablePolyline.Properties.BoundingRect.Bottom;
                        if (fvm.EditableRoomViewModel.TemporaryTransformableName.Properties.Left + diffX <= leftX && diffX < 0)
                            diffX = 0;
                        if (fvm.EditableRoomViewModel.TemporaryTransformableName.Properties.Right + diffX >= rightX && diffX > 0)
                            diffX = 0;
                        if (fvm.EditableRoomViewModel.TemporaryTransformableName.Properties.Top + diffY <= topY && diffY < 0)
                            diffY = 0;
                        if (fvm.EditableRoomViewModel.TemporaryTransformableName.Properties.Bottom + diffY >= bottomY && diffY > 0)
                            diffY = 0;
                        iNameTranslationX += diffX;
                        iNameTranslationY += diffY;
                        fvm.EditableRoomViewModel.TemporaryTransformableName.Translate(diffX, diffY);
                        fvm.EditableRoomViewModel.TemporaryTransformableNameRect.Translate(diffX, diffY);
                        iRoomModified = true;
                    }
                }
            }
        }

        public override void DoubleClick(HomeDrawingViewModel vm, PointerButtonsEnum pb, Point point)
        {
        }

        public override void PointerButtonUp(HomeDrawingViewModel vm, PointerButtonsEnum button, Point point)
        {
            // Release always ends the drag and the pointer capture, whether or not anything
            // changed.
            PointerUp(vm, point);
            IsInUse = false;
            vm.Events.SuggestPointerRelease();

            FloorViewModel fvm = vm.SelectedFloorViewModel;
            if (iRoomModified && iSelectedRoom != null && fvm.EditableRoomViewModel.TemporaryEditablePolyline != null)
            {
                //retranslate room polyline
                fvm.EditableRoomViewModel.TemporaryEditablePolyline.Scale(vm.DTP.AsRealInversedScale, vm.DTP.AsRealInversedScale, 0, 0);
                PropertiesOfPolyline xPropCopy = fvm.EditableRoomViewModel.TemporaryEditablePolyline.Properties.CloneAsPropertiesOfPolyline();
                fvm.EditableRoomViewModel.TemporaryEditablePolyline.Scale(vm.DTP.AsRealScale, vm.DTP.AsRealScale, 0, 0);
                //set room polyline
                iSelectedRoom.Walls.Points = xPropCopy.Points;
                // After the name edit is requested, the temporary visuals are rebuilt from the
                // room.
                if (iSelectMode == SelectionMode.NameEdit)
                {
                    //edit the name
                    vm.Events.SuggestSetRoomName(new HomeDrawingViewModel.EventBroker.SetRoomNameSuggestedEventArgs(){Room = iSelectedRoom});
                    fvm.EditableRoomViewModel.DettachTemporaryEditablePolyline();
                    AttachScreenVisuals(vm, fvm);
                }

                //update name translation
                short xTranslateX = (short)(iNameTranslationX * vm.DTP.AsRealInversedScale);
                short xTranslateY = (short)(iNameTranslationY * vm.DTP.AsRealInversedScale);
                iSelectedRoom.NameTranslationX += xTranslateX;
                iSelectedRoom.NameTranslationY += xTranslateY;
                
                // Invalidating as deleted and then added redraws the room in its new shape.
                vm.Events.SuggestInvalidateForDeleted(iSelectedRoom);
                vm.Events.SuggestInvalidateForAdded(iSelectedRoom);

                // Visible elements whose fixed bounds lie inside the room's wall bounds and whose
                // parent is the floor holding the room are reparented to the room; elements with
                // any other parent are left alone.
                IEnumerable<VEInVDProperties> xDrawablesEnclosedInRoom = vm.AllVectorElements.Where(p => iSelectedRoom.Walls.BoundingRect.Contains(p.FixedBoundingRect) && p.Visible);
                foreach (VEInVDProperties xDrawableInRoom in xDrawablesEnclosedInRoom)
                {
                    IRomObject xParent = vm.Correlations.TryToGetObjectWithId(xDrawableInRoom.StandardROMObjectProperties.ParentId);
                    if (xParent is Floor && xParent.StandardROMObjectProperties.ObjectId == iSelectedRoom.StandardROMObjectProperties.ParentId)
                        vm.Correlations.ChangeParentChildRelationShip(xDrawableInRoom, iSelectedRoom.StandardROMObjectProperties.ObjectId);
                }

                // Null on both axes clears the snap guideline display.
                vm.Events.DoSnapToGuidelines(null, null, false);
            }

            // A press that selected nothing hands control back to the pointer tool.
            if (iSelectedRoom == null)
                vm.SelectPointerTool();

            // The selected room and its temporary visuals persist across releases; only the
            // per-drag state is cleared.
            iSelectMode = SelectionMode.None;
            iRoomModified = false;
            iNameTranslationX = 0;
            iNameTranslationY = 0;
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Shows the hidden room again and removes the temporary visuals when a floor is selected.
        /// It then clears mode, room and the modified flag.
        /// </summary>
        internal void UnselectAll(HomeDrawingViewModel vm)
        {
            if (iSelectedRoom != null)
            {
                //show the room projection
                iSelectedRoom.Visible = true;
                vm.Events.SuggestInvalidateForShown(iSelectedRoom);
            }
            iSelectedRoom = null;
            FloorViewModel fvm = vm.SelectedFloorViewModel;
            if (fvm != null)
            {
                fvm.EditableRoomViewModel.DettachTemporaryEditablePolyline();
            }
            ResetState();
        }
        
        #endregion

        #region Auxillary methods
        /// <summary>
        /// Leaves the translation fields untouched; they are reinitialised when a new drag or
        /// selection starts.
        /// </summary>
        private void ResetState()
        {
            iSelectMode = SelectionMode.None;
            iSelectedRoom = null;
            iRoomModified = false;
        }

        /// <summary>
        /// Holding Control alone disables snapping. Otherwise snapping of the dragged vertex
        /// (handle index minus one) goes to EditToolRoom with a tolerance of 10.
        /// </summary>
        private void CalcSnapToGuidelines(HomeDrawingViewModel vm, out double? xSnap, out double? ySnap, Point point)
        {
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                xSnap = null;
                ySnap = null;
                return;
            }
            EditToolRoom.CalcSnapToGuidelines(vm, true, iMovedHandle - 1, iSelectedRoom, 10, point, out xSnap, out ySnap);
        }

        /// <summary>
        /// Collects, in display space, every vertex x and y of the other rooms. For each vertex of
        /// the temporary outline shifted by the pending step, it then finds the nearest collected x
        /// and the nearest collected y across all vertices.
        /// </summary>
        private void CalcSnapToGuidelinesForWholeRoom(HomeDrawingViewModel vm, ref Point point, out double? xSnap, out double? ySnap)
        {
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                xSnap = null;
                ySnap = null;
                return;
            }

            HashSet<double> xValues = new HashSet<double>();
            HashSet<double> yValues = new HashSet<double>();            
            FloorViewModel fvm = vm.SelectedFloorViewModel;
            foreach (Room xRoom in fvm.FloorModel.Rooms)
            {
                if (iSelectedRoom == xRoom)
                    continue;
                foreach (System.Windows.Point xPoint in xRoom.Walls.Points)
                {
                    Point xDTPPoint = vm.DTP.TransformByRealScale(xPoint);
                    xValues.Add(xDTPPoint.X);
                    yValues.Add(xDTPPoint.Y);
                }
            }

            EditablePolyline xTempOutline = fvm.EditableRoomViewModel.TemporaryEditablePolyline;
            xSnap = null;
            ySnap = null;
            double xSnapDistance = double.MaxValue;
            double ySnapDistance = double.MaxValue;
            double xSnapValue = 0;
            double ySnapValue = 0;
            double xvDiff = 0;
            double yvDiff = 0;
            foreach (Point xPoint in xTempOutline.Properties.Points)
            {
                // Where this vertex would land after the move: current position plus the
                // click-to-pointer distance minus the translation already applied.
                double xv = xPoint.X + (vm.DTP.TransformByRealScale(point).X - vm.DTP.TransformByRealScale(iRoomMoveClickPoint).X) - iRoomMoveCurrentXTranslation;
                double yv = xPoint.Y + (vm.DTP.TransformByRealScale(point).Y - vm.DTP.TransformByRealScale(iRoomMoveClickPoint).Y) - iRoomMoveCurrentYTranslation;
                foreach (double x in xValues)
                {
                    if (Math.Abs(x - xv) < xSnapDistance)
                    {
                        xSnapDistance = Math.Abs(x - xv);
                        xSnapValue = x;
                        xvDiff = x - xv;
                    }
                }
                foreach (double y in yValues)
                {
                    if (Math.Abs(y - yv) < ySnapDistance)
                    {
                        ySnapDistance = Math.Abs(y - yv);
                        ySnapValue = y;
                        yvDiff = y - yv;
                    }
                }
            }
            // Snaps within 10 display units; with no other rooms the distances stay at MaxValue
            // and nothing snaps. Example: nearest x 200 and a vertex landing at 194 give xvDiff 6,
            // which at inverse scale 2 moves the real point 12 to the right.
            if (xSnapDistance <= 10)
            {
                xSnap = xSnapValue;
                point.X += xvDiff * vm.DTP.AsRealInversedScale;
            }
            if (ySnapDistance <= 10)
            {
                ySnap = ySnapValue;
                point.Y += yvDiff * vm.DTP.AsRealInversedScale;
            }
        }

        #endregion

        /// <summary>
        /// The mode chosen on press: whole-room drag, handle drag, name drag, or name edit after a
        /// quick second press on the name.
        /// </summary>
        enum SelectionMode
        {
            None,
            RoomMove,
            RoomEdit,
            NameMove,
            NameEdit
        }
    }
}
