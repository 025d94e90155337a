/*
 * Lets the user drag a line between an input and an output point of two drawn elements, and turns
 * a valid drop into a memory-cell connection with an undo entry. PointerButtonDown hit-tests the
 * pressed point, records the source end in the iConnecting fields, highlights compatible targets
 * and adds a ConnectionCreationLine preview. Pressing an input that is already connected instead
 * detaches that connection and restarts the drag from its output end. PointerMove stretches the
 * preview while the main button is held, and otherwise shows hover hints. PointerButtonUp always
 * tears the preview down, then connects only if a drag was started and the pair passes CanConnect;
 * FloorChanged rebuilds the preview and hints while a drag crosses floors.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using VelviBex.Model;
using VelviBex.Utils;
using WELLERO.Model;
using WELLERO.VectorSubElements;
using WELLERO.Visuals.DisplayOnly;
using log4net;
using Utils.Extensions;

namespace VelviBex.ViewModel.Tools
{
    /// <summary>
    /// Used to create connections between memory cells
    /// </summary>
    public class EditToolConnector : EditToolObject
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Named logger that traces connection creation and reconnection with the ids, memory cells
        /// and names of both ends.
        /// </summary>
        private static readonly ILog AppFlowLog = LogManager.GetLogger("CurrentAppFlowLog");
        /// <summary>
        /// Owning pointer tool; its selection is cleared before each drag begins.
        /// </summary>
        private readonly EditToolPointer iParentToolPointer;

        /// <summary>
        /// True from a press that started a drag on a connector point until the next button
        /// release; PointerButtonUp returns early when it is false.
        /// </summary>
        private bool iConnecting;
        /// <summary>
        /// The iConnectingSource fields hold a snapshot of the drag's source end taken at press
        /// time, or of the output end when reconnecting, and are passed unchanged to
        /// EstablishConnection on release.
        /// </summary>
        private int iConnectingSourceId;
        private int iConnectingSourceMemCellId;
        private String iConnectingSourceName;
        private VectorSubElementType iConnectingSourceType;
        /// <summary>
        /// Preview line currently shown, or null when no drag is in progress; each new one deletes
        /// the previous one's visual before replacing it.
        /// </summary>
        private ConnectionCreationLine iConnectionCreationLine;
        /// <summary>
        /// Number of the floor the source end sits on; FloorChanged compares it with the floor
        /// being shown to pick the preview's start point.
        /// </summary>
        private int iConnectionSourceFloorNumber;

        //Mouse position, when down
        private Point iConnectionStartPoint;

        /// <summary>
        /// Set when the drag began by detaching an existing input connection, so a drop on no valid
        /// target reports a deleted connection instead of an error.
        /// </summary>
        private bool iReconnecting;
        /// <summary>
        /// Hit-test result of the last press; ReconnectOutput replaces it with the output end, and
        /// FloorChanged reuses it to recompute hints.
        /// </summary>
        private VDProperties.SelectorHelper iSourceSelectorHelper;

        /// <summary>
        /// Initialize a new instance of EditToolConnector class.
        /// </summary>
        /// <param name="parentToolPointer"></param>
        public EditToolConnector(EditToolPointer parentToolPointer)
        {
            iParentToolPointer = parentToolPointer;
        }

        /// <summary>
        /// Collects, per visual id, the names of the visible points that could end a connection
        /// from the given source point, and hands that map to the view for highlighting. Only
        /// points on other visible elements of the currently shown floor are considered.
        /// </summary>
        private void SuggestHintsOnAvailableTargets(HomeDrawingViewModel vm, VDProperties.SelectorHelper selected)
        {
            HomeDrawingViewModel.EventBroker.SuggestedStartHintOnVisualsEventArgs ea = new HomeDrawingViewModel.EventBroker.SuggestedStartHintOnVisualsEventArgs
            {
                Visuals = new Dictionary<int, List<String>>()
            };

            VDProperties vd = vm.SelectedFloorViewModel.FloorModel.VectorDrawing;

            foreach (VEInVDProperties veInVD in vd.VectorElements)
            {
                if (!veInVD.Visible) continue;
                // Points of the source's own element are never suggested.
                if (veInVD == selected.VE) continue;

                foreach (VSEInVEProperties vseInVE in veInVD.VE.VectorSubElements)
                {
                    // Whether a sub-element is visible depends on the element's current preset.
                    if (!vseInVE.ActualIsVisible(veInVD.VE.GetCurrentPreset())) continue;

                    // The target type mirrors the source type: input pairs with output, meteo
                    // input with meteo output. For example, a source OutputPoint suggests only
                    // InputPoints.
                    switch (selected.VSE.Type)
                    {
                        case VectorSubElementType.InputPoint:
                            if (vseInVE.Type == VectorSubElementType.OutputPoint)
                                AddVSENameToStartHintOnVisuals(ea, veInVD, vseInVE);
                            break;

                        case VectorSubElementType.OutputPoint:
                            if (vseInVE.Type == VectorSubElementType.InputPoint)
                            {
                                bool availableTarget = true;
                                // An input that already holds a connection is not offered. An
                                // entry in that element's InputToOutputConnections whose
                                // SourceVSEName equals the input's name marks it as taken.
                                if (vm.Correlations.Connections.ContainsKey(veInVD.StandardROMObjectProperties.ObjectId))
                                {
                                    List<MemCellsConnection> targetConnections = vm.Correlations.Connections[veInVD.StandardROMObjectProperties.ObjectId].InputToOutputConnections;
                                    foreach (MemCellsConnection connection in targetConnections)
                                        if (connection.SourceVSEName.Equals(vseInVE.Name))
                                            availableTarget = false;
                                }
                                if (availableTarget)
                                    AddVSENameToStartHintOnVisuals(ea, veInVD, vseInVE);
                            }
                            break;

                        case VectorSubElementType.MeteoInputPoint:
                            if (vseInVE.Type == VectorSubElementType.MeteoOutputPoint)
                                AddVSENameToStartHintOnVisuals(ea, veInVD, vseInVE);
                            break;

                        case VectorSubElementType.MeteoOutputPoint:
                            if (vseInVE.Type == VectorSubElementType.MeteoInputPoint)
                                AddVSENameToStartHintOnVisuals(ea, veInVD, vseInVE);
                            break;

                        // Sources come only from the four types that PointerButtonDown accepts;
                        // any other type throws once a visible candidate point is reached.
                        default:
                            throw new ArgumentOutOfRangeException("Something went very wrong...");
                    }
                }
            }

            vm.Events.SuggestStartHintOnVisuals(ea);
        }

        /// <summary>
        /// Adds the point name under its element's visual id, creating the list on the first name
        /// for that id; duplicate names are not filtered.
        /// </summary>
        private void AddVSENameToStartHintOnVisuals(HomeDrawingViewModel.EventBroker.SuggestedStartHintOnVisualsEventArgs ea, VEInVDProperties ve,
            VSEInVEProperties vse)
        {
            if (!ea.Visuals.ContainsKey(ve.VisualRepresentationId))
                ea.Visuals[ve.VisualRepresentationId] = new List<string>();
            List<String> vseNames = ea.Visuals[ve.VisualRepresentationId];
            vseNames.Add(vse.Name);
        }

        /// <summary>
        /// Handles a press on an input or meteo input that already has a connection: removes that
        /// connection, turns the press into a drag from the connection's output end and returns
        /// true. It returns false for other point types or an unconnected input, so the caller
        /// starts a fresh drag.
        /// </summary>
        private bool ReconnectOutput(HomeDrawingViewModel vm, VDProperties.SelectorHelper selected, Point point)
        {
            if (selected.VSE.Type != VectorSubElementType.InputPoint && selected.VSE.Type != VectorSubElementType.MeteoInputPoint)
                return false;
            int selectedObjId = selected.VE.StandardROMObjectProperties.ObjectId;
            String selectedVSEName = selected.VSE.Name;
            MemCellsConnection connectionForReconnecting = vm.Correlations.GetInputMemCellsConnectionFor(selectedObjId, selectedVSEName);
            if (connectionForReconnecting == null) return false;

            iConnecting = true;

            iReconnecting = true;
            // In a stored input connection the Target fields describe the output side, which
            // becomes the new drag source.
            iConnectingSourceName = connectionForReconnecting.TargetVSEName;
            iConnectingSourceId = connectionForReconnecting.TargetId;
            // The source type is the counterpart of the pressed input: InputPoint gives
            // OutputPoint, and MeteoInputPoint gives MeteoOutputPoint.
            iConnectingSourceType = iSourceSelectorHelper.VSE.Type == VectorSubElementType.InputPoint ? VectorSubElementType.OutputPoint : VectorSubElementType.MeteoOutputPoint;
            iConnectingSourceMemCellId = connectionForReconnecting.TargetMemCellId;
            iConnectionSourceFloorNumber = vm.SelectedFloorViewModel.FloorViewModelNumber;
            IsInUse = true;

            AppFlowLog.Debug(
                "Reconnecting. SourceId = " + connectionForReconnecting.SourceId + "; TargetId = " + connectionForReconnecting.TargetId +
                "; SourceMemCellId = " + connectionForReconnecting.SourceMemCellId + "; TargetMemCellId = " + connectionForReconnecting.TargetMemCellId +
                "; SourceName = " + connectionForReconnecting.SourceVSEName + "; TargetName = " + connectionForReconnecting.TargetVSEName);

            // The connection's visual and its model entry are both removed before the drag
            // restarts, so releasing over nothing leaves the connection deleted.
            vm.Events.SuggestInvalidateForDeleted(connectionForReconnecting);
            vm.Correlations.RemoveInputConnection(selectedObjId, selectedVSEName, vm, true);

            // Resolves the output end through the id-to-reference map and rebuilds the selector
            // helper from it, so hints are computed with the output as the source.
            VEInVDProperties veOnOtherSide = (VEInVDProperties)vm.Correlations.IdsToReferences[iConnectingSourceId];
            VSEInVEProperties vseOnOtherSide = veOnOtherSide.VE.GetVSEByName(iConnectingSourceName);
            iSourceSelectorHelper = new VDProperties.SelectorHelper { VE = veOnOtherSide, VSE = vseOnOtherSide };
            SuggestHintsOnAvailableTargets(vm, iSourceSelectorHelper);
            // Unlike a fresh drag, this preview starts at the centre of the output's bounding rect
            // rather than at the pressed point.
            iConnectionStartPoint = vseOnOtherSide.FixedBoundingRect.GetCenterPoint();

            Point calcIConnectionStartPoint = iConnectionStartPoint;
            // When the two ends are on different floors, the preview starts at the cross-floor
            // point. The source floor number is then taken from the floor whose object id matches
            // the connection's TargetFloorId.
            if (connectionForReconnecting.SourceFloorId != connectionForReconnecting.TargetFloorId)
            {
                calcIConnectionStartPoint = GetStartingPointOfConnLineToDifferentFloor();
                foreach (FloorViewModel fvm in vm.Floors)
                {
                    if (fvm.FloorModel.StandardROMObjectProperties.ObjectId == connectionForReconnecting.TargetFloorId)
                    {
                        iConnectionSourceFloorNumber = fvm.FloorViewModelNumber;
                        break;
                    }
                }
            }

            // Any leftover preview is removed first; an exception while removing it is ignored.
            if (iConnectionCreationLine != null)
            {
                try { vm.Events.SuggestInvalidateForDeleted(iConnectionCreationLine); }
                catch {}
            }

            // The end point is set to the press position at once, so the line appears already
            // stretched to the pressed input.
            iConnectionCreationLine = new ConnectionCreationLine(vm, calcIConnectionStartPoint) {EndPoint = point};
            vm.Events.SuggestInvalidateForAdded(iConnectionCreationLine);
            return true;
        }

        private Point GetStartingPointOfConnLineToDifferentFloor()
        {
            return new Point(0, 0);
        }

        /// <summary>
        /// Something pressed down and is in use
        /// </summary>
        /// <param name="vm"></param>
        /// <param name="button"></param>
        /// <param name="point"></param>
        public override void PointerButtonDown(HomeDrawingViewModel vm, PointerButtonsEnum button, Point point)
        {
            // Only a press on a sub-element of the currently shown floor can start a drag; a miss
            // does nothing.
            iSourceSelectorHelper = vm.SelectedFloorViewModel.FloorModel.VectorDrawing.SelectVisualUnderPoint(point);
            if (iSourceSelectorHelper != null)
            {
                // Meteo points count as connectors only outside compatibility mode.
                if (iSourceSelectorHelper.VSE.Type == VectorSubElementType.OutputPoint ||
                    iSourceSelectorHelper.VSE.Type == VectorSubElementType.InputPoint
                    ||
                    (!Consts.CompatibilityMode && (iSourceSelectorHelper.VSE.Type == VectorSubElementType.MeteoInputPoint ||
                     iSourceSelectorHelper.VSE.Type == VectorSubElementType.MeteoOutputPoint))
                    )
                {
                    iParentToolPointer.UnselectAll(vm);
                    // Pointer capture keeps move and up events coming to this tool during the
                    // drag; PointerButtonUp releases it.
                    vm.Events.SuggestPointerCapture();
                    // Every connector must be bound to a memory cell; otherwise the press fails
                    // with an exception.
                    if (!iSourceSelectorHelper.VSE.MemCellId.HasValue)
                        throw new Exception(EditToolConnector_Res.Exception_MemoryCellIsNotBoundForThisVSE);

                    // Reconnection is tried first; only when it does not apply does the pressed
                    // point itself become the source.
                    if (!ReconnectOutput(vm, iSourceSelectorHelper, point))
                    {
                        iConnecting = true;

                        iReconnecting = false;
                        iConnectingSourceName = iSourceSelectorHelper.VSE.Name;
                        iConnectingSourceId = iSourceSelectorHelper.VE.StandardROMObjectProperties.ObjectId;
                        iConnectingSourceType = iSourceSelectorHelper.VSE.Type;
                        iConnectingSourceMemCellId = iSourceSelectorHelper.VSE.MemCellId.Value;

                        // An input used as a source must sit on a 2-byte memory cell; the same
                        // check is made on an input target in PointerButtonUp.
                        if (iConnectingSourceType == VectorSubElementType.InputPoint)
                            if (iSourceSelectorHelper.VE.VE.ROMCells[iSourceSelectorHelper.VSE.MemCellId.Value].CellSize != MEMCellSize.ByteSize)
                                throw new Exception(EditToolConnector_Res.Exception_MemoryCellHasToSize2Bajts);

                        iConnectionSourceFloorNumber = vm.SelectedFloorViewModel.FloorViewModelNumber;
                        // A fresh preview starts at the press position, and its end equals its
                        // start until the first move.
                        iConnectionStartPoint = point;
                        IsInUse = true;

                        SuggestHintsOnAvailableTargets(vm, iSourceSelectorHelper);

                        if (iConnectionCreationLine != null)
                        {
                            //Try to clear it from visuals
                            try { vm.Events.SuggestInvalidateForDeleted(iConnectionCreationLine); }
                            catch {}
                        }

                        iConnectionCreationLine = new ConnectionCreationLine(vm, iConnectionStartPoint);
                        vm.Events.SuggestInvalidateForAdded(iConnectionCreationLine);
                    }


                    // The cursor is hidden during the drag. The three hints are sent with zero
                    // duration, the same value PointerMove sends when the pointer is off a
                    // connector.
                    vm.Events.SuggestCursorChange(Cursors.None);
                    Mediator.Mediator.NotificationMessageSend(NotificationMessages.Hints.OnInput(TimeSpan.Zero));
                    Mediator.Mediator.NotificationMessageSend(NotificationMessages.Hints.OnInputConnectedReadyToDelete(TimeSpan.Zero));
                    Mediator.Mediator.NotificationMessageSend(NotificationMessages.Hints.OnOutput(TimeSpan.Zero));
                }
            }
        }

        /// <summary>
        /// The pointer was moved while a button was in use
        /// </summary>
        /// <param name="vm"></param>
        /// <param name="button"></param>
        /// <param name="point"></param>
        public override void PointerMove(HomeDrawingViewModel vm, PointerButtonsEnum button, Point point)
        {
            // With no button held, only hovering is handled. Output and input hints are switched
            // on with TimeSpan.MaxValue and off with TimeSpan.Zero; meteo points get no hover
            // hint.
            if (button == PointerButtonsEnum.None)
            {
                bool isOutputHitTest = false;
                bool isInputHitTest = false;
                VDProperties.SelectorHelper sel = vm.SelectedFloorViewModel.FloorModel.VectorDrawing.SelectVisualUnderPoint(point);
                if (sel != null)
                {
                    if (sel.VSE.Type == VectorSubElementType.InputPoint) isInputHitTest = true;
                    if (sel.VSE.Type == VectorSubElementType.OutputPoint) isOutputHitTest = true;
                }

                if (isOutputHitTest)
                    Mediator.Mediator.NotificationMessageSend(NotificationMessages.Hints.OnOutput(TimeSpan.MaxValue));
                else
                    Mediator.Mediator.NotificationMessageSend(NotificationMessages.Hints.OnOutput(TimeSpan.Zero));

                if (isInputHitTest)
                {
                    // A hovered input that already has a connection gets the ready-to-delete hint
                    // instead of the plain input hint, since pressing it would detach that
                    // connection.
                    if (vm.Correlations.GetInputMemCellsConnectionFor(sel.VE.StandardROMObjectProperties.ObjectId, sel.VSE.Name) != null)
                        Mediator.Mediator.NotificationMessageSend(NotificationMessages.Hints.OnInputConnectedReadyToDelete(TimeSpan.MaxValue));
                    else
                        Mediator.Mediator.NotificationMessageSend(NotificationMessages.Hints.OnInput(TimeSpan.MaxValue));
                }
                else
                {
                    Mediator.Mediator.NotificationMessageSend(NotificationMessages.Hints.OnInput(TimeSpan.Zero));
                    Mediator.Mediator.NotificationMessageSend(NotificationMessages.Hints.OnInputConnectedReadyToDelete(TimeSpan.Zero));
                }
            }
            else if (button == PointerButtonsEnum.Main)
            {
                // While the main button is held, the preview's end follows the pointer, the
                // preview is refreshed, and the pointer's position in the application window is
                // broadcast.
                if (iConnectionCreationLine != null)
                {
                    iConnectionCreationLine.EndPoint = point;
                    iConnectionCreationLine.Invalidate();

                    HomeDrawingViewModel.EventBroker.QueryAppWindowMousePositionEventArgs qa = new HomeDrawingViewModel.EventBroker.QueryAppWindowMousePositionEventArgs();
                    vm.Events.DoQueryAppWindowMousePosition(qa);
                    vm.Events.FireMouseMoveDuringCreatingConnection(qa.MousePos);
                }
            }
        }

        public override void DoubleClick(HomeDrawingViewModel vm, PointerButtonsEnum pb, Point point)
        {
            // Double clicks are ignored by this tool.
            ;
        }

        /// <summary>
        /// The pointer button went up, that means there is a chance to create a connection between memory cells
        /// </summary>
        /// <param name="vm"></param>
        /// <param name="button"></param>
        /// <param name="point"></param>
        public override void PointerButtonUp(HomeDrawingViewModel vm, PointerButtonsEnum button, Point point)
        {
            // This cleanup runs on every release, even when no drag was started, so pointer
            // capture, hints, the hidden cursor and the preview never outlive the button press.
            IsInUse = false;
            vm.Events.SuggestPointerRelease();
            vm.Events.SuggestStopHintOnVisuals();
            vm.Events.SuggestCursorChange(Cursors.Arrow);
            if(iConnectionCreationLine != null)
                vm.Events.SuggestInvalidateForDeleted(iConnectionCreationLine);
            iConnectionCreationLine = null;
            // Without a drag started on press, the release does nothing more.
            if(!iConnecting)return;
            iConnecting = false;
            // The drop target is hit-tested on the floor shown at release time, which may differ
            // from the source's floor.
            VDProperties.SelectorHelper sel = vm.SelectedFloorViewModel.FloorModel.VectorDrawing.SelectVisualUnderPoint(point);
            if (sel != null && CanConnect(iConnectingSourceType, sel.VSE.Type))
            {
                //Let's connect...!
                if(!sel.VSE.MemCellId.HasValue)
                    throw new Exception(EditToolConnector_Res.Exception_MemoryCellIsNotBoundForThisVSE);

                int targetId = sel.VE.StandardROMObjectProperties.ObjectId;
                VectorSubElementType targetType = sel.VSE.Type;
                int targetMemCellId = sel.VSE.MemCellId.Value;

                // An input target gets the same memory cell size check that PointerButtonDown
                // applies to an input source.
                if (targetType == VectorSubElementType.InputPoint)
                    if (sel.VE.VE.ROMCells[sel.VSE.MemCellId.Value].CellSize != MEMCellSize.ByteSize)
                        throw new Exception(EditToolConnector_Res.Exception_MemoryCellHasToSize2Bajts);

                String targetName = sel.VSE.Name;

                AppFlowLog.Debug(
                    "Creating connection. SourceId = " + iConnectingSourceId + "; TargetId = " + targetId + "; SourceType = " + iConnectingSourceType + "; TargetType = " +
                    targetType + "; SourceMemCellId = " + iConnectingSourceMemCellId + "; TargetMemCellId = " + targetMemCellId + "; SourceName = " + iConnectingSourceName +
                    "; TargetName = " + targetName);

                // EstablishConnection receives the source snapshot, the target's data and the
                // default colour, thickness and description. A null result means no connection was
                // made, and then no notification or undo entry follows.
                MemCellsConnection connection =
                    vm.Correlations.EstablishConnection(iConnectingSourceId, targetId, iConnectingSourceType, targetType, iConnectingSourceMemCellId, targetMemCellId,
                        iConnectingSourceName, targetName, null, false, CorrelationsManager.LineDefaultColor, CorrelationsManager.LineDefaultLineThickness, "", CorrelationsManager.AnchorLineDefaultLineDesciption, true);
                if (connection != null)
                {
                    Mediator.Mediator.NotificationMessageSend(NotificationMessages.SuccessNotifies.SuccessfullyConnected(TimeSpan.FromSeconds(2)));

                    vm.Events.SuggestInvalidateForAdded(connection);
                    //Add to undo-redo queue.
                    Guid sourceGuid = Guid.Empty;
                    // vm.Objects maps Guids to object ids. Each end is found by a linear search,
                    // and an id with no match gets a new Guid added, so the undo command can refer
                    // to both objects by Guid.
                    foreach (Guid guid in vm.Objects.Keys)
                        if (vm.Objects[guid] == iConnectingSourceId)
                        {
                            sourceGuid = guid;
                            break;
                        }
                    if (sourceGuid == Guid.Empty)
                    {
                        sourceGuid = Guid.NewGuid();
                        vm.Objects[sourceGuid] = iConnectingSourceId;
                    }
                    Guid targetGuid = Guid.Empty;
                    foreach (Guid guid in vm.Objects.Keys)
                        if (vm.Objects[guid] == targetId)
                        {
                            targetGuid = guid;
                            break;
                        }
                    if (targetGuid == Guid.Empty)
                    {
                        targetGuid = Guid.NewGuid();
                        vm.Objects[targetGuid] = targetId;
                    }
                    // The command is registered after the connection already exists.
                    UndoRedo.UndoRedoManager.Singleton.RegisterCommand(new ConnectionCreateCommand(connection, vm, iConnectingSourceId, iConnectingSourceName, sourceGuid, targetGuid,
                        iConnectingSourceType,
                        targetType));                 
                }
                iReconnecting = false;
            }
            else
            {
                // A failed drop ends a reconnection with the connection still removed, which is
                // reported as a deletion; a failed fresh drag is reported as an invalid target.
                if(iReconnecting)
                    Mediator.Mediator.NotificationMessageSend(NotificationMessages.SuccessNotifies.SuccessfullyDeletedConnection(TimeSpan.FromSeconds(2)));
                else
                    Mediator.Mediator.NotificationMessageSend(NotificationMessages.Errors.ConnectedToInvalidElement(TimeSpan.FromSeconds(2)));
                iReconnecting = false;
            }
        }

        /// <summary>
        /// Accepts exactly the four output/input pairings, in either direction. For example,
        /// OutputPoint to InputPoint and InputPoint to OutputPoint are true, while InputPoint to
        /// InputPoint and OutputPoint to MeteoInputPoint are false.
        /// </summary>
        private bool CanConnect(VectorSubElementType source, VectorSubElementType target)
        {
            return (source == VectorSubElementType.OutputPoint && target == VectorSubElementType.InputPoint)
                   || (source == VectorSubElementType.InputPoint && target == VectorSubElementType.OutputPoint)
                   || (source == VectorSubElementType.MeteoOutputPoint && target == VectorSubElementType.MeteoInputPoint)
                   || (source == VectorSubElementType.MeteoInputPoint && target == VectorSubElementType.MeteoOutputPoint);
        }

        /// <summary>
        /// Replaces the preview when another floor is shown. On a floor other than the source's,
        /// the new line starts at the cross-floor point; on the source's floor it starts at the
        /// stored start point, and its end equals its start until the next move. Hints are then
        /// recomputed for the newly shown floor.
        /// </summary>
        public void FloorChanged(HomeDrawingViewModel vm, int floorNumber)
        {
            vm.Events.SuggestInvalidateForDeleted(iConnectionCreationLine);
            if (floorNumber != iConnectionSourceFloorNumber)
                iConnectionCreationLine = new ConnectionCreationLine(vm, GetStartingPointOfConnLineToDifferentFloor());
            else
                iConnectionCreationLine = new ConnectionCreationLine(vm, iConnectionStartPoint);

            vm.Events.SuggestInvalidateForAdded(iConnectionCreationLine);
            vm.Events.SuggestStopHintOnVisuals();
            SuggestHintsOnAvailableTargets(vm, iSourceSelectorHelper);
        }

        /// <summary>
        /// Checks if there is any visual under the given point
        /// </summary>
        public bool HitTest(HomeDrawingViewModel vm, Point point)
        {
            // A null anywhere along the chain to the current drawing counts as nothing under the
            // point.
            try
            {
                return vm.SelectedFloorViewModel.FloorModel.VectorDrawing.SelectVisualUnderPoint(point) != null;
            }
            catch (NullReferenceException)
            {
                return false;
            }
        }

        //Class used to show connection being created by EditToolConnector class.
        private class ConnectionCreationLine : IVisualRepresentation
        {
            /// <summary>
            /// The start point is fixed for an instance, so a different start needs a new instance,
            /// as FloorChanged and the press handlers do.
            /// </summary>
            public ConnectionCreationLine(HomeDrawingViewModel parentVM, Point startPoint)
            {
                ParentHomeDrawingViewModel = parentVM;
                Visible = true;
                StartPoint = startPoint;
                EndPoint = StartPoint;
            }

            public HomeDrawingViewModel ParentHomeDrawingViewModel { get; private set; }

            /// <summary>
            /// Asks the view to drop this line's visual.
            /// </summary>
            public void Clear()
            {
                ParentHomeDrawingViewModel.Events.SuggestInvalidateForDeleted(this);
            }

            #region IVisualRepresentation Members

            public Point StartPoint { get; private set; }
            public Point EndPoint { get; set; }

            /// <summary>
            /// Asks the view to redraw the line, for example after EndPoint changed during a move.
            /// </summary>
            public void Invalidate()
            {
                ParentHomeDrawingViewModel.Events.SuggestInvalidateForRefresh(this);
            }
            /// <summary>
            /// All preview lines share one constant visual id and one constant z-order priority.
            /// </summary>
            public int VisualRepresentationId {
                get
                {
                    return Consts.ConnectionCreationLineVisualId;
                }
            }
            public bool Visible { get; set; }

            public VisualRepresentationState VisualRepresentationState { get; set; }
            public int DisplayZOrderPriority
            {
                get { return Consts.ConnectionCreationLineDisplayZOrderPriority; }
                // The priority is constant; any assignment throws.
                set { throw new Exception("InternalException: The method or operation is not implemented."); }
            }

            public void ResetRepresentationState()
            {
                VisualRepresentationState = VisualRepresentationState.None;
            }

            /// <summary>
            /// Builds two visuals at the given scale, both drawn with a black pen 5 units wide: the
            /// line from start to end and a transparent ring around the end. The ring's corners are
            /// End minus 18 and End plus 16; for example, an end at (100,100) gives (82,82) and
            /// (116,116).
            /// </summary>
            public System.Collections.Generic.IList<DisplayOnlyVisual> CreateVisuals(double scale)
            {
                List<DisplayOnlyVisual> visuals = new List<DisplayOnlyVisual>(1);
                SolidColorBrush brush = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
                Pen pen = new Pen(brush, 5.0);
                DisplayOnlyLine line = new DisplayOnlyLine(pen, StartPoint, EndPoint) {Properties = {Scale = scale}};
                line.DisplayZOrderPriority = DisplayZOrderPriority;
                line.RefreshDrawing(false);
                int endMarkRadius = 16;
                DisplayOnlyEllipse endMark = new DisplayOnlyEllipse(pen, Brushes.Transparent, EndPoint.X - endMarkRadius - 2.0, EndPoint.Y - endMarkRadius - 2.0,
                    EndPoint.X + endMarkRadius, EndPoint.Y + endMarkRadius) {Properties = {Scale = scale}};
                endMark.DisplayZOrderPriority = DisplayZOrderPriority;
                endMark.RefreshDrawing(false);
                visuals.Add(line);
                visuals.Add(endMark);
                return visuals;
            }

            #endregion

            #region ISensitiveToAdornersPainting Members

            public event EventHandler<AdornerPaintEventArgs> AdornerPaint;

            protected void OnAdornerPaint(AdornerPaintEventArgs ea)
            {
                if (AdornerPaint != null)
                    AdornerPaint(this, ea);
            }
            #endregion
        }
    }
}
