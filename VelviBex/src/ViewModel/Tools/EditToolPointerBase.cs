using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using VelviBex.Command;
using VelviBex.Mediator;
using VelviBex.Model;
using VelviBex.Utils;
using VelviBex.ViewModel.Tools;
using WELLERO.Helpers;
using WELLERO.Model;
using Utils.Extensions;
using Utils.Localisation;
using Path = System.IO.Path;
using ProtocolTypeHelper = WELLERO.Helpers.MemCellHelper;
using System.Reflection;

namespace VelviBex.ViewModel.Tools
{
    /// <summary>
    /// Base editor class for handling mouse pointer operations.
    /// </summary>
    public abstract class EditToolPointerBase : EditTool
    {
        /// <summary>
        /// Used for states and their switching.
        /// </summary>
        private bool? iPointerHandledAndMoving = null;

        /// <summary>
        /// Cursor: Pan possible
        /// </summary>
        private readonly Cursor iPanPossibleCursor;

        /// <summary>
        /// Cursor: Panning
        /// </summary>
        private readonly Cursor iPanningCursor;

        /// <summary>
        /// True if we are panning. False otherwise.
        /// </summary>
        private bool iPanning = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="EditToolPointerBase"/> class.
        /// </summary>
        protected EditToolPointerBase()
        {
            // The cursor is read from a resource embedded in this assembly under this exact name,
            // so renaming or moving the .cur file makes the constructor throw.
            System.IO.Stream panPossibleCursorStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("VelviBex.Resources.Cursors.PanPossibleCursor.cur");
            if (panPossibleCursorStream == null) throw new Exception("InternalException: panPossibleCursorStream cannot be null.");
            iPanPossibleCursor = new Cursor(panPossibleCursorStream);

            System.IO.Stream panningCursorStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("VelviBex.Resources.Cursors.PanningCursor.cur");
            if (panningCursorStream == null) throw new Exception("InternalException: panningCursorStream cannot be null.");
            iPanningCursor = new Cursor(panningCursorStream);
        }

        /// <summary>
        /// You can override this method do implement your own pointer button down operation.
        /// </summary>
        /// <param name="vm">The view model.</param>
        /// <param name="button">The button.</param>
        /// <param name="point">The point.</param>
        /// <returns>True if the event was processed entirely. False otherwise.</returns>
        protected virtual bool ProcessPointerButtonDown(HomeDrawingViewModel vm, PointerButtonsEnum button, Point point)
        {
            // Returning false lets the base class go on to start panning, so a subclass returns
            // true only when it has consumed the press itself.
            return false;
        }

        /// <summary>
        /// You can override this method do implement your own hit test.
        /// </summary>
        /// <param name="vm">The view model.</param>
        /// <param name="point">The point.</param>
        /// <returns>True if device is present.</returns>
        protected virtual bool DoHitTest(HomeDrawingViewModel vm, Point point)
        {
            // Returning false makes ProcessCursor show the pan cursor everywhere, so a subclass
            // reports a hit only where panning is not what the pointer would do.
            return false;
        }

        /// <summary>
        /// You can override this method do implement your own pointer button move operation.
        /// </summary>
        /// <param name="vm">The view model.</param>
        /// <param name="button">The button.</param>
        /// <param name="point">The point.</param>
        protected virtual void ProcessPointerButtonMove(HomeDrawingViewModel vm, PointerButtonsEnum button, Point point)
        {
        }

        /// <summary>
        /// You can override this method do implement your own pointer button up operation.
        /// </summary>
        /// <param name="vm">The view model.</param>
        /// <param name="button">The button.</param>
        /// <param name="point">The point.</param>
        /// <returns>True if the event was processed entirely. False otherwise.</returns>
        protected virtual bool ProcessPointerButtonUp(HomeDrawingViewModel vm, PointerButtonsEnum button, Point point)
        {
            return false;
        }

