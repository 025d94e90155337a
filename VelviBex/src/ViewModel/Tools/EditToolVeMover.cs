/*
 * Drags one or more selected VEs on the active floor with the pointer and, on release, either
 * snaps them into a free cell of a mobile display, makes the floor or an enclosing room their
 * parent, or puts them back where the drag began, then records the move for undo.
 * PointerButtonDown picks the VEs and arms the drag. The first PointerMove call snapshots each
 * VE's translation and its description display's position into the cancel dictionaries; later
 * calls shift the VEs by the base class's last pointer delta while the adorner layer shows the
 * drag. PointerButtonUp reads those snapshots to restore the VEs or to build an undo command and
 * then clears the list, so the handlers must run as down, move, up. The two nested command classes
 * replay or revert a finished move, finding a VE again through a GUID in the view model's Objects
 * map when the stored reference has left the drawing, and DoubleClick with UpdateCells opens a
 * memory cell editor for the VE under the pointer.
 */
namespace VelviBex.ViewModel.Tools
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Text;
    using System.Windows;

    using VelviBex.Command;
    using VelviBex.Model;
    using VelviBex.Utils;
    using Math = System.Math;
    using VelviBex.ViewModel.Tools.UndoRedo;

    using WELLERO.Helpers;
    using WELLERO.Model;

    using log4net;

    /// <summary>
    /// Pointer tool that moves VEs; it belongs to an EditToolPointer and calls that tool's
    /// UnselectAll before starting a single-VE drag.
    /// </summary>
    public class EditToolVEMover : EditToolMoverBase
    {
        /// <summary>
        ///     Reference to the FloorViewModel on which the mover operates (the one that was active when the MouseDown event for
        ///     StrokePadViewModel was triggered)
        /// </summary>
        private FloorViewModel _prevFloorViewModel;

        /// <summary>
        /// Translation of the last VE handled in PointerButtonDown, read after the first
        /// PointerMove; it is handed to the undo commands as their start point.
        /// </summary>
        private Point _startPoint;
        /// <summary>
        /// TranslateX of each VE, captured on the first PointerMove of a drag. It is read to
        /// restore a rejected drop, to compute description display offsets, and as the undo target.
        /// Entries are never removed and are overwritten on the next snapshot of the same VE.
        /// </summary>
        private System.Collections.Generic.Dictionary<VEInVDProperties, double> translateXOnCancel;
        private System.Collections.Generic.Dictionary<VEInVDProperties, double> translateYOnCancel;
        /// <summary>
        /// PosX of the single VEDescriptionDisplayVEProperties attached to each VE, captured
        /// together with the translate snapshot. When a VE has none or several, Single throws, the
        /// catch swallows it and no entry is written for that VE.
        /// </summary>
        private System.Collections.Generic.Dictionary<VEInVDProperties, short> _translateXSpecialVeOnCancel;
        private System.Collections.Generic.Dictionary<VEInVDProperties, short> _translateYSpecialVeOnCancel;

        private System.DateTime lastTimeMoved;

        /// <summary>
        /// Output of MarkMobileGridCellIfPointIsOverOne from the latest PointerMove; together with
        /// isOverMobile it decides at pointer-up whether attaching to a mobile display cell is
        /// tried.
        /// </summary>
        private bool allowDrop;
        /// <summary>
        /// Whether the pointer was over a mobile grid on the latest PointerMove; when false at
        /// pointer-up, the VE leaves its previous mobile display and goes to the floor.
        /// </summary>
        private bool isOverMobile;
        private static readonly ILog AppFlowLog = LogManager.GetLogger("CurrentAppFlowLog");

        //list of VEs
        private System.Collections.Generic.List<VEInVDProperties> iSelectedVE;
        /// <summary>
        /// Owning pointer tool, used only to clear its selection before a single-VE drag begins.
        /// </summary>
        private readonly EditToolPointer iParentToolPointer;
        /// <summary>
        /// True between arming a drag in PointerButtonDown and the end of the next PointerMove;
        /// that pass snapshots positions and starts the adorner move instead of translating the
        /// VEs.
        /// </summary>
        private bool iStartMoving;
        /// <summary>
        /// Parent looked up through Correlations by ParentId at pointer-down; in a drag of several
        /// VEs the last VE's parent is kept. Used to detach from a previous mobile display and as
        /// the parent restored by undo.
        /// </summary>
        private IRomObject previousParent = null;
        /// <summary>
        /// Set when a drag of several VEs changed position, so that one combined undo command is
        /// registered after the per-VE loop in PointerButtonUp.
        /// </summary>
        private bool doUndoRedo;

        /// <summary>
        /// All dictionaries and the list are created here and only refilled afterwards, so the
        /// fields are non-null for the tool's whole lifetime.
        /// </summary>
        public EditToolVEMover(EditToolPointer parentToolPointer)
        {
            this.iParentToolPointer = parentToolPointer;
            this._translateXSpecialVeOnCancel = new System.Collections.Generic.Dictionary<VEInVDProperties, short>();
            this._translateYSpecialVeOnCancel = new System.Collections.Generic.Dictionary<VEInVDProperties, short>();
            this.iSelectedVE = new System.Collections.Generic.List<VEInVDProperties>();
            this.translateXOnCancel = new System.Collections.Generic.Dictionary<VEInVDProperties, double>();
            this.translateYOnCancel = new System.Collections.Generic.Dictionary<VEInVDProperties, double>();
        }

        /// <summary>
        /// Arms a drag. When more than one VE is already selected on the floor, the drag starts
        /// only if the point lies inside one of their fixed bounding rectangles, and then it
        /// carries all of them. Otherwise the first visible VE under the point is selected and
        /// dragged alone. A system floor, or a press on empty space, returns without arming.
        /// </summary>
        public override void PointerButtonDown(HomeDrawingViewModel vm, PointerButtonsEnum button, Point point)
        {
            FloorViewModel floor = vm.SelectedFloorViewModel;

            // Switching floors drops the queued VEs and the selections on both floors, so a drag
            // never mixes VEs from the previous floor with the new one.
            if (floor != this._prevFloorViewModel)
            {
                this.iSelectedVE.Clear();
                vm.UnselectAllObjects();
                vm.SelectedFloorViewModel.UnselectAllVe();
                if (this._prevFloorViewModel != null)
                {
                    this._prevFloorViewModel.UnselectAllVe();
                }

                this._prevFloorViewModel = floor;
            }

            // System floors are left alone; the floor switch above still happens before this
            // return.
            if (floor.IsSystem)
            {
                return;
            }

            // In this branch PointerDown and the capture request run before the hit test, so a
            // press outside every selected VE still reaches the base class and asks for capture
            // before returning.
            if (floor.AllSelectedVEs.Count > 1)
            {
                this.PointerDown(vm, point);
                vm.Events.SuggestPointerCapture();

                bool suggest = false;
                foreach (SelectedVeViewModel vev in floor.AllSelectedVEs)
                {
                    if (!vev.SelectedVe.FixedBoundingRect.Contains(point))
                    {
                        continue;
                    }

                    suggest = true;
                    break;
                }

                if (!suggest)
                {
                    return;
                }

                // Each selected VE is queued and made movable. iStartMoving is set again before
                // every PointerMove call, so when the button is Main each iteration re-snapshots
                // the VEs queued so far and starts their adorner move; the last iteration covers
                // the whole list.
                foreach (SelectedVeViewModel vev in floor.AllSelectedVEs)
                {
                    VEInVDProperties veinVdProperties = vev.SelectedVe;
                    this.iSelectedVE.Add(veinVdProperties);
                    this.previousParent = floor.ParentHomeDrawingViewModel.Correlations.IdsToReferences[
                            veinVdProperties.StandardROMObjectProperties.ParentId];
                    veinVdProperties.IsMovable = true;
                    this.IsInUse = true;
                    this.iStartMoving = true;
                    this.PointerMove(vm, button, point);
                    // Read after PointerMove; the snapshot pass does not change TranslateX or
                    // TranslateY itself, so this is the VE's translation at the start of the drag.
                    this._startPoint = new Point(veinVdProperties.TranslateX, veinVdProperties.TranslateY);
                }

                return;
            }

            // Visible VEs on the floor whose fixed bounding rectangle contains the point, in
            // drawing order; the loop below drags the first one the floor accepts for selection.
            IEnumerable<VEInVDProperties> vectorElements = from v in floor.FloorModel.VectorDrawing.VectorElements
                                                           where v.Visible && v.FixedBoundingRect.Contains(point)
                                                           select v;

            //check if the active floor contains a VE who's (fixed) boundingrectangle contains the mouse cursur 
            VEInVDProperties[] veInVDPropertieses = vectorElements as VEInVDProperties[] ?? vectorElements.ToArray();

            // Nothing under the pointer: disarm, so PointerMove ignores this press and
            // PointerButtonUp finds nothing new to move.
            if (!veInVDPropertieses.Any())
            {
                this.IsInUse = false;
                this.iStartMoving = false;
            }
            else
            {
                foreach (VEInVDProperties ve in veInVDPropertieses)
                {
                    if (!ve.Visible)
                    {
                        continue;
                    }

                    Stopwatch sw = Stopwatch.StartNew();
                    sw.Stop();
                    Debug.WriteLine("iVeMover fixBR: + " + sw.Elapsed.TotalMilliseconds);
                    if (!ve.FixedBoundingRect.Contains(point))
                    {
                        continue;
                    }

                    // The parent tool's selection is cleared first so that this VE is selected on
                    // its own.
                    this.iParentToolPointer.UnselectAll(vm);

                    // pass mouse down position to strokepad viewmodel (just forwards it to model item to record it)
                    this.PointerDown(vm, point);
                    vm.Events.SuggestPointerCapture();

                    //remember which VE's are moved
                    this.iSelectedVE.Add(ve);

                    // If the floor does not accept the selection, the loop goes on to the next hit
                    // without arming the drag.
                    if (!floor.SelectVe(this.iSelectedVE.First(), false))
                    {
                        continue;
                    }

                    // Parent of the VE that is now selected, looked up by its ParentId;
                    // PointerButtonUp detaches from it if it is a mobile display.
                    this.previousParent =
                        floor.ParentHomeDrawingViewModel.Correlations.IdsToReferences[
                            floor.SelectedVe.SelectedVe.StandardROMObjectProperties.ParentId];

                    // PointerMove only acts while the first queued VE is movable, so this flag has
                    // to be set before the call below.
                    floor.SelectedVe.SelectedVe.IsMovable = true;

                    this.IsInUse = true;
                    this.iStartMoving = true;

                    sw = Stopwatch.StartNew();
                    // With iStartMoving true, this call takes the cancel snapshot and hands the VE
                    // to the adorner layer.
                    this.PointerMove(vm, button, point);
                    sw.Stop();
                    Debug.WriteLine("iVeMover pointerMove: " + sw.Elapsed.TotalMilliseconds);
                    this._startPoint = new Point(ve.TranslateX, ve.TranslateY);
                    // Only one VE is dragged in this branch, even when several overlap at the
                    // point.
                    break;
                }
            }
        }


        /// <summary>
        /// Drives the drag. The first call after pointer-down snapshots positions and hands each VE
        /// to the adorner layer, hiding the model element; later calls add the base class's
        /// LastRealDiffX and LastRealDiffY to each VE's translation and shift its description
        /// display. Every call then updates the mobile grid hit state, moves the adorner and
        /// redraws connections. Any exception is logged and not rethrown.
        /// </summary>
        public override void PointerMove(HomeDrawingViewModel vm, PointerButtonsEnum button, Point point)
        {
            try
            {
                // IsInUse is set in this class only after a VE has been queued, so First() is
                // reached with a non-empty list; only the Main button moves anything.
                if (this.IsInUse && this.iSelectedVE != null && button == PointerButtonsEnum.Main
                    && this.iSelectedVE.First().IsMovable)
                {
                    if (this.iStartMoving)
                    {
                        foreach (VEInVDProperties veInVdProperties in this.iSelectedVE)
                        {
                            // The snapshot is taken before any translation, so these values are
                            // the positions to return to on a rejected drop and the start values
                            // for undo.
                            this.translateXOnCancel[veInVdProperties] = veInVdProperties.TranslateX;
                            this.translateYOnCancel[veInVdProperties] = veInVdProperties.TranslateY;
                            //remember the TranslateX and TranslateY in case we move outside of the Mobile
                            try
                            {
                                this._translateXSpecialVeOnCancel[veInVdProperties] =
                                    veInVdProperties.AllAttachedSpecialVEProperties.Single(
                                        p => p is VEDescriptionDisplayVEProperties).StandardROMObjectProperties.PosX;
                                this._translateYSpecialVeOnCancel[veInVdProperties] =
                                    veInVdProperties.AllAttachedSpecialVEProperties.Single(
                                        p => p is VEDescriptionDisplayVEProperties).StandardROMObjectProperties.PosY;
                            }
                            catch (Exception)
                            {
                                // ignored
                            }

                            this.lastTimeMoved = DateTime.Now;
                        }
                    }
                    else
                    {
                        foreach (VEInVDProperties iSelectedVe in this.iSelectedVE)
                        {
                            // The VE follows the pointer by the base class's last delta: a
                            // TranslateX of 100 with a LastRealDiffX of 12 becomes 112.
                            iSelectedVe.TranslateX += this.LastRealDiffX;
                            iSelectedVe.TranslateY += this.LastRealDiffY;

                            Stopwatch sw = Stopwatch.StartNew();
                            // The fixed bounding rectangle is rebuilt after every translation
                            // change in this file, before hit tests or containment checks read it
                            // again.
                            iSelectedVe.FixBoundingRect(true);
                            sw.Stop();
                            Debug.WriteLine("iVeMover fixBR: " + sw.Elapsed.TotalMilliseconds);

                            // The deltas are truncated to int for the description displays: a diff
                            // of 3.7 moves the VE by 3.7 but its description display by 3.
                            this.MoveAllAttachedSpecialVeProperties(vm, (int)this.LastRealDiffX, (int)this.LastRealDiffY, iSelectedVe);
                        }
                    }

                    // Static flag shared by the edit tools; it is cleared again in
                    // PointerButtonUp.
                    EditTool.movingElement = true;
                    FloorViewModel floor = vm.SelectedFloorViewModel;
                    // The translation above used LastRealDiffX and LastRealDiffY as they stood
                    // before this base-class call.
                    this.PointerMove(vm, point);

                    if (this.iStartMoving)
                    {
                        foreach (VEInVDProperties veInVdProperties in this.iSelectedVE)
                        {
                            // AllSelectedVEs is matched to iSelectedVE by position, so both must
                            // hold the same VEs in the same order; ElementAt throws, into the
                            // outer catch, if the floor has fewer selected entries.
                            SelectedVeViewModel selectedVev =
                                floor.AllSelectedVEs.ElementAt(this.iSelectedVE.IndexOf(veInVdProperties));

                            // The model element is hidden while the adorner layer draws the moving
                            // copy; PointerButtonUp makes it visible again.
                            veInVdProperties.Visible = false;
                            vm.Events.SuggestInvalidateForHidden(veInVdProperties);

                            Rect boundingRect = veInVdProperties.VE.BoundingRect;

                            // get the correct translate vector to translate the element in the adorner layer as much as it is currently translated in the model
                            double translateVectorX = boundingRect.Left + point.X - veInVdProperties.FixedBoundingRect.Left;
                            double translateVectorY = boundingRect.Top + point.Y - veInVdProperties.FixedBoundingRect.Top;
                            // The offset is converted by the drawing's real scale before it is
                            // sent to the adorner layer.
                            Point transformByRealScale = vm.DTP.TransformByRealScale(new Point(translateVectorX, translateVectorY));

                            HomeDrawingViewModel.EventBroker.StartMoveInAdornerLayerEventArgs eventArgs =
                                new HomeDrawingViewModel.EventBroker.StartMoveInAdornerLayerEventArgs
                                {
                                    SelectedVEVM = selectedVev,
                                    TranslateVector = transformByRealScale
                                };

                            vm.Events.DoStartMoveInAdornerLayer(eventArgs);
                        }

                        this.iStartMoving = false;
                    }

                    // Both fields are overwritten on every iteration, so after the loop they hold
                    // the result for the last VE's Protocol; the grid cell under the point is
                    // marked using it.
                    foreach (VEInVDProperties veInVdProperties in this.iSelectedVE)
                    {
                        this.isOverMobile = floor.IsOverMobileGrid(point, false);
                        floor.MarkMobileGridCellIfPointIsOverOne(point, false, veInVdProperties.StandardROMObjectProperties.Protocol, out this.allowDrop);
                    }

                    // Moves the adorner copies after the hit state is updated and before the
                    // connections are redrawn.
                    vm.Events.DoMoveInAdornerLayer();

                    foreach (VEInVDProperties iSelectedVe in this.iSelectedVE)
                    {
                        SelectedVeViewModel selectedVev = floor.AllSelectedVEs.ElementAt(this.iSelectedVE.IndexOf(iSelectedVe));

                        vm.RedrawAllConnectionsFor(iSelectedVe);

                        // Only a selection view model that is still visible is hidden and
                        // invalidated, so later moves raise no repeated invalidation for it.
                        if (!selectedVev.Visible)
                        {
                            continue;
                        }

                        selectedVev.Visible = false;
                        vm.Events.SuggestInvalidateForHidden(selectedVev);
                    }

                    if (this.iStartMoving)
                    {
                        this.iStartMoving = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // The pointer session keeps running after a logged failure; the next move or
                // release still executes.
                AppFlowLog.Error(this, ex);
            }

        }

        /// <summary>
        /// Opens the memory cell editor for the VE under the point. InitializeCommands decides
        /// whether a context menu applies there; the first EditROMCells command is cast to
        /// EditMemCellViewModel, and its cell type picks the ROM or the RAM cells. Any exception,
        /// such as a failed cast or a missing command, is swallowed and no editor opens.
        /// </summary>
        public override void DoubleClick(HomeDrawingViewModel vm, PointerButtonsEnum pb, Point point)
        {
            if (!vm.ContextMenuViewModel.InitializeCommands(point))
            {
                return;
            }

            try
            {
                IContextMenuViewModel viewModel = vm.ContextMenuViewModel;
                ProjectContextMenuViewModel.EditMemCellViewModel editMemCellViewModel =
                    (ProjectContextMenuViewModel.EditMemCellViewModel)
                    viewModel.Commands[ContextMenuCommandType.EditROMCells][0];

                //We have made it so that DoubleClick only allows one command for this VE
                var args = new HomeDrawingViewModel.EventBroker.SuggestedMemCellsEditorWindowEventArgs();
                // Filled by UpdateCells, which may skip cells or wrap a cell together with its
                // joined partner.
                var memCells = new List<MEMCellData>();

                switch (editMemCellViewModel.CellType)
                {
                    case MemCellType.Rom:
                        args.CellType = MemCellType.Rom;
                        foreach (var mcd in editMemCellViewModel.VE.VE.ROMCells)
                        {
                            UpdateCells(mcd, editMemCellViewModel.VE, memCells, editMemCellViewModel.CellType);
                        }

                        // ROM cells are sorted by MemCellOrder; RAM cells keep their source order.
                        memCells = memCells.OrderBy(p => (p.MemCellOrder)).ToList();
                        break;

                    case MemCellType.Ram:
                        args.CellType = MemCellType.Ram;
                        foreach (var mcd in editMemCellViewModel.VE.VE.RAMCells)
                        {
                            UpdateCells(mcd, editMemCellViewModel.VE, memCells, editMemCellViewModel.CellType);
                        }

                        break;
                }

                // The editor receives a read-only view over the filtered list.
                args.MemCells = new ReadOnlyCollection<MEMCellData>(memCells);

                // Accepting the editor runs the project context menu's handler; the cast requires
                // the context menu view model to be a ProjectContextMenuViewModel.
                var ac = new RelayCommand<HomeDrawingViewModel.EventBroker.SuggestedMemCellsEditorWindowEventArgs>(
                    ((ProjectContextMenuViewModel)vm.ContextMenuViewModel).MemCellsEditorAcceptCommandExecuted);

                args.AcceptCommand = ac;
                args.VE = editMemCellViewModel.VE;

                vm.Events.SuggestMemCellsEditorWindow(args);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Adds one memory cell to cells for the editor, or skips it. Cells with the
        /// HandledByCustomControl or HannoverProCurve editor types are skipped. A cell with
        /// JoinWithIndex -1 is cloned on its own; any other cell is wrapped with its partner from
        /// the same cell array in a DoubleMEMCellData.
        /// </summary>
        public static void UpdateCells(MEMCellData mcd, VEInVDProperties VE, List<MEMCellData> cells, MemCellType memCellType)
        {
            if (mcd.MemCellValueEditor == MemCellValueEditorTypes.HandledByCustomControl || mcd.MemCellValueEditor == MemCellValueEditorTypes.HannoverProCurve)
            {
                    return;
            }

            else if (mcd.MemCellValueEditor == MemCellValueEditorTypes.BitEditorIsOnWord ||
                    mcd.MemCellValueEditor == MemCellValueEditorTypes.WordEditorIsOnWord)
            {
                // Tests the top bit of the first byte: a first byte of 0x85 gives true, 0x05 gives
                // false. Value must hold at least one byte.
                mcd.CheckboxState = (mcd.Value[0] & 0x80) == 128;
            }

            // VisibleInPreset is matched as a substring against the part of the VE's Preset name
            // before the first underscore, or as the literal "all"; null shows the cell for every
            // preset, and any other value hides it. A preset named X_Y gives X, so "X,Z" shows the
            // cell.
            if (mcd.JoinWithIndex == -1)
            {
                if (mcd.VisibleInPreset != null && (mcd.VisibleInPreset.Contains(VE.VE.Preset.ToString().Split('_')[0]) ||
                        mcd.VisibleInPreset.Equals("all")))
                {
                    cells.Add((MEMCellData)mcd.Clone());
                }
                else
                {
                    if (mcd.VisibleInPreset == null)
                    {
                        cells.Add((MEMCellData)mcd.Clone());
                    }
                }
            }
            else
            {
                // JoinWithIndex indexes the same cell array of the VE. The partner is the VE's own
                // cell object, so its CheckboxState is set on it directly, true only when its
                // first byte is exactly 1.
                switch (memCellType)
                {
                    case MemCellType.Rom:
                        {
                            DoubleMEMCellData bitCell = new DoubleMEMCellData(mcd)
                            {
                                SecondMemCellData = VE.VE.ROMCells[mcd.JoinWithIndex]
                            };
                            bitCell.SecondMemCellData.CheckboxState = bitCell.SecondMemCellData.Value[0] == 1;

                            if (mcd.VisibleInPreset != null && (mcd.VisibleInPreset.Contains(VE.VE.Preset.ToString().Split('_')[0])
                                    || mcd.VisibleInPreset.Equals("all")))
                            {
                                cells.Add(bitCell);
                            }
                            else
                            {
                                if (mcd.VisibleInPreset == null)
                                {
                                    cells.Add(bitCell);
                                }
                            }
                        }

                        break;

                    // Joined RAM cells are added without the preset visibility test that joined
                    // ROM cells get.
                    case MemCellType.Ram:
                        {
                            DoubleMEMCellData bitCell = new DoubleMEMCellData(mcd)
                            {
                                SecondMemCellData = VE.VE.RAMCells[mcd.JoinWithIndex]
                            };
                            bitCell.SecondMemCellData.CheckboxState = bitCell.SecondMemCellData.Value[0] == 1;

                            cells.Add(bitCell);
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Shifts each VEDescriptionDisplayVEProperties attached to the VE by diffX and diffY
        /// within short limits, and requests a redraw of every attached special property,
        /// description display or not.
        /// </summary>
        private void MoveAllAttachedSpecialVeProperties(HomeDrawingViewModel vm, Int32 diffX, Int32 diffY, VEInVDProperties veinVdProperties)
        {
            foreach (SpecialVEProperties specialVeProps in veinVdProperties.AllAttachedSpecialVEProperties)
            {
                if (specialVeProps is VEDescriptionDisplayVEProperties)
                {
                    // A coordinate sitting at a short limit marks an earlier clamp. Instead of
                    // adding the diff, the display is placed at the VE's current translation plus
                    // the offset it had from the VE at the start of the drag.
                    if (!(specialVeProps.StandardROMObjectProperties.PosX < short.MaxValue &&
                            specialVeProps.StandardROMObjectProperties.PosX > short.MinValue &&
                            specialVeProps.StandardROMObjectProperties.PosY < short.MaxValue &&
                            specialVeProps.StandardROMObjectProperties.PosY > short.MinValue))
                    {
                        double currTransX = veinVdProperties.TranslateX;
                        double currTransY = veinVdProperties.TranslateY;
                        // Needs this VE's snapshot entries, which exist only once a drag's first
                        // PointerMove has run; the lookups throw otherwise.
                        double transXOnCancel = this.translateXOnCancel[veinVdProperties];
                        double transYOnCancel = this.translateYOnCancel[veinVdProperties];
                        Int16 specialTransXOnCancel = this._translateXSpecialVeOnCancel[veinVdProperties];
                        Int16 specialTransYOnCancel = this._translateYSpecialVeOnCancel[veinVdProperties];

                        //get the diff
                        double diffXOnCancel = specialTransXOnCancel - transXOnCancel;
                        // Offset from the snapshot: VE at 1000 and display at 1050 give 50, so a
                        // VE now at 1200 puts the display at 1250.
                        double diffYOnCancel = specialTransYOnCancel - transYOnCancel;

                        // Each axis is written only if the result fits in a short; otherwise that
                        // coordinate keeps its limit value.
                        if (Math.Abs(currTransX + diffXOnCancel) <= short.MaxValue)
                        {
                            specialVeProps.StandardROMObjectProperties.PosX = (short)(currTransX + diffXOnCancel);
                        }

                        if (Math.Abs(currTransY + diffYOnCancel) <= short.MaxValue)
                        {
                            specialVeProps.StandardROMObjectProperties.PosY = (short)(currTransY + diffYOnCancel);
                        }
                    }
                    else
                    {
                        // The short sums are computed as int, so the test itself cannot overflow.
                        // Both axes move only when both sums stay within ±short.MaxValue: PosX
                        // 32760 plus 10 gives 32770 and fails.
                        if (Math.Abs(specialVeProps.StandardROMObjectProperties.PosX + (short)diffX) <= short.MaxValue &&
                                Math.Abs(specialVeProps.StandardROMObjectProperties.PosY + (short)diffY) <= short.MaxValue)
                        {
                            specialVeProps.StandardROMObjectProperties.PosX += (short)diffX;
                            specialVeProps.StandardROMObjectProperties.PosY += (short)diffY;
                        }
                        else
                        {
                            // Each axis is clamped only if it crossed a limit, so an axis that
                            // would still fit keeps its old value: PosX 32760 with diff 10 becomes
                            // 32767, while PosY 100 with diff 10 stays 100. A sum of exactly
                            // -32768 fails the Abs test and lands here at short.MinValue.
                            if (specialVeProps.StandardROMObjectProperties.PosX + (short)diffX >= short.MaxValue)
                            {
                                specialVeProps.StandardROMObjectProperties.PosX = short.MaxValue;
                            }

                            if (specialVeProps.StandardROMObjectProperties.PosX + (short)diffX <= short.MinValue)
                            {
                                specialVeProps.StandardROMObjectProperties.PosX = short.MinValue;
                            }

                            if (specialVeProps.StandardROMObjectProperties.PosY + (short)diffY >= short.MaxValue)
                            {
                                specialVeProps.StandardROMObjectProperties.PosY = short.MaxValue;
                            }

                            if (specialVeProps.StandardROMObjectProperties.PosY + (short)diffY <= short.MinValue)
                            {
                                specialVeProps.StandardROMObjectProperties.PosY = short.MinValue;
                            }
                        }
                    }
                }

                // Every attached special property is invalidated, including ones this method did
                // not move.
                vm.Events.SuggestInvalidateForMoved(specialVeProps);
            }
        }

        /// <summary>
        /// Ends the drag. If any VE lies outside 0..25600 on either axis, counting its width or
        /// height, every VE in the drag goes back to its snapshot. Otherwise each VE is attached to
        /// a mobile display cell or given the floor or a containing room as parent, and goes back
        /// when no parent is found; it is then shown again and registered for undo if it moved. The
        /// list is cleared at the end.
        /// </summary>
        public override void PointerButtonUp(HomeDrawingViewModel vm, PointerButtonsEnum button, Point point)
        {
            this.PointerUp(vm, point);

            this.IsInUse = false;
            this.iStartMoving = false;
            EditTool.movingElement = false;
            vm.Events.DoStopMoveInAdornerLayer();

            FloorViewModel floor = vm.SelectedFloorViewModel;

            bool outOfBounds = false;
            foreach (var iSelectedVe in iSelectedVE)
            {
                // Bounds test per VE: TranslateX 25500 with a width of 200 reaches 25700, which
                // puts the whole drag out of bounds.
                if ((iSelectedVe.TranslateX < 0) || (iSelectedVe.TranslateX > 25600))
                {
                    outOfBounds = true;
                }
                if ((iSelectedVe.TranslateY < 0) || (iSelectedVe.TranslateY > 25600))
                {
                    outOfBounds = true;
                }

                if ((iSelectedVe.TranslateX + iSelectedVe.FixedBoundingRect.Width) > 25600)
                {
                    outOfBounds = true;
                }
                if ((iSelectedVe.TranslateY + iSelectedVe.FixedBoundingRect.Height) > 25600)
                {
                    outOfBounds = true;
                }
            }

            if (!outOfBounds)
            {
                // The element under the release point is looked up once and used for every VE in
                // the drag.
                IRomObject element = floor.GetElementFromPoint(point);

                foreach (VEInVDProperties iSelectedVe in this.iSelectedVE)
                {
                    // Zero means no new parent was found; it sends the VE back to its snapshot
                    // below.
                    int objectId = 0;

                    //reset the grid
                    vm.SelectedFloorViewModel.ClearMobileGridCellMarkers();

                    // The attach path needs the last PointerMove to have seen a mobile grid with
                    // the drop allowed, and the element under the point to be a
                    // MobileDisplayProperties.
                    if (this.isOverMobile && this.allowDrop && element is MobileDisplayProperties)
                    {
                        MobileDisplayProperties parentDisplay;
                        int indexOfParentCell;

                        // The cell must be found (index of 0 or more) and be empty; otherwise
                        // objectId stays 0 and, unless a room contains the VE, it goes back to its
                        // snapshot.
                        if (floor.ParentHomeDrawingViewModel.SelectMobileDisplayUnderPoint(
                            point,
                            out parentDisplay,
                            out indexOfParentCell) && indexOfParentCell >= 0 && parentDisplay.IsCellEmpty(indexOfParentCell))
                        {
                            // Detaching, snapping and attaching act on
                            // floor.SelectedVe.SelectedVe, while the description and the
                            // bounding-box refresh use iSelectedVe.
                            if (this.previousParent is MobileDisplayProperties)
                            {
                                (this.previousParent as MobileDisplayProperties).DetachVeFromCell(floor.SelectedVe.SelectedVe);
                            }

                            // The VE's description is read from its description ROM cell as
                            // Unicode text; it is used only if the target cell has no description.
                            string initialDescription = MemCellHelper.GetUnicodeCharacters(iSelectedVe.VE.ROMCells[VEProperties.DESCRIPTIONCELLINDEX].Value);
                            Rect cellRect = parentDisplay.CellRectangles[indexOfParentCell];
                            // The diff is the jump from the current translation to the cell's
                            // corner: cell X 400 and TranslateX 382.5 give 17.5, passed to the
                            // description display as 17.
                            double diffX = cellRect.X - floor.SelectedVe.SelectedVe.TranslateX;
                            double diffY = cellRect.Y - floor.SelectedVe.SelectedVe.TranslateY;
                            floor.SelectedVe.SelectedVe.TranslateX = cellRect.X;
                            floor.SelectedVe.SelectedVe.TranslateY = cellRect.Y;
                            iSelectedVe.FixBoundingRect(true);
                            this.MoveAllAttachedSpecialVeProperties(vm, (int)diffX, (int)diffY, iSelectedVe);
                            parentDisplay.AttachVeToCell(indexOfParentCell, floor.SelectedVe.SelectedVe);
                            // Clears the drop marker that PointerMove set on the display.
                            parentDisplay.IndexOfCellMarkedForDrop = -1;

                            // An existing cell description is kept; only an empty one takes the
                            // VE's description, which is also written back into the VE's ROM cell
                            // as Unicode bytes.
                            if (parentDisplay.GetCellDescription(indexOfParentCell) == "")
                            {
                                parentDisplay.SetCellDescription(indexOfParentCell, initialDescription);
                                parentDisplay.UpdateCellDescription(indexOfParentCell, initialDescription);
                                iSelectedVe.VE.ROMCells[VEProperties.DESCRIPTIONCELLINDEX].Value = Encoding.Unicode.GetBytes(initialDescription);
                            }

                            vm.Events.SuggestInvalidateForRefresh(parentDisplay);
                            vm.RedrawAllConnectionsFor(iSelectedVe);
                            AppFlowLog.Debug(
                                "Attached " + floor.SelectedVe.SelectedVe.ToShortString() + " On parent MobileDisplay. On parent Floor: "
                                + parentDisplay.Description);

                            // The display under the point becomes the new parent, unless a room
                            // below overrides it.
                            objectId = element.StandardROMObjectProperties.ObjectId;
                        }
                    }
                    else
                    {
                        // Over a mobile grid without a valid drop, objectId stays 0, so the VE
                        // returns unless a room contains it; away from any grid, the VE leaves its
                        // previous display and the floor becomes its parent.
                        if (!this.isOverMobile)
                        {
                            if (this.previousParent is MobileDisplayProperties)
                            {
                                (this.previousParent as MobileDisplayProperties).DetachVeFromCell(floor.SelectedVe.SelectedVe);
                            }

                            objectId = floor.FloorModel.StandardROMObjectProperties.ObjectId;
                        }
                    }

                    // check if it was dropped in some room on the floor, if true - change the parent
                    foreach (Room room in floor.FloorModel.Rooms)
                    {
                        // Every visible room whose wall bounding box fully contains the VE's fixed
                        // rectangle overrides objectId, so the last matching room in Rooms order
                        // wins, even over a mobile display attach.
                        if (!room.Visible)
                        {
                            continue;
                        }

                        iSelectedVe.FixBoundingRect(true);
                        if (!room.Walls.BoundingRect.Contains(iSelectedVe.FixedBoundingRect))
                        {
                            continue;
                        }

                        objectId = room.StandardROMObjectProperties.ObjectId;
                    }

                    // if the ve was placed outside of the floor back to its previous position
                    if (objectId != 0)
                    {
                        // A non-zero id moves the VE under the new parent through Correlations.
                        floor.ParentHomeDrawingViewModel.Correlations.ChangeParentChildRelationShip(iSelectedVe, objectId);
                    }
                    else
                    {
                        // Back to the snapshot; the description displays move by snapshot minus
                        // current position, so a current 900 and a snapshot 1000 shift them by
                        // +100.
                        double x = iSelectedVe.TranslateX;
                        double y = iSelectedVe.TranslateY;
                        iSelectedVe.TranslateX = this.translateXOnCancel[iSelectedVe];
                        iSelectedVe.TranslateY = this.translateYOnCancel[iSelectedVe];
                        iSelectedVe.FixBoundingRect(true);
                        this.MoveAllAttachedSpecialVeProperties(
                            vm,
                            (int)(this.translateXOnCancel[iSelectedVe] - x),
                            (int)(this.translateYOnCancel[iSelectedVe] - y),
                            iSelectedVe);
                        vm.RedrawAllConnectionsFor(iSelectedVe);
                    }

                    try
                    {
                        // ElementAt again relies on AllSelectedVEs matching iSelectedVE by order;
                        // any exception in this block is logged, and the bounding box is still
                        // refreshed afterwards.
                        floor.AllSelectedVEs.ElementAt(this.iSelectedVE.IndexOf(iSelectedVe)).Visible = true;
                        vm.Events.SuggestInvalidateForRefresh(
                            floor.AllSelectedVEs.ElementAt(this.iSelectedVE.IndexOf(iSelectedVe)));
                        iSelectedVe.Visible = true;
                        foreach (SpecialVEProperties item in
                            floor.AllSelectedVEs.ElementAt(this.iSelectedVE.IndexOf(iSelectedVe)).SelectedVe.AllAttachedSpecialVEProperties)
                        {
                            vm.Events.SuggestInvalidateForRefresh(item);
                        }

                        vm.Events.SuggestInvalidateForRefresh(iSelectedVe);

                        // A move counts for undo only when both X and Y differ from the snapshot,
                        // so a purely horizontal or purely vertical drag registers no command.
                        if (this.translateXOnCancel[iSelectedVe] != iSelectedVe.TranslateX &&
                            this.translateYOnCancel[iSelectedVe] != iSelectedVe.TranslateY)
                        {
                            // Drags of several VEs register one combined command after the loop; a
                            // single VE registers its own command here.
                            if (this.iSelectedVE.Count > 1)
                            {
                                this.doUndoRedo = true;
                            }
                            else
                            {
                                this.doUndoRedo = false;
                                // The command reads the VE's current translation as its final
                                // position, so it has to be built after the parent change and
                                // snapping above.
                                UndoRedoManager.Singleton.RegisterCommand(
                                    new EditToolVEMoverCommand(
                                        vm,
                                        this._startPoint,
                                        point,
                                        iSelectedVe,
                                        this.previousParent,
                                        element,
                                        this.translateXOnCancel[iSelectedVe],
                                        this.translateYOnCancel[iSelectedVe],
                                        floor));
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        AppFlowLog.Error("Error in EditToolVeMover 456", exception);
                    }

                    iSelectedVe.FixBoundingRect(true);
                }

                if (this.doUndoRedo)
                {
                    // The combined command copies the list and both snapshot dictionaries, so
                    // clearing iSelectedVE below does not empty it.
                    UndoRedoManager.Singleton.RegisterCommand(
                        new EditToolSchematicMoverCommand(
                            vm,
                            this._startPoint,
                            point,
                            this.iSelectedVE,
                            this.previousParent,
                            element,
                            this.translateXOnCancel,
                            this.translateYOnCancel,
                            floor));
                }
            }
            else
            {
                // Out of bounds: every VE returns to its snapshot, with no parent change and no
                // undo entry.
                foreach (VEInVDProperties iSelectedVe in this.iSelectedVE)
                {
                    double x = iSelectedVe.TranslateX;
                    double y = iSelectedVe.TranslateY;
                    iSelectedVe.TranslateX = this.translateXOnCancel[iSelectedVe];
                    iSelectedVe.TranslateY = this.translateYOnCancel[iSelectedVe];
                    iSelectedVe.FixBoundingRect(true);
                    this.MoveAllAttachedSpecialVeProperties(
                        vm,
                        (int)(this.translateXOnCancel[iSelectedVe] - x),
                        (int)(this.translateYOnCancel[iSelectedVe] - y),
                        iSelectedVe);

                    vm.Events.SuggestInvalidateForRefresh(floor.AllSelectedVEs.ElementAt(this.iSelectedVE.IndexOf(iSelectedVe)));

                    iSelectedVe.Visible = true;
                    vm.Events.SuggestInvalidateForRefresh(iSelectedVe);
                    vm.RedrawAllConnectionsFor(iSelectedVe);
                }
            }

            // Capture is released and the queue cleared in both outcomes, so the next press starts
            // with an empty list.
            vm.Events.SuggestPointerRelease();
            this.iSelectedVE.Clear();
        }

        /// <summary>
        ///     Checks, whether the given location is overlapping a VisualElement at the ViewModels currently active FloorViewModel.
        /// </summary>
        public bool HitTest(HomeDrawingViewModel vm, Point point)
        {
            FloorViewModel floor = vm.SelectedFloorViewModel;

            // A null FloorModel yields false through ??; otherwise this is the same
            // visible-and-contains test that PointerButtonDown uses to find a candidate.
            return floor.FloorModel?.VectorDrawing.VectorElements.Where(ve => ve.Visible).Any(ve => ve.FixedBoundingRect.Contains(point)) ?? false;
        }

        /// <summary>
        /// Undo command for a drag of several VEs. It stores each VE's final translation at
        /// construction and copies the start translations into its own dictionaries, so later
        /// changes to the tool's list and dictionaries do not alter it. Execute re-applies the
        /// final positions; Rollback restores the previous parent and the start positions.
        /// </summary>
        public class EditToolSchematicMoverCommand : IOperationCommand
        {
            private readonly HomeDrawingViewModel _vm;
            private readonly Point _startPoint;
            /// <summary>
            /// Final translation per VE, read when the command is built, after the drop adjustments
            /// in PointerButtonUp.
            /// </summary>
            private readonly Dictionary<VEInVDProperties, Point> _point;
            private readonly List<VEInVDProperties> _iSelectedVe;
            private readonly IRomObject _previousParent;
            private readonly IRomObject _newParent;
            private readonly Dictionary<VEInVDProperties, double> _translateXOnCancel;
            private readonly Dictionary<VEInVDProperties, double> _translateYOnCancel;
            private FloorViewModel _fvm;
            /// <summary>
            /// Parallel to _iSelectedVe by index; slot i holds the GUID used to find VE i again.
            /// </summary>
            private List<Guid> _guids;

            public EditToolSchematicMoverCommand(
                HomeDrawingViewModel vm,
                Point startPoint,
                Point point,
                List<VEInVDProperties> iSelectedVe,
                IRomObject previousParent,
                IRomObject newParent,
                Dictionary<VEInVDProperties, double> translateXOnCancel,
                Dictionary<VEInVDProperties, double> translateYOnCancel,
                FloorViewModel fvm
                )
            {
                this._vm = vm;
                this._startPoint = startPoint;
                this._point = new Dictionary<VEInVDProperties, Point>();
                foreach (VEInVDProperties ve in iSelectedVe)
                {
                    this._point.Add(ve, new Point(ve.TranslateX, ve.TranslateY));
                }

                this._iSelectedVe = new List<VEInVDProperties>();
                foreach (VEInVDProperties ve in iSelectedVe)
                {
                    this._iSelectedVe.Add(ve);
                }

                this._previousParent = previousParent;
                this._newParent = newParent;

                this._translateXOnCancel = new Dictionary<VEInVDProperties, double>();
                foreach (VEInVDProperties VE in translateXOnCancel.Keys)
                {
                    this._translateXOnCancel[VE] = translateXOnCancel[VE];
                }

                this._translateYOnCancel = new Dictionary<VEInVDProperties, double>();
                foreach (VEInVDProperties VE in translateYOnCancel.Keys)
                {
                    this._translateYOnCancel[VE] = translateYOnCancel[VE];
                }

                this._fvm = fvm;
                this._guids = new List<Guid>();

                foreach (VEInVDProperties ve in iSelectedVe)
                {
                    // Reuses a GUID already mapped to this VE's ID in vm.Objects, or registers a
                    // new one. Execute and Rollback use it to find a VE with the same ID after the
                    // stored object has left AllVectorElements.
                    IEnumerable<Guid> ids = from p in this._vm.Objects where p.Value == ve.ID select p.Key;
                    Guid[] guids = ids as Guid[] ?? ids.ToArray();
                    if (guids.Any())
                    {
                        this._guids.Add(guids.First());
                    }
                    else
                    {
                        Guid guid = Guid.NewGuid();
                        this._vm.Objects[guid] = ve.ID;
                        this._guids.Add(guid);
                    }
                }
            }

            /// <summary>
            /// Redo: switches to the recorded floor, resolves replaced VEs, then moves each VE from
            /// its current translation to the recorded final one and shifts its description
            /// displays by the same delta.
            /// </summary>
            public bool Execute()
            {
                this._vm.SelectedFloorViewModel = this._fvm;
                FloorViewModel floor = this._vm.SelectedFloorViewModel;

                #region rollback

                // Restores element references that are no longer in the drawing. Slot i is looked
                // up through the GUID recorded for it. If any GUID no longer resolves,
                // the command ends early and reports success without moving anything.
                for (int i = 0; i < this._iSelectedVe.Count; i++)
                {
                    VEInVDProperties VE = this._iSelectedVe[i];
                    if (!this._vm.AllVectorElements.Contains(VE))
                    {
                        Guid guid = this._guids[i];
                        {
                            int el = this._vm.Objects[guid];
                            IEnumerable<VEInVDProperties> ids = from p in this._vm.AllVectorElements where p.ID == el select p;
                            VEInVDProperties[] veInVDPropertieses = ids as VEInVDProperties[] ?? ids.ToArray();
                            if (veInVDPropertieses.Any())
                            {
                                this._iSelectedVe[i] = veInVDPropertieses.First();
                            }
                            else
                            {
                                return true;
                            }
                        }
                    }
                }

                #endregion

                foreach (VEInVDProperties iSelectedVe in this._iSelectedVe)
                {
                    if (!this._vm.AllVectorElements.Contains(iSelectedVe))
                    {
                        continue;
                    }

                    // Each VE is selected alone so that floor.SelectedVe refers to it; a VE the
                    // floor will not select is not moved, but release and unselect still run.
                    floor.UnselectAllVe();

                    floor.SelectVe(iSelectedVe, false);

                    if (floor.SelectedVe != null)
                    {
                        //reset the grid
                        this._vm.SelectedFloorViewModel.ClearMobileGridCellMarkers();

                        double currTransX = iSelectedVe.TranslateX;
                        double currTransY = iSelectedVe.TranslateY;
                        iSelectedVe.TranslateX = this._point[iSelectedVe].X;
                        iSelectedVe.TranslateY = this._point[iSelectedVe].Y;
                        iSelectedVe.FixBoundingRect(true);
                        // Deltas are cast to short: a final 1200.6 against a current 1000 gives
                        // 200.
                        this.MoveAllAttachedSpecialVeProperties(
                            this._vm,
                            (short)(this._point[iSelectedVe].X - currTransX),
                            (short)(this._point[iSelectedVe].Y - currTransY),
                            iSelectedVe);

                        this._vm.RedrawAllConnectionsFor(iSelectedVe);

                        floor.SelectedVe.Visible = true;
                        this._vm.Events.SuggestInvalidateForRefresh(floor.SelectedVe);

                        floor.SelectedVe.SelectedVe.Visible = true;
                        this._vm.Events.SuggestInvalidateForRefresh(floor.SelectedVe.SelectedVe);
                    }

                    this._vm.Events.SuggestPointerRelease();

                    floor.UnselectAllVe();
                }

                return true;
            }

            /// <summary>
            /// Undo: resolves replaced VEs as Execute does, ending early with true when a GUID no
            /// longer resolves. Each VE is then given _previousParent as parent and moved back to
            /// its start translation. The one recorded parent is applied to every VE in the list.
            /// </summary>
            public bool Rollback()
            {
                this._vm.SelectedFloorViewModel = this._fvm;
                FloorViewModel floor = this._vm.SelectedFloorViewModel;
                floor.UnselectAllVe();

                for (int i = 0; i < this._iSelectedVe.Count; i++)
                {
                    VEInVDProperties VE = this._iSelectedVe[i];
                    if (!this._vm.AllVectorElements.Contains(VE))
                    {
                        Guid guid = this._guids[i];
                        {
                            int el = this._vm.Objects[guid];
                            IEnumerable<VEInVDProperties> ids = from p in this._vm.AllVectorElements where p.ID == el select p;
                            VEInVDProperties[] veInVDPropertieses = ids as VEInVDProperties[] ?? ids.ToArray();
                            if (veInVDPropertieses.Any())
                            {
                                this._iSelectedVe[i] = veInVDPropertieses.First();
                            }
                            else
                            {
                                return true;
                            }
                        }
                    }
                }

                foreach (VEInVDProperties iSelectedVe in this._iSelectedVe)
                {
                    if (!this._vm.AllVectorElements.Contains(iSelectedVe))
                    {
                        continue;
                    }

                    floor.SelectVe(iSelectedVe, false);

                    if (floor.SelectedVe != null)
                    {
                        IRomObject parent = this._previousParent;
                        int objectId = 0;
                        // An ObjectId of 0 leaves the parent relation unchanged; only the position
                        // is restored.
                        objectId = parent.StandardROMObjectProperties.ObjectId;

                        //reset the grid
                        this._vm.SelectedFloorViewModel.ClearMobileGridCellMarkers();

                        if (objectId != 0)
                        {
                            floor.ParentHomeDrawingViewModel.Correlations.ChangeParentChildRelationShip(floor.SelectedVe.SelectedVe, objectId);
                        }

                        double currTransX = iSelectedVe.TranslateX;
                        double currTransY = iSelectedVe.TranslateY;
                        iSelectedVe.TranslateX = this._translateXOnCancel[iSelectedVe];
                        iSelectedVe.TranslateY = this._translateYOnCancel[iSelectedVe];
                        iSelectedVe.FixBoundingRect(true);
                        this.MoveAllAttachedSpecialVeProperties(
                            this._vm,
                            (short)(this._translateXOnCancel[iSelectedVe] - currTransX),
                            (short)(this._translateYOnCancel[iSelectedVe] - currTransY),
                            iSelectedVe);

                        this._vm.RedrawAllConnectionsFor(iSelectedVe);

                        floor.SelectedVe.Visible = true;
                        this._vm.Events.SuggestInvalidateForRefresh(floor.SelectedVe);

                        floor.SelectedVe.SelectedVe.Visible = true;
                        this._vm.Events.SuggestInvalidateForRefresh(floor.SelectedVe.SelectedVe);
                    }

                    this._vm.Events.SuggestPointerRelease();
                    floor.UnselectAllVe();
                }

                return true;
            }

            /// <summary>
            /// Adds the deltas to each description display's position with plain short assignment,
            /// without the limit handling of the tool's own method, and invalidates every attached
            /// special property.
            /// </summary>
            private void MoveAllAttachedSpecialVeProperties(HomeDrawingViewModel vm, Int16 DiffX, Int16 DiffY, VEInVDProperties iSelectedVe)
            {
                foreach (SpecialVEProperties specialVeProps in iSelectedVe.AllAttachedSpecialVEProperties)
                {
                    if (specialVeProps is VEDescriptionDisplayVEProperties)
                    {
                        specialVeProps.StandardROMObjectProperties.PosX += DiffX;
                        specialVeProps.StandardROMObjectProperties.PosY += DiffY;
                    }
                    vm.Events.SuggestInvalidateForMoved(specialVeProps);
                }
            }
        }

        /// <summary>
        /// Undo command for a single dragged VE. It stores the VE's final translation at
        /// construction, and its start translation and previous parent from the tool; Execute moves
        /// it to the final position, and Rollback restores the parent and the start position.
        /// </summary>
        public class EditToolVEMoverCommand : IOperationCommand
        {
            private readonly HomeDrawingViewModel _vm;
            private readonly Point _startPoint;
            /// <summary>
            /// Final translation, read when the command is built, after PointerButtonUp has
            /// finished adjusting the VE.
            /// </summary>
            private readonly Point _point;
            private VEInVDProperties _iSelectedVe;
            private readonly IRomObject _previousParent;
            private readonly IRomObject _newParent;
            private readonly double _translateXOnCancel;
            private readonly double _translateYOnCancel;
            private FloorViewModel _fvm;
            /// <summary>
            /// GUID mapped to the VE's ID in vm.Objects, used to find a replacement VE with the
            /// same ID.
            /// </summary>
            private Guid _guid;

            public EditToolVEMoverCommand(
                HomeDrawingViewModel vm,
                Point startPoint,
                Point point,
                VEInVDProperties iSelectedVe,
                IRomObject previousParent,
                IRomObject newParent,
                double translateXOnCancel,
                double translateYOnCancel,
                FloorViewModel fvm
                )
            {
                this._vm = vm;
                this._startPoint = startPoint;
                this._point = new Point(iSelectedVe.TranslateX, iSelectedVe.TranslateY);
                this._iSelectedVe = iSelectedVe;
                this._previousParent = previousParent;
                this._newParent = newParent;
                this._translateXOnCancel = translateXOnCancel;
                this._translateYOnCancel = translateYOnCancel;
                this._fvm = fvm;
                // Reuses an existing GUID for this ID or registers a new one, so several commands
                // for the same VE share one mapping.
                IEnumerable<Guid> ids = from p in this._vm.Objects where p.Value == this._iSelectedVe.ID select p.Key;
                Guid[] guids = ids as Guid[] ?? ids.ToArray();
                if (guids.Any())
                {
                    this._guid = guids.First();
                }
                else
                {
                    Guid guid = Guid.NewGuid();
                    this._vm.Objects[guid] = iSelectedVe.ID;
                    this._guid = guid;
                }
            }

            public bool Execute()
            {
                this._vm.SelectedFloorViewModel = this._fvm;
                FloorViewModel floor = this._vm.SelectedFloorViewModel;
                // If the stored reference has left AllVectorElements, a VE with the same ID is
                // looked up through the GUID; when none is found the method returns true with
                // nothing moved.
                if (!this._vm.AllVectorElements.Contains(this._iSelectedVe))
                {
                    int el = this._vm.Objects[this._guid];
                    IEnumerable<VEInVDProperties> ids = from p in this._vm.AllVectorElements where p.ID == el select p;
                    VEInVDProperties[] veInVDPropertieses = ids as VEInVDProperties[] ?? ids.ToArray();
                    if (veInVDPropertieses.Any())
                    {
                        this._iSelectedVe = veInVDPropertieses.First();
                    }
                    else
                    {
                        return true;
                    }
                }

                floor.UnselectAllVe();
                floor.SelectVe(this._iSelectedVe, false);

                if (floor.SelectedVe != null)
                {
                    //reset the grid
                    this._vm.SelectedFloorViewModel.ClearMobileGridCellMarkers();

                    double currTransX = this._iSelectedVe.TranslateX;
                    double currTransY = this._iSelectedVe.TranslateY;
                    this._iSelectedVe.TranslateX = this._point.X;
                    this._iSelectedVe.TranslateY = this._point.Y;
                    this._iSelectedVe.FixBoundingRect(true);
                    // The description displays follow the VE by the same delta, cast to short:
                    // moving from 800 to 950 shifts them by 150.
                    this.MoveAllAttachedSpecialVeProperties(this._vm, (short)(this._point.X - currTransX), (short)(this._point.Y - currTransY));

                    this._vm.RedrawAllConnectionsFor(this._iSelectedVe);

                    floor.SelectedVe.Visible = true;
                    this._vm.Events.SuggestInvalidateForRefresh(floor.SelectedVe);

                    floor.SelectedVe.SelectedVe.Visible = true;
                    this._vm.Events.SuggestInvalidateForRefresh(floor.SelectedVe.SelectedVe);
                }

                this._vm.Events.SuggestPointerRelease();
                floor.UnselectAllVe();
                return true;
            }

            /// <summary>
            /// Reverses Execute: resolves the VE, gives it back the previous parent when that
            /// parent's ObjectId is non-zero, and returns it to the start translation captured by
            /// the tool.
            /// </summary>
            public bool Rollback()
            {
                this._vm.SelectedFloorViewModel = this._fvm;
                FloorViewModel floor = this._vm.SelectedFloorViewModel;
                floor.UnselectAllVe();

                if (!this._vm.AllVectorElements.Contains(this._iSelectedVe))
                {
                    int el = this._vm.Objects[this._guid];
                    IEnumerable<VEInVDProperties> ids = from p in this._vm.AllVectorElements where p.ID == el select p;
                    VEInVDProperties[] veInVDPropertieses = ids as VEInVDProperties[] ?? ids.ToArray();
                    if (veInVDPropertieses.Any())
                    {
                        this._iSelectedVe = veInVDPropertieses.First();
                    }
                    else
                    {
                        return true;
                    }
                }

                floor.SelectVe(this._iSelectedVe, false);

                if (floor.SelectedVe != null)
                {
                    IRomObject parent = this._previousParent;
                    int objectId = 0;
                    // An ObjectId of 0 leaves the parent relation unchanged; the position is still
                    // restored.
                    objectId = parent.StandardROMObjectProperties.ObjectId;

                    //reset the grid
                    this._vm.SelectedFloorViewModel.ClearMobileGridCellMarkers();

                    if (objectId != 0)
                    {
                        floor.ParentHomeDrawingViewModel.Correlations.ChangeParentChildRelationShip(floor.SelectedVe.SelectedVe, objectId);
                    }

                    double currTransX = this._iSelectedVe.TranslateX;
                    double currTransY = this._iSelectedVe.TranslateY;
                    this._iSelectedVe.TranslateX = this._translateXOnCancel;
                    this._iSelectedVe.TranslateY = this._translateYOnCancel;
                    this._iSelectedVe.FixBoundingRect(true);
                    // The delta runs from the current position back to the start: start 1000 and
                    // current 1200 give -200.
                    this.MoveAllAttachedSpecialVeProperties(
                        this._vm,
                        (short)(this._translateXOnCancel - currTransX),
                        (short)(this._translateYOnCancel - currTransY));

                    this._vm.RedrawAllConnectionsFor(this._iSelectedVe);

                    floor.SelectedVe.Visible = true;
                    this._vm.Events.SuggestInvalidateForRefresh(floor.SelectedVe);

                    floor.SelectedVe.SelectedVe.Visible = true;
                    this._vm.Events.SuggestInvalidateForRefresh(floor.SelectedVe.SelectedVe);
                }

                this._vm.Events.SuggestPointerRelease();
                floor.UnselectAllVe();
                return true;
            }

            /// <summary>
            /// Same shift as the nested command above, applied to this command's single VE.
            /// </summary>
            private void MoveAllAttachedSpecialVeProperties(HomeDrawingViewModel vm, Int16 DiffX, Int16 DiffY)
            {
                foreach (SpecialVEProperties specialVeProps in this._iSelectedVe.AllAttachedSpecialVEProperties)
                {
                    if (specialVeProps is VEDescriptionDisplayVEProperties)
                    {
                        specialVeProps.StandardROMObjectProperties.PosX += DiffX;
                        specialVeProps.StandardROMObjectProperties.PosY += DiffY;
                    }

                    vm.Events.SuggestInvalidateForMoved(specialVeProps);
                }
            }
        }
    }
}
