/*
 * Lets the user hover over, select, reshape and restyle the connection lines drawn on the selected
 * floor of a HomeDrawingViewModel. With no button held, PointerMove marks lines under the pointer
 * and numbers their descriptions. Ctrl plus the main button grabs the segment under the pointer,
 * LookingForPointsToMove picks the run of route points to drag, and each later main-button
 * PointerMove shifts that run and stretches the segments next to it. PointerButtonUp writes the
 * edited route to the grabbed line and its reverse twin, registers an undo command built from a
 * snapshot taken at grab time, then clears the grab state and returns to the pointer tool.
 * DoubleClick opens a style dialog and applies its choices to the line and its twin.
 */
namespace VelviBex.ViewModel.Tools
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Input;
    using VelviBex.Model;
    using VelviBex.Utils;
    using Math = System.Math;
    using VelviBex.View.Dialogs;
    using VelviBex.ViewModel.Tools.UndoRedo;

    /// <summary>
    /// Relies on inherited PointerDown, PointerUp, the two-argument PointerMove and the
    /// LastRealDiffX/LastRealDiffY offsets; the grab state below lives from a Ctrl grab in
    /// PointerButtonDown until PointerButtonUp.
    /// </summary>
    public class EditToolLineSelector : EditToolMoverBase
    {
        /// <summary>
        /// Set only by the second constructor; the parameterless constructor leaves it null.
        /// </summary>
        private readonly EditToolPointer _iParentToolPointer;

        /// <summary>
        /// Route points of the grabbed line, taken from its MemPointsPosition at grab time; null
        /// until the first grab, which keeps the drag branch of PointerMove off, and edited by both
        /// the drag steps and LookingForPointsToMove.
        /// </summary>
        public List<Point> ISelectedConnection;

        /// <summary>
        /// Indices of the consecutive route points whose X matches the grabbed point, a vertical
        /// run that a drag shifts sideways; empty when no such run may move.
        /// </summary>
        private readonly List<int> _memIndexX = new List<int>();

        /// <summary>
        /// Indices of the consecutive route points whose Y matches the grabbed point, a horizontal
        /// run that a drag shifts up or down; empty when no such run may move.
        /// </summary>
        private readonly List<int> _memIndexY = new List<int>();

        /// <summary>
        /// Segment before the run, walked backwards: entry 0 is the run start and the last entry is
        /// the far point, which stays fixed while the entries between are moved in proportion.
        /// </summary>
        private List<int> _memIndex1 = new List<int>();

        /// <summary>
        /// Segment after the run, walked forwards: entry 0 is the run end and the last entry is the
        /// far point, which stays fixed.
        /// </summary>
        private List<int> _memIndex2 = new List<int>();

        /// <summary>
        /// Centre of the bounding rect hit at grab time; LookingForPointsToMove matches route
        /// points against its X or Y within 0.01.
        /// </summary>
        private Point _iSelectedPoint;

        /// <summary>
        /// Grabbed line, checked for floor on every drag step and sent for redraw after each one.
        /// </summary>
        private MemCellsConnection _selectedMemCellsConnection;

        /// <summary>
        /// Copy of the route taken before LookingForPointsToMove can insert or remove points, so
        /// the command registered on release holds the full old route.
        /// </summary>
        private List<Point> pointsMemToUndoRedo = new List<Point>();

        public EditToolLineSelector()
        {
        }

        public EditToolLineSelector(EditToolPointer parentToolPointer)
        {
            _iParentToolPointer = parentToolPointer;
        }

        /// <summary>
        /// These six values identify the grabbed line and keep its end points; PointerButtonUp
        /// finds it again by the four ids and writes the two points back.
        /// </summary>
        private int _iSelectedConnectionSourseID { get; set; }

        private int _iSelectedConnectionTargetID { get; set; }

        private int _iSelectedConnectionSourseMemID { get; set; }

        private int _iSelectedConnectionTargetMemID { get; set; }

        private Point _iSelectedConnectionSoursePoint { get; set; }

        private Point _iSelectedConnectionTargetPoint { get; set; }

        /// <summary>
        /// Set while a handler runs; the Ctrl grab path returns with it still true, which is what
        /// the drag branch of PointerMove and HitTest look for.
        /// </summary>
        public bool IsInUse { get; set; }

        /// <summary>
        /// True from a successful Ctrl grab until PointerButtonUp; gates the commit of the drag.
        /// </summary>
        public bool IStartMoving { get; set; }

        /// <summary>
        /// The exact modifier state picks one of two modes: Control grabs a segment for dragging,
        /// no modifier confirms or drops a hover selection. Any other combination or button only
        /// resets IsInUse.
        /// </summary>
        public override void PointerButtonDown(
            HomeDrawingViewModel vm,
            PointerButtonsEnum button,
            Point point)
        {
            // Ctrl grab: the first element hit in dictionary order wins and the method returns at
            // once, so later connections are not checked.
            if (Keyboard.Modifiers == ModifierKeys.Control && button == PointerButtonsEnum.Main)
            {
                var connections = vm.Correlations.Connections;

                if (connections != null)
                {
                    IsInUse = true;
                    foreach (var c in connections)
                    {
                        foreach (var d in c.Value.AllConnections)
                        {
                            foreach (var e in d.PointsConnection)
                            {
                                // A hit means the pointer, or one of eight samples 8 or 16 units
                                // away along the axes, lies in the element's BoundingRect, and
                                // both ends of the line lie on the selected floor. Only the
                                // samples are tested: for a rect spanning X 100 to 102, a pointer
                                // at X 110 hits through its −8 sample, while one at X 112 tests
                                // 96, 104, 112, 120 and 128 and misses.
                                if ((e.BoundingRect.Contains(point) ||
                                        e.BoundingRect.Contains(new Point(point.X + 8, point.Y)) ||
                                        e.BoundingRect.Contains(new Point(point.X - 8, point.Y)) ||
                                        e.BoundingRect.Contains(new Point(point.X, point.Y + 8)) ||
                                        e.BoundingRect.Contains(new Point(point.X, point.Y - 8)) ||
                                        e.BoundingRect.Contains(new Point(point.X + 16, point.Y)) ||
                                        e.BoundingRect.Contains(new Point(point.X - 16, point.Y)) ||
                                        e.BoundingRect.Contains(new Point(point.X, point.Y + 16)) ||
                                        e.BoundingRect.Contains(new Point(point.X, point.Y - 16))) &&
                                        vm.SelectedFloorViewModel.Id == d.TargetFloorId &&
                                        vm.SelectedFloorViewModel.Id == d.SourceFloorId)
                                {
                                    // The inherited PointerDown gets the press before any grab
                                    // state is set.
                                    PointerDown(vm, point);

                                    vm.Events.SuggestPointerCapture();
                                    vm.Events.SuggestCursorChange(Cursors.Arrow);

                                    // Records which line was grabbed; PointerButtonUp matches on
                                    // the four ids and restores the two end points.
                                    d.MarkerSelectedLineButtonDown = true;
                                    ISelectedConnection = d.MemPointsPosition;
                                    _iSelectedConnectionSourseID = d.SourceId;
                                    _iSelectedConnectionTargetID = d.TargetId;
                                    _iSelectedConnectionSourseMemID = d.SourceMemCellId;
                                    _iSelectedConnectionTargetMemID = d.TargetMemCellId;
                                    _iSelectedConnectionSoursePoint = d.MemPositionOfSourcePoint;
                                    _iSelectedConnectionTargetPoint = d.MemPositionOfTargetPoint;

                                    // E.g. a hit rect at (100, 40) sized 4 by 60 gives (102, 70),
                                    // so LookingForPointsToMove looks for route points with X 102
                                    // or Y 70.
                                    _iSelectedPoint = new Point(
                                        e.BoundingRect.X + (e.BoundingRect.Width / 2),
                                        e.BoundingRect.Y + (e.BoundingRect.Height / 2));

                                    IStartMoving = true;

                                    _selectedMemCellsConnection = d;
                                    // Snapshot taken before LookingForPointsToMove, which can
                                    // change the point count.
                                    pointsMemToUndoRedo = new List<Point>(d.MemPointsPosition);
                                    LookingForPointsToMove();
                                    // A first drag step runs right away with the main button while
                                    // IsInUse is still true. This also sets
                                    // EditTool.movingElement, so a grab released without further
                                    // moves still commits.
                                    PointerMove(vm, button, point);
                                    return;
                                }
                            }
                        }
                    }

                    // Nothing was hit: the grab is dropped and the press goes on to the
                    // no-modifier check below, which Control fails.
                    IStartMoving = false;
                    IsInUse = false;
                }
            }

            // Plain click: only lines already marked by hover (MarkerSelectedLineMoverPointer) can
            // be selected here.
            if (button == PointerButtonsEnum.Main && Keyboard.Modifiers == ModifierKeys.None)
            {
                IsInUse = true;
                var connections = vm.Correlations.Connections;
                if (connections != null)
                {
                    foreach (KeyValuePair<int, ConnectionDescriptor> c in connections)
                    {
                        foreach (var d in c.Value.AllConnections)
                        {
                            // Reset per line, so each line is judged on its own elements.
                            var found = false;

                            foreach (var e in d.PointsConnection)
                            {
                                if ((e.BoundingRect.Contains(point) ||
                                    e.BoundingRect.Contains(new Point(point.X + 8, point.Y)) ||
                                    e.BoundingRect.Contains(new Point(point.X - 8, point.Y)) ||
                                    e.BoundingRect.Contains(new Point(point.X, point.Y + 8)) ||
                                    e.BoundingRect.Contains(new Point(point.X, point.Y - 8)) ||
                                    e.BoundingRect.Contains(new Point(point.X + 16, point.Y)) ||
                                    e.BoundingRect.Contains(new Point(point.X - 16, point.Y)) ||
                                    e.BoundingRect.Contains(new Point(point.X, point.Y + 16)) ||
                                    e.BoundingRect.Contains(new Point(point.X, point.Y - 16))) &&
                                    d.MarkerSelectedLineMoverPointer &&
                                    vm.SelectedFloorViewModel.Id == d.TargetFloorId &&
                                    vm.SelectedFloorViewModel.Id == d.SourceFloorId)
                                {
                                    vm.Events.SuggestCursorChange(Cursors.Arrow);

                                    d.MarkerSelectedLineButtonDown = true;
                                    vm.Events.SuggestInvalidateForRefresh(d);
                                    found = true;
                                    // Leaves only this line's element loop; other lines are still
                                    // checked, so several hovered lines can be marked in one
                                    // click.
                                    break;
                                }
                            }

                            // A click off a line that was marked clears the mark, redraws it and
                            // hands control back to the pointer tool.
                            if (!found)
                            {
                                if (d.MarkerSelectedLineButtonDown &&
                                vm.SelectedFloorViewModel.Id == d.TargetFloorId &&
                                vm.SelectedFloorViewModel.Id == d.SourceFloorId)
                                {
                                    d.MarkerSelectedLineButtonDown = false;
                                    vm.Events.SuggestInvalidateForRefresh(d);
                                    vm.SelectPointerTool();
                                }
                            }
                        }
                    }
                }
            }

            // Reached on every path except the Ctrl grab, which returns earlier.
            IsInUse = false;
        }

        /// <summary>
        /// With no button held it tracks hover; with the main button after a Ctrl grab it drags the
        /// run found by LookingForPointsToMove. Both branches can be entered in one call only if
        /// the first leaves IsInUse true, and it does not.
        /// </summary>
        public override void PointerMove(
            HomeDrawingViewModel vm,
            PointerButtonsEnum button,
            Point point)
        {
            // Hover branch.
            if (button == PointerButtonsEnum.None)
            {
                var connections = vm.Correlations.Connections;
                if (connections != null)
                {
                    IsInUse = true;

                    // Hands out description numbers 1, 2, … to lines newly shown in this pass.
                    int linijaBroj = 0;
                    // Every VisibleLineDescription is reset first, so a description shown after
                    // this pass belongs to a line under the pointer now or to its twin.
                    foreach (KeyValuePair<int, ConnectionDescriptor> c in connections)
                    {
                        foreach (var w in c.Value.AllConnections)
                        {
                            foreach (var e in w.PointsConnection)
                            {
                                w.VisibleLineDescription = false;
                            }
                        }
                    }

                    foreach (KeyValuePair<int, ConnectionDescriptor> c in connections)
                    {
                        foreach (var d in c.Value.AllConnections)
                        {
                            var found = false;

                            foreach (var e in d.PointsConnection)
                            {
                                if ((e.BoundingRect.Contains(point) ||
                                    e.BoundingRect.Contains(new Point(point.X + 8, point.Y)) ||
                                    e.BoundingRect.Contains(new Point(point.X - 8, point.Y)) ||
                                    e.BoundingRect.Contains(new Point(point.X, point.Y + 8)) ||
                                    e.BoundingRect.Contains(new Point(point.X, point.Y - 8)) ||
                                    e.BoundingRect.Contains(new Point(point.X + 16, point.Y)) ||
                                    e.BoundingRect.Contains(new Point(point.X - 16, point.Y)) ||
                                    e.BoundingRect.Contains(new Point(point.X, point.Y + 16)) ||
                                    e.BoundingRect.Contains(new Point(point.X, point.Y - 16))) &&
                                    vm.SelectedFloorViewModel.Id == d.TargetFloorId &&
                                    vm.SelectedFloorViewModel.Id == d.SourceFloorId)
                                {
                                    vm.Events.SuggestCursorChange(Cursors.Arrow);
                                    d.MarkerSelectedLineMoverPointer = true;
                                    d.TemporaryPositionOfTheCursor = point;

                                    // Only a line whose description is hidden and not flagged
                                    // always visible takes a new number; e.g. two such lines under
                                    // the pointer get 1 and 2.
                                    if (!d.VisibleLineDescription &&
                                        d.DescriptionAlwaysVisible == false)
                                    {
                                        d.VisibleLineDescription = true;
                                        linijaBroj++;
                                        d.NumberOfTheDisplayDescriptionLine = linijaBroj;
                                    }

                                    // The first hidden reverse twin gets the same number, so a
                                    // pair shares one description number. A twin has swapped
                                    // source and target ids, the same end point positions, and
                                    // this line's source cell id as its target cell id. When this
                                    // line took no number, the twin gets the current counter,
                                    // which is 0 if none was handed out yet.
                                    foreach (KeyValuePair<int, ConnectionDescriptor> d1 in connections)
                                    {
                                        var found1 = false;

                                        foreach (var w in d1.Value.AllConnections)
                                        {
                                            if (d.SourceId == w.TargetId &&
                                                d.TargetId == w.SourceId &&
                                                d.MemPositionOfSourcePoint == w.MemPositionOfSourcePoint &&
                                                d.MemPositionOfTargetPoint == w.MemPositionOfTargetPoint &&
                                                d.SourceMemCellId == w.TargetMemCellId &&
                                                w.VisibleLineDescription == false)
                                            {
                                                w.VisibleLineDescription = true;
                                                w.NumberOfTheDisplayDescriptionLine = linijaBroj;
                                                found1 = true;
                                                break;
                                            }
                                        }

                                        if (found1)
                                        {
                                            break;
                                        }
                                    }

                                    vm.Events.SuggestInvalidateForRefresh(d);
                                    found = true;
                                    // One element hit is enough for this line.
                                    break;
                                }
                            }

                            // A line that was marked as hovered and is no longer under the pointer
                            // loses its mark, description and number, and is redrawn.
                            if (!found)
                            {
                                if (d.MarkerSelectedLineMoverPointer &&
                                vm.SelectedFloorViewModel.Id == d.TargetFloorId &&
                                vm.SelectedFloorViewModel.Id == d.SourceFloorId)
                                {
                                    d.MarkerSelectedLineMoverPointer = false;
                                    d.VisibleLineDescription = false;
                                    d.NumberOfTheDisplayDescriptionLine = 0;
                                    vm.Events.SuggestInvalidateForRefresh(d);
                                }
                            }
                        }
                    }
                }

                // Cleared here, so a no-button move never falls into the drag branch below.
                IsInUse = false;
            }

            // Drag branch: needs IsInUse and ISelectedConnection left by a Ctrl grab, the main
            // button, and the grabbed line lying on the selected floor.
            if (IsInUse && ISelectedConnection != null && button == PointerButtonsEnum.Main &&
                vm.SelectedFloorViewModel.Id == _selectedMemCellsConnection.TargetFloorId &&
                vm.SelectedFloorViewModel.Id == _selectedMemCellsConnection.SourceFloorId)
            {
                var connection = new List<Point>();

                if (IStartMoving)
                {
                    connection.AddRange(ISelectedConnection);
                }

                IsInUse = true;
                // Static flag that PointerButtonUp requires, together with IStartMoving, before
                // writing the route back.
                EditTool.movingElement = true;
                // The inherited two-argument move runs before LastRealDiffX and LastRealDiffY are
                // read below.
                PointerMove(vm, point);
                _selectedMemCellsConnection.VisibleLineDescription = true;

                // Sideways drag of a vertical run. Points strictly between the ends of each
                // adjoining segment move in proportion to their distance from that segment's fixed
                // far end. E.g. with _memIndex1 = [5, 4, 3] at X 100, 50, 0 and LastRealDiffX 10,
                // point 4 moves by 10 * 50 / 100 = 5, to X 55.
                if (_memIndexX != null)
                {
                    if (_memIndexX.Count > 0)
                    {
                        // These loops run before the run itself moves, so the run-end X in the
                        // denominator is still the old one. With two or fewer entries there is no
                        // point between the ends and the loop body never runs.
                        for (int i = 1; i < _memIndex1.Count - 1; i++)
                        {
                            var diff = LastRealDiffX *
                                Math.Abs(ISelectedConnection[_memIndex1[i]].X - ISelectedConnection[_memIndex1[_memIndex1.Count - 1]].X) /
                                Math.Abs(ISelectedConnection[_memIndex1[0]].X - ISelectedConnection[_memIndex1[_memIndex1.Count - 1]].X);

                            ISelectedConnection[_memIndex1[i]] = new Point(
                                ISelectedConnection[_memIndex1[i]].X + diff,
                                ISelectedConnection[_memIndex1[i]].Y);
                        }

                        for (int i = 1; i < _memIndex2.Count - 1; i++)
                        {
                            var diff = LastRealDiffX *
                                Math.Abs(ISelectedConnection[_memIndex2[i]].X - ISelectedConnection[_memIndex2[_memIndex2.Count - 1]].X) /
                                Math.Abs(ISelectedConnection[_memIndex2[0]].X - ISelectedConnection[_memIndex2[_memIndex2.Count - 1]].X);

                            ISelectedConnection[_memIndex2[i]] = new Point(
                                ISelectedConnection[_memIndex2[i]].X + diff,
                                ISelectedConnection[_memIndex2[i]].Y);
                        }

                        // The run moves by the full offset and takes the near ends of both
                        // adjoining segments with it.
                        foreach (var i in _memIndexX)
                        {
                            ISelectedConnection[i] = new Point(
                                ISelectedConnection[i].X + LastRealDiffX,
                                ISelectedConnection[i].Y);
                        }

                        _selectedMemCellsConnection.TemporaryPositionOfTheCursor = new Point(point.X, point.Y);
                    }
                }

                // Same scheme for a horizontal run moved up or down, using Y and LastRealDiffY.
                if (_memIndexY != null)
                {
                    if (_memIndexY.Count > 0)
                    {
                        for (int i = 1; i < _memIndex1.Count - 1; i++)
                        {
                            var diff = LastRealDiffY *
                                Math.Abs(ISelectedConnection[_memIndex1[i]].Y - ISelectedConnection[_memIndex1[_memIndex1.Count - 1]].Y) /
                                Math.Abs(ISelectedConnection[_memIndex1[0]].Y - ISelectedConnection[_memIndex1[_memIndex1.Count - 1]].Y);

                            ISelectedConnection[_memIndex1[i]] = new Point(
                                ISelectedConnection[_memIndex1[i]].X,
                                ISelectedConnection[_memIndex1[i]].Y + diff);
                        }

                        for (int i = 1; i < _memIndex2.Count - 1; i++)
                        {
                            var diff = LastRealDiffY *
                                Math.Abs(ISelectedConnection[_memIndex2[i]].Y - ISelectedConnection[_memIndex2[_memIndex2.Count - 1]].Y) /
                                Math.Abs(ISelectedConnection[_memIndex2[0]].Y - ISelectedConnection[_memIndex2[_memIndex2.Count - 1]].Y);

                            ISelectedConnection[_memIndex2[i]] = new Point(
                                ISelectedConnection[_memIndex2[i]].X,
                                ISelectedConnection[_memIndex2[i]].Y + diff);
                        }

                        foreach (var i in _memIndexY)
                        {
                            ISelectedConnection[i] = new Point(
                                ISelectedConnection[i].X,
                                ISelectedConnection[i].Y + LastRealDiffY);
                        }

                        _selectedMemCellsConnection.TemporaryPositionOfTheCursor = new Point(point.X, point.Y);
                    }
                }

                // The edited list goes back to the line on every step so the redraw shows the
                // current shape.
                _selectedMemCellsConnection.MemPointsPosition = ISelectedConnection;
                vm.Events.SuggestInvalidateForRefresh(_selectedMemCellsConnection);
            }
        }

        /// <summary>
        /// Opens the style dialog for the first line under the pointer on the selected floor. The
        /// chosen colour, thickness, description and always-visible flag are applied to that line
        /// and to its first reverse twin.
        /// </summary>
        public override void DoubleClick(
            HomeDrawingViewModel vm,
            PointerButtonsEnum pb,
            Point point)
        {
            // IsInUse goes back to false only when nothing is hit; both hit paths return with it
            // still true.
            IsInUse = true;
            int linijaBroj;
            MemCellsConnection secondMemCell;

            var connections = vm.Correlations.Connections;
            if (connections != null)
            {
                foreach (var c in connections)
                {
                    foreach (var d in c.Value.AllConnections)
                    {
                        foreach (var e in d.PointsConnection)
                        {
                            if ((e.BoundingRect.Contains(point) ||
                                e.BoundingRect.Contains(new Point(point.X + 8, point.Y)) ||
                                e.BoundingRect.Contains(new Point(point.X - 8, point.Y)) ||
                                e.BoundingRect.Contains(new Point(point.X, point.Y + 8)) ||
                                e.BoundingRect.Contains(new Point(point.X, point.Y - 8)) ||
                                e.BoundingRect.Contains(new Point(point.X + 16, point.Y)) ||
                                e.BoundingRect.Contains(new Point(point.X - 16, point.Y)) ||
                                e.BoundingRect.Contains(new Point(point.X, point.Y + 16)) ||
                                e.BoundingRect.Contains(new Point(point.X, point.Y - 16))) &&
                                vm.SelectedFloorViewModel.Id == d.TargetFloorId &&
                                vm.SelectedFloorViewModel.Id == d.SourceFloorId)
                            {
                                linijaBroj = 0;
                                // ShowDialog blocks until the dialog closes; its results are read
                                // afterwards, Tag as the description and AnchorTag as the
                                // always-visible flag.
                                var getColorLine = new GetColorLine(d.LineColor, d.BrushSize, d.LineDescription, d.DescriptionAlwaysVisible);
                                getColorLine.Topmost = true;
                                getColorLine.ShowDialog();
                                // The command takes values as new/old pairs. The route is passed
                                // as both, and colour, thickness and description as dialog value
                                // then current value, so it is registered before the line is
                                // changed.
                                UndoRedoManager.Singleton.RegisterCommand(
                                            new EditToolLineSelectorComand(
                                                vm,
                                                d.MemPointsPosition,
                                                d.MemPointsPosition,
                                                d.MemPositionOfSourcePoint,
                                                d.MemPositionOfTargetPoint,
                                                getColorLine.SelectedLineColor,
                                                d.LineColor,
                                                getColorLine.LineThickness,
                                                d.BrushSize,
                                                getColorLine.Tag,
                                                d.LineDescription,
                                                d.DescriptionAlwaysVisible,
                                                d.DescriptionAlwaysVisible));
                                d.LineColor = getColorLine.SelectedLineColor;
                                d.LineDescription = getColorLine.Tag;
                                d.BrushSize = getColorLine.LineThickness;
                                d.DescriptionAlwaysVisible = getColorLine.AnchorTag;
                                // Both selection marks are cleared, ending hover and click
                                // selection of this line.
                                d.MarkerSelectedLineButtonDown = false;
                                d.MarkerSelectedLineMoverPointer = false;
                                linijaBroj++;

                                secondMemCell = d;
                                // Here a twin has swapped source/target ids and swapped cell ids.
                                // Only the first twin found is updated before returning, and only
                                // the original line is sent for redraw.
                                foreach (KeyValuePair<int, ConnectionDescriptor> c1 in connections)
                                {
                                    foreach (var d1 in c1.Value.AllConnections)
                                    {
                                        if (d.SourceId == d1.TargetId &&
                                            d.TargetId == d1.SourceId &&
                                            d.SourceMemCellId == d1.TargetMemCellId &&
                                            d.TargetMemCellId == d1.SourceMemCellId)
                                        {
                                            d1.LineColor = getColorLine.SelectedLineColor;
                                            d1.LineDescription = getColorLine.Tag;
                                            d1.BrushSize = getColorLine.LineThickness;
                                            d1.DescriptionAlwaysVisible = getColorLine.AnchorTag;
                                            d1.MarkerSelectedLineButtonDown = false;
                                            d1.MarkerSelectedLineMoverPointer = false;
                                            vm.Events.SuggestPointerRelease();
                                            vm.Events.SuggestInvalidateForRefresh(d);
                                            linijaBroj++;
                                            return;
                                        }
                                    }
                                }

                                if (linijaBroj == 1)
                                {
                                    linijaBroj = 0;
                                }

                                // No twin found: release the pointer and redraw just this line.
                                vm.Events.SuggestPointerRelease();

                                vm.Events.SuggestInvalidateForRefresh(d);
                                return;
                            }
                        }
                    }
                }
            }

            IsInUse = false;
        }

        /// <summary>
        /// Commits a drag started by a Ctrl grab. The reset at the end runs on every call, whether
        /// or not anything was committed.
        /// </summary>
        public override void PointerButtonUp(
            HomeDrawingViewModel vm,
            PointerButtonsEnum button,
            Point point)
        {
            // The inherited PointerUp runs before anything is committed.
            PointerUp(vm, point);

            var connections = vm.Correlations.Connections;

            if (connections != null)
            {
                // Commit only after a Ctrl grab whose drag step ran; a plain click goes straight
                // to the reset below.
                if (IStartMoving && EditTool.movingElement)
                {
                    foreach (KeyValuePair<int, ConnectionDescriptor> c in connections)
                    {
                        foreach (var d in c.Value.AllConnections)
                        {
                            // Every line with the saved four ids is updated, not just the first.
                            if (_iSelectedConnectionSourseID == d.SourceId &&
                                _iSelectedConnectionTargetID == d.TargetId &&
                                _iSelectedConnectionSourseMemID == d.SourceMemCellId &&
                                _iSelectedConnectionTargetMemID == d.TargetMemCellId)
                            {
                                // Writes back the edited route and the end points saved at grab
                                // time, and clears VEMoved.
                                d.MemPointsPosition = ISelectedConnection;
                                d.MarkerSelectedLineButtonDown = true;
                                d.MemPositionOfSourcePoint = _iSelectedConnectionSoursePoint;
                                d.MemPositionOfTargetPoint = _iSelectedConnectionTargetPoint;
                                d.VEMoved = false;

                                d.TemporaryPositionOfTheCursor = new Point(point.X, point.Y);

                                // New route first, grab-time snapshot second. The style pairs
                                // repeat the current values, so only the route differs between the
                                // new and old sides.
                                UndoRedoManager.Singleton.RegisterCommand(
                                    new EditToolLineSelectorComand(
                                        vm,
                                        d.MemPointsPosition,
                                        pointsMemToUndoRedo,
                                        d.MemPositionOfSourcePoint,
                                        d.MemPositionOfTargetPoint,
                                        d.LineColor,
                                        d.LineColor,
                                        d.BrushSize,
                                        d.BrushSize,
                                        d.LineDescription,
                                        d.LineDescription,
                                        d.DescriptionAlwaysVisible,
                                        d.DescriptionAlwaysVisible));

                                // Every reverse twin gets the same route and end points; it is
                                // redrawn only when the grabbed line lies on the selected floor.
                                foreach (KeyValuePair<int, ConnectionDescriptor> c1 in connections)
                                {
                                    foreach (var d1 in c1.Value.AllConnections)
                                    {
                                        if (d.SourceId == d1.TargetId &&
                                            d.TargetId == d1.SourceId &&
                                            d.SourceMemCellId == d1.TargetMemCellId &&
                                            d.TargetMemCellId == d1.SourceMemCellId)
                                        {
                                            d1.MemPointsPosition = ISelectedConnection;
                                            d1.MarkerSelectedLineButtonDown = true;
                                            d1.MemPositionOfSourcePoint = _iSelectedConnectionSoursePoint;
                                            d1.MemPositionOfTargetPoint = _iSelectedConnectionTargetPoint;
                                            d1.VEMoved = false;

                                            d1.TemporaryPositionOfTheCursor = new Point(point.X, point.Y);

                                            if (vm.SelectedFloorViewModel.Id == d.TargetFloorId &&
                                                vm.SelectedFloorViewModel.Id == d.SourceFloorId)
                                            {
                                                vm.Events.SuggestInvalidateForRefresh(d1);
                                            }
                                        }
                                    }
                                }

                                if (vm.SelectedFloorViewModel.Id == d.TargetFloorId &&
                                vm.SelectedFloorViewModel.Id == d.SourceFloorId)
                                {
                                    vm.Events.SuggestInvalidateForRefresh(d);
                                }
                            }
                        }
                    }
                }
            }

            // Hands control back to the pointer tool and releases the pointer after every release.
            vm.SelectPointerTool();
            vm.Events.SuggestPointerRelease();

            // _memIndex1 and _memIndex2 are left as they are; LookingForPointsToMove clears all
            // four lists at the next grab.
            _memIndexX.Clear();
            _memIndexY.Clear();

            IStartMoving = false;
            EditTool.movingElement = false;
            IsInUse = false;
        }

        /// <summary>
        /// Key down event override
        /// </summary>
        /// <param name="vm">View Model</param>
        /// <param name="key">Pressed key</param>
        /// <param name="pointerPosition">Pointer position</param>
        public override void KeyDown(
            HomeDrawingViewModel vm,
            Key key,
            Point pointerPosition)
        {
            // The modifiers must be exactly Control, so Ctrl+Shift+Z and Ctrl+Shift+Y do nothing
            // here; the two keys call RollbackCommand and ExecuteCommand on the shared manager.
            if (key == Key.Z && Keyboard.Modifiers == ModifierKeys.Control)
            {
                UndoRedoManager.Singleton.RollbackCommand();
            }

            if (key == Key.Y && Keyboard.Modifiers == ModifierKeys.Control)
            {
                UndoRedoManager.Singleton.ExecuteCommand();
            }
        }

        /// <summary>
        /// Finds the route points a drag of the grabbed point moves. At each index it tests X
        /// before Y against _iSelectedPoint within 0.01, takes the run of consecutive matches, and
        /// records the adjoining segments in _memIndex1 and _memIndex2. It returns after the first
        /// run and leaves the run list empty when that run may not move.
        /// </summary>
        private void LookingForPointsToMove()
        {
            _memIndexX.Clear();
            _memIndexY.Clear();
            _memIndex1.Clear();
            _memIndex2.Clear();
            // The last point never starts a run, though a run that starts earlier can reach it.
            for (int i = 0; i < ISelectedConnection.Count - 1; i++)
            {
                // A match on X means the grabbed point sits on a vertical stretch of the route.
                if (Math.Abs(ISelectedConnection[i].X - _iSelectedPoint.X) < 0.01)
                {
                    for (int j = i; j < ISelectedConnection.Count; j++)
                    {
                        if (Math.Abs(ISelectedConnection[j].X - _iSelectedPoint.X) < 0.01)
                        {
                            _memIndexX.Add(j);
                        }
                        else
                        {
                            break;
                        }
                    }

                    // A vertical run that includes the first or last route point is not moved: the
                    // list is cleared and the search stops.
                    if (_memIndexX.Contains(0) || _memIndexX.Contains(ISelectedConnection.Count - 1))
                    {
                        _memIndexX.Clear();
                        return;
                    }

                    // Walks back from the run start while Y equals the run start's Y exactly, with
                    // no tolerance. E.g. with run [3, 4] and points 1 to 3 at Y 20 while point 0
                    // is not, this gives _memIndex1 = [3, 2, 1].
                    for (int k = _memIndexX[0]; k >= 0; k--)
                    {
                        if (ISelectedConnection[_memIndexX[0]].Y == ISelectedConnection[k].Y)
                            _memIndex1.Add(k);
                        else
                        {
                            break;
                        }
                    }

                    // Same walk forward from the run end, giving the segment after the run.
                    for (int k = _memIndexX[_memIndexX.Count - 1]; k < ISelectedConnection.Count; k++)
                    {
                        if (ISelectedConnection[_memIndexX[_memIndexX.Count - 1]].Y == ISelectedConnection[k].Y)
                            _memIndex2.Add(k);
                        else
                        {
                            break;
                        }
                    }

                    return;
                }

                // A match on Y means the grabbed point sits on a horizontal stretch of the route.
                if (Math.Abs(ISelectedConnection[i].Y - _iSelectedPoint.Y) < 0.01)
                {
                    for (int j = i; j < ISelectedConnection.Count; j++)
                    {
                        if (Math.Abs(ISelectedConnection[j].Y - _iSelectedPoint.Y) < 0.01)
                        {
                            _memIndexY.Add(j);
                        }
                        else
                        {
                            break;
                        }
                    }

                    // A horizontal run that touches an end of the line can still move: repeated
                    // points inside the run are dropped, then a run of three is split.
                    if (_memIndexY.Contains(0) || _memIndexY.Contains(ISelectedConnection.Count - 1))
                    {
                        int counterA = 0;
                        for (; counterA < _memIndexY.Count - 1; counterA++)
                        {
                            if (ISelectedConnection[_memIndexY[counterA]] == ISelectedConnection[_memIndexY[counterA + 1]])
                            {
                                // The point list shrinks here. The later indices are shifted down
                                // by one, and counterA is stepped back, so the same position is
                                // compared again with its new neighbour.
                                ISelectedConnection.RemoveAt(_memIndexY[counterA]);
                                _memIndexY.RemoveAt(counterA);
                                int counterB = counterA;
                                for (; counterB < _memIndexY.Count; counterB++)
                                {
                                    _memIndexY[counterB]--;
                                }

                                counterA--;
                            }
                        }

                        // Only a run of exactly three points is split. E.g. run [0, 1, 2]: a copy
                        // of point 1 is inserted at index 1 and the run becomes [2, 3]. Points 0
                        // and 1 then stay put, so a vertical step forms between the copy and the
                        // moved point.
                        if (_memIndexY.Count == 3)
                        {
                            if (_memIndexY.Contains(0))
                            {
                                ISelectedConnection.Insert(1, new Point(
                                    ISelectedConnection[_memIndexY[1]].X,
                                    ISelectedConnection[_memIndexY[1]].Y));

                                _memIndexY[1]++;
                                _memIndexY[2]++;
                                _memIndexY.RemoveAt(0);
                            }
                            else
                            {
                                // At the far end, e.g. Count 5 and run [2, 3, 4]: a copy of point
                                // 3 is inserted at index 3 and the run becomes [2, 3]. Point 2 and
                                // the copy move, while the old point 3 (now at 4) and the end
                                // point (now at 5) stay.
                                ISelectedConnection.Insert(ISelectedConnection.Count - 2, new Point(
                                    ISelectedConnection[_memIndexY[1]].X,
                                    ISelectedConnection[_memIndexY[1]].Y));

                                _memIndexY.RemoveAt(2);
                            }
                        }
                        else
                        {
                            // Any other count after de-duplication leaves nothing to move.
                            _memIndexY.Clear();
                            return;
                        }
                    }

                    // Walks back from the run start while X equals the run start's X exactly,
                    // giving the segment before the run.
                    for (int k = _memIndexY[0]; k >= 0; k--)
                    {
                        if (ISelectedConnection[_memIndexY[0]].X == ISelectedConnection[k].X)
                            _memIndex1.Add(k);
                        else
                        {
                            break;
                        }
                    }

                    // Same walk forward from the run end, giving the segment after the run.
                    for (int k = _memIndexY[_memIndexY.Count - 1]; k < ISelectedConnection.Count; k++)
                    {
                        if (ISelectedConnection[_memIndexY[_memIndexY.Count - 1]].X == ISelectedConnection[k].X)
                            _memIndex2.Add(k);
                        else
                        {
                            break;
                        }
                    }

                    return;
                }
            }
        }

        /// <summary>
        /// Reports whether this tool wants the pointer: true while IsInUse, or when the pointer is
        /// over a hovered line on the selected floor, using the same sampled tolerance as the
        /// handlers.
        /// </summary>
        internal bool HitTest(
            HomeDrawingViewModel vm,
            Point point)
        {
            var connections = vm.Correlations.Connections;
            var found = false;

            if (connections != null)
            {
                foreach (KeyValuePair<int, ConnectionDescriptor> c in connections)
                {
                    foreach (var d in c.Value.AllConnections)
                    {
                        foreach (var e in d.PointsConnection)
                        {
                            if ((e.BoundingRect.Contains(point) ||
                                e.BoundingRect.Contains(new Point(point.X + 8, point.Y)) ||
                                e.BoundingRect.Contains(new Point(point.X - 8, point.Y)) ||
                                e.BoundingRect.Contains(new Point(point.X, point.Y + 8)) ||
                                e.BoundingRect.Contains(new Point(point.X, point.Y - 8)) ||
                                e.BoundingRect.Contains(new Point(point.X + 16, point.Y)) ||
                                e.BoundingRect.Contains(new Point(point.X - 16, point.Y)) ||
                                e.BoundingRect.Contains(new Point(point.X, point.Y + 16)) ||
                                e.BoundingRect.Contains(new Point(point.X, point.Y - 16))) &&
                                d.MarkerSelectedLineMoverPointer &&
                                vm.SelectedFloorViewModel.Id == d.TargetFloorId &&
                                vm.SelectedFloorViewModel.Id == d.SourceFloorId)
                            {
                                found = true;
                                // Leaves only the element loop; later lines are still scanned, but
                                // the result cannot change back to false.
                                break;
                            }
                        }
                    }
                }
            }

            return IsInUse || found;
        }
    }
}