        /// <summary>
        /// You can override this method do implement your own detection.
        /// </summary>
        /// <param name="fvm"></param>
        /// <param name="point">Point.</param>
        /// <returns>Tooltip text for a given display point. Null if none.</returns>
        protected virtual string GetTooltip(FloorViewModel fvm, Point point)
        {
            return null;
        }

        /// <summary>
        /// You can override this method to implement your own hover cursor
        /// </summary>
        /// <param name="vm"></param>
        /// <param name="point"></param>
        /// <returns>None or Cursor object.</returns>
        protected virtual Cursor GetCursor(HomeDrawingViewModel vm, Point point)
        {
            // An inter-floor connection icon under the pointer takes precedence over any other
            // cursor, because a click on it switches floors.
            MemCellsConnection mcc = SelectInterFloorMemCellsConnectionUnderPoint(vm, point);
            if (mcc != null) return Cursors.Hand;

            // Cursors.None stands for "no opinion" here: ProcessCursor then keeps its own choice
            // and never shows a hidden pointer.
            return Cursors.None;
        }

        #region implemented abstract members of EditTool

        /// <summary>
        /// Handle pointer button down.
        /// </summary>
        /// <param name="vm">The view model.</param>
        /// <param name="button">The button.</param>
        /// <param name="point">The point.</param>
        public override void PointerButtonDown(HomeDrawingViewModel vm, PointerButtonsEnum button, Point point)
        {
            // The display point is only used for pan deltas; the raw point is what gets handed to
            // the hit tests and subclass hooks.
            Point displayPoint = vm.DTP.TransformByRealScale(point);

            LastDisplayPoint = displayPoint;
            // False marks "pressed but not yet moved", and the first move turns it into true.
            // PointerButtonUp treats a press that never moved as a click, which is what floor-link
            // navigation needs.
            iPointerHandledAndMoving = false;
            iPanning = false;

            // The auxiliary button never pans and never reaches the subclass hook; on release it
            // opens the context menu instead.
            if (button == PointerButtonsEnum.Auxiliary)
            {
                //Nothing to do...
            }
            else
            {
                // When a subclass consumes the press, panning and pointer capture are skipped so
                // that the press can be handled as a click.
                if (ProcessPointerButtonDown(vm, button, point)) return;

                iPanning = true;
                vm.Events.SuggestCursorChange(iPanningCursor);
                vm.Events.SuggestPointerCapture();
            }
        }

        /// <summary>
        /// Pointer move processing (including mouse move).
        /// </summary>
        /// <param name="vm">The view model.</param>
        /// <param name="button">The button that is currently pushed (moving primary, secondary, etc...).</param>
        /// <param name="point">The point.</param>
        public override void PointerMove(HomeDrawingViewModel vm, PointerButtonsEnum button, Point point)
        {
            Point displayPoint = vm.DTP.TransformByRealScale(point);

            //Without this check we would get false problems when moving the panel.
            if (iPointerHandledAndMoving == false)
            {
                iPointerHandledAndMoving = true;
            }

            // The deltas are kept on the instance for subclasses. For example, moving from x=100
            // to x=112 gives LastDisplayDiffX = 12.
            LastDisplayDiffX = displayPoint.X - LastDisplayPoint.X;
            LastDisplayDiffY = displayPoint.Y - LastDisplayPoint.Y;
            LastDisplayPoint = displayPoint;

            // While panning, no hover processing runs, so the cursor, tooltip and context help
            // stay frozen until the button is released.
            if (iPanning)
            {
                vm.Events.SuggestPanByVector(new Vector(LastDisplayDiffX, LastDisplayDiffY));
            }
            else
            {
                if (button == PointerButtonsEnum.Auxiliary) return;

                //Process cursor
                ProcessCursor(vm, point);

                //Check if we need to provide tooltip
                CheckForTooltip(vm, button, point);

                //Check if we need to provide context help
                CheckForContextHelp(vm, button, point);

                //Process button pointer movement...
                ProcessPointerButtonMove(vm, button, point);
            }
        }

        /// <summary>
        /// Handle pointer button up.
        /// </summary>
        /// <param name="vm">The view model.</param>
        /// <param name="button">The button.</param>
        /// <param name="point">The point.</param>
        public override void PointerButtonUp(HomeDrawingViewModel vm, PointerButtonsEnum button, Point point)
        {
            vm.Events.SuggestPointerRelease();

            //Process cursor. Needed because it has internal code execution...
            ProcessCursor(vm, point);

            iPanning = false;

            // A floor link is followed only on a press and release with no movement in between and
            // with nothing being moved. Anything else falls through to the subclass and then to
            // the context menu.
            if (!movingElement && iPointerHandledAndMoving != true && ProcessClickOnMemCellsConnectionToDifferentFloor(vm, point))
            {
                //Nothing more to do...
                movingElement = false;
            }
            else
            {
                // Null means "no press in progress" until the next button down; PointerMove leaves
                // a null value as it is.
                iPointerHandledAndMoving = null;

                if (ProcessPointerButtonUp(vm, button, point) == true)
                {
                    movingElement = false;
                }
                else
                {
                    movingElement = false;

                    // The context menu opens only when the subclass did not consume the release.
                    if (button == PointerButtonsEnum.Auxiliary) vm.DoContextMenu(point);
                }
            }
        }

        /// <summary>
        /// You may handle the keys here.
        /// </summary>
        /// <param name="vm"></param>
        /// <param name="key"></param>
        /// <param name="pointerPosition"></param>
        public override void KeyDown(HomeDrawingViewModel vm, Key key, Point pointerPosition)
        {
            
        }

        #endregion

        /// <summary>
        /// Last display point.
        /// </summary>
        protected Point LastDisplayPoint { get; set; }

        /// <summary>
        /// Diff X between display point positions.
        /// </summary>
        protected double LastDisplayDiffX { get; set; }

        /// <summary>
        /// Diff Y between display point positions
        /// </summary>
        protected double LastDisplayDiffY { get; set; }
        #region Process cursor

        /// <summary>
        /// Process cursor
        /// </summary>
        /// <param name="vm"></param>
        /// <param name="point"></param>
        private void ProcessCursor(HomeDrawingViewModel vm, Point point)
        {
            //Process VisualElement cursor. 
            //We first perform default actions
            Cursor cursor = Cursors.Arrow;

            //Check: if we have a visual element under the point (different from the temporary moved below the pointer).
            bool visualElementFound = DoHitTest(vm, point);
            // Empty space means the plan can be panned, so the pan cursor replaces the default
            // arrow.
            if (!visualElementFound)
            {
                cursor = iPanPossibleCursor;
            }

            // A cursor supplied by a subclass wins over both the arrow and the pan cursor.
            Cursor processedCursor = GetCursor(vm, point);
            if (processedCursor != Cursors.None) cursor = processedCursor;

            vm.Events.SuggestCursorChange(cursor);
        }
        #endregion

        #region MemCellsConnections handling
        /// <summary>
        /// Process click on MemCellsConnection
        /// </summary>
        /// <param name="vm"></param>
        /// <param name="point"></param>
        private bool ProcessClickOnMemCellsConnectionToDifferentFloor(HomeDrawingViewModel vm, Point point)
        {
            //Look for inter-floor MemCellsConnection item that contains the point...
            MemCellsConnection mcc = SelectInterFloorMemCellsConnectionUnderPoint(vm, point);
            if (mcc != null)
            {
                //Stop everything
                vm.Events.SuggestPointerRelease();
                vm.Events.SuggestStopHintOnVisuals();
                vm.Events.SuggestCursorChange(Cursors.Arrow);

                //Check how many other similar connections we have...
                //We count similar connections, to produce multi-command or single command.

                VEInVDProperties sVEInVE = (VEInVDProperties)vm.Correlations.IdsToReferences[mcc.SourceId];
                VSEInVEProperties sVSEInVE = sVEInVE.VE.GetVSEByName(mcc.SourceVSEName);

                // A memory-cell input can be fed from several floors through the same source cell.
                // Those connections are collected so the user can choose which one to follow.
                if (sVSEInVE.Type == WELLERO.VectorSubElements.VectorSubElementType.MemCellInput)
                {
                    List<MemCellsConnection> connectionList = new List<MemCellsConnection>();
                    ConnectionDescriptor cd = vm.Correlations.Connections[mcc.SourceId];
                    foreach (MemCellsConnection outputToInputConnection in cd.OutputToInputConnections)
                    {
                        // Connections on the same floor are left out; only those that actually
                        // lead to another floor are offered.
                        if (outputToInputConnection.SourceMemCellId == mcc.SourceMemCellId && outputToInputConnection.SourceFloorId != outputToInputConnection.TargetFloorId)
                        {
                            connectionList.Add(outputToInputConnection);
                        }
                    }

                    // A single destination is followed directly, while several are offered through
                    // a context menu.
                    if (connectionList.Count == 1)
                    {
                        FloorViewModel fvm = GetTargetFloor(vm, point, mcc);
                        if (fvm != null) vm.SelectedFloorViewModel = fvm;
                    }
                    else if (connectionList.Count > 1)
                    {
                        IDictionary<ContextMenuCommandType, IList<ViewModelBase>> commands = PrepareCommands(vm, connectionList, point);
                        vm.DoContextMenu(commands);
                    }
                    else
                    {
                        // An input that was hit should always appear in its own list, so reaching
                        // an empty list here means the correlations are inconsistent.
                        throw new Exception("InternalException: EditToolPointer.Error 1");
                    }
                }
                else
                {
                    FloorViewModel fvm = GetTargetFloor(vm, point, mcc);
                    if (fvm != null) vm.SelectedFloorViewModel = fvm;
                }
            }
            else
            {
                return false;
            }

            //Handled...
            return true;
        }

        /// <summary>
        /// Select MemCellsConnection under point.
        /// </summary>
        /// <param name="vm">ViewModel.</param>
        /// <param name="point">Point.</param>
        /// <returns>Found MemCellsConnection. Null if none.</returns>
        private MemCellsConnection SelectInterFloorMemCellsConnectionUnderPoint(HomeDrawingViewModel vm, Point point)
        {
            //Iterate through all connections in a given floor
            foreach (ConnectionDescriptor cd in vm.Correlations.Connections.Values)
            {
                // Either direction list may be null for a descriptor, so both are checked. The
                // first hit wins, in dictionary order.
                if (cd.InputToOutputConnections != null)
                {
                    //Selection 
                    MemCellsConnection found = SelectInterFloorMemCellsConnectionUnderPointHelper(vm, cd.InputToOutputConnections, point);
                    if (found != null) return found;
                }

                if (cd.OutputToInputConnections != null)
                {
                    //Selection 
                    MemCellsConnection found = SelectInterFloorMemCellsConnectionUnderPointHelper(vm, cd.OutputToInputConnections, point);
                    if (found != null) return found;
                }
            }

            return null;
        }

        /// <summary>
        /// Selection helper.
        /// </summary>
        /// <param name="memCellConnectionList">A list of MemCellsConnections.</param>
        /// <param name="point">Point.</param>
        /// <param name="vm">ViewModel.</param>
        /// <returns>Found MemCellsConnection. Null if none.</returns>
        private MemCellsConnection SelectInterFloorMemCellsConnectionUnderPointHelper(HomeDrawingViewModel vm, IEnumerable<MemCellsConnection> memCellConnectionList, Point point)
        {
            //Detection by point hit test...
            foreach (MemCellsConnection memCellsConnection in memCellConnectionList)
            {
                if (!memCellsConnection.Visible) continue;
                // Only connections that leave the floor currently displayed can be clicked, and
                // only through their source steps icon.
                if (memCellsConnection.SourceFloorId == memCellsConnection.TargetFloorId) continue;
                if (memCellsConnection.SourceFloorId != vm.SelectedFloorViewModel.FloorModel.StandardROMObjectProperties.ObjectId) continue;

                if (memCellsConnection.SourceStepsIconRect.Contains(point))
                {
                    return memCellsConnection;
                }
            }

            return null;
        }
        #endregion

        #region Contextual menu preparation for MemCellsConnections

        /// <summary>
        /// Carries everything ExecuteCommand needs, because the relay command receives only this
        /// object as its parameter.
        /// </summary>
        internal class GoToFloorMemCellsConnectionViewModel : ViewModelBase
        {
            public CommandViewModel Command { get; set; }
            public MemCellsConnection MemCellsConnection { get; set; }
            public HomeDrawingViewModel HomeDrawingViewModel { get; set; }
            public Point Point { get; set; }

        }
        /// <summary>
        /// Prepares commands for the context menu that it displays when there are several MCC-s
        /// that can lead to the same output.
        /// </summary>
        private IDictionary<ContextMenuCommandType, IList<ViewModelBase>> PrepareCommands(HomeDrawingViewModel vm, List<MemCellsConnection> outputToInputs, Point point)
        {
            Dictionary<ContextMenuCommandType, IList<ViewModelBase>> commands = new Dictionary<ContextMenuCommandType, IList<ViewModelBase>>();

            List<ViewModelBase> goToCommands = new List<ViewModelBase>();
            commands.Add(ContextMenuCommandType.GoToFloorMemCellsConnection, goToCommands);

            //Sort commands by floor id
            outputToInputs.Sort((a, b) => a.SourceFloorId.CompareTo(b.SourceFloorId));

            foreach (FloorViewModel fvm in vm.Floors)
            {
                foreach (MemCellsConnection mcc in outputToInputs)
                {
                    if (fvm.Id == mcc.TargetFloorId)
                    {
                        RelayCommand<ViewModelBase> rcFloor = new RelayCommand<ViewModelBase>(ExecuteCommand);

                        VEInVDProperties tVeIVP = (VEInVDProperties)vm.Correlations.IdsToReferences[mcc.TargetId];
                        // An element without a name shows only the floor name; otherwise the entry
                        // reads as "Floor -> 'Name'".
                        string tVEPhrase = tVeIVP.VE.VectorElementName.IsNullOrEmpty() ? "" : tVeIVP.VE.VectorElementName.Phrase;

                        string commandDisplay = fvm.DisplayName;
                        if (!"".Equals(tVEPhrase)) commandDisplay += " -> '" + tVEPhrase + "'";

                        CommandViewModel ccm = new CommandViewModel(commandDisplay, rcFloor);

                        GoToFloorMemCellsConnectionViewModel gtfmcc = new GoToFloorMemCellsConnectionViewModel()
                        {
                            Command = ccm,
                            HomeDrawingViewModel = vm,
                            MemCellsConnection = mcc,
                            Point = point
                        };

                        goToCommands.Add(gtfmcc);
                    }
                }
            }

            return commands;
        }

        /// <summary>
        /// Executes command of Context Menu when there are several MemCellsConnections connected
        /// to the selected object that can "point" to the same output.
        /// </summary>
        /// <param name="param">Parameter.</param>
        private void ExecuteCommand(ViewModelBase param)
        {
            GoToFloorMemCellsConnectionViewModel gtfmvm = (GoToFloorMemCellsConnectionViewModel)param;
            FloorViewModel fvm = GetTargetFloor(gtfmvm.HomeDrawingViewModel, gtfmvm.MemCellsConnection.SourceStepsIconRect.GetCenterPoint(), gtfmvm.MemCellsConnection);
            if (fvm != null) gtfmvm.HomeDrawingViewModel.SelectedFloorViewModel = fvm;
        }
        #endregion

        #region Common

        /// <summary>
        /// Determines target floor for certain MemCellsConnection.
        /// </summary>
        /// <param name="vm">The view model.</param>
        /// <param name="point">The point.</param>
        /// <param name="mcc">MemCellsConnection which target floor has to be determined.</param>
        private FloorViewModel GetTargetFloor(HomeDrawingViewModel vm, Point point, MemCellsConnection mcc)
        {
            // A floor is returned only when the connection starts on the current floor and the
            // point lies on its source icon; otherwise the result is null and the floor stays
            // unchanged.
            if (mcc.SourceFloorId == vm.SelectedFloorViewModel.Id)
            {
                if (mcc.SourceStepsIconRect.Contains(point))
                {
                    //We are on the source MemCellsConnection on the current floor displayed,
                    //find the target floor and mark target MemCellsConnection.

                    //Find target floor...
                    foreach (FloorViewModel fvm in vm.Floors)
                    {
                        if (fvm.Id == mcc.TargetFloorId)
                        {
                            // The pointer is moved onto the target icon so that the user lands on
                            // the matching end of the connection on the new floor.
                            vm.Events.SuggestCursorSnap(vm.DTP.TransformByRealScale(mcc.TargetStepsIconRect.GetCenterPoint()));
                            return fvm;
                        }
                    }
                }
            }

            return null;
        }

        #endregion

        #region Tooltip

        /// <summary>
        /// Check if we need to display a tooltip.
        /// </summary>
        /// <param name="vm">The view model.</param>
        /// <param name="button">The button.</param>
        /// <param name="point">The point.</param>
        private void CheckForTooltip(HomeDrawingViewModel vm, PointerButtonsEnum button, Point point)
        {
            string tooltip = null;

            //Process VectorElement tooltips -- only if no any button is pushed. If pointer is moving, we don't want any tooltips.
            FloorViewModel fvm = vm.SelectedFloorViewModel;
            // Tooltips appear only while no button is held. Firing null on every other move clears
            // any tooltip still shown.
            if (button == PointerButtonsEnum.None)
            {
                //Go for VectorEelements...
                tooltip = GetTooltip(fvm, point);
            }

            //Fire
            vm.Events.FireVETooltipSuggested(tooltip);
        }

        #endregion

        #region Context help

        /// <summary>
        /// Check if we need to display context help.
        /// </summary>
        /// <param name="vm">The view model.</param>
        /// <param name="button">The button.</param>
        /// <param name="point">The point.</param>
        private void CheckForContextHelp(HomeDrawingViewModel vm, PointerButtonsEnum button, Point point)
        {
            // Context help is likewise offered only while hovering, and only when a floor model is
            // loaded.
            if (button != PointerButtonsEnum.None || vm.SelectedFloorViewModel.FloorModel == null) return;

            FloorViewModel fvm = vm.SelectedFloorViewModel;
            WELLERO.Model.VDProperties vdp = fvm.FloorModel.VectorDrawing;
            foreach (VEInVDProperties veInVD in vdp.VectorElements)
            {
                // Only the first visible element under the pointer sends help.
                if (!veInVD.Visible || !veInVD.FixedBoundingRect.Contains(point)) continue;

                string category = ProtocolTypeHelper.GetProtocolValue(veInVD.VE.Protocol).ToString();
                string veType = veInVD.VE.Class.ToString();


                // The help page path is built as Category/Category.Type/Type.html below the
                // library resources root.
                Mediator.Mediator.ContextHelpContentSend(HEL.LibraryDirectories.LibraryResourcesRootDir, Path.Combine(category, Path.Combine(category + "." + veType, veType + ".html")));
                break;
            }
        }
        #endregion
    }
}
