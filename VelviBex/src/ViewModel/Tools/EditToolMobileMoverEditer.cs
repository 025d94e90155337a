/*
 * Drags a mobile grid together with everything attached to it. A press picks the first grid on the
 * current floor whose bounding rectangle holds the point. Each later main-button move shifts the
 * grid by LastRealDiffX/LastRealDiffY, re-anchors every attached VE to its cell and shifts
 * description displays. It also marks the VEs' connections as JustMoved and repaints them.
 * Connections matched in other descriptors get their TargetStepsIconRect copied from the moved
 * connection's SourceStepsIconRect. Release ends the drag and returns to the pointer tool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using VelviBex.Utils;
using VelviBex.Model;
using WELLERO.Model;
using VelviBex.View;

namespace VelviBex.ViewModel.Tools
{
    internal class EditToolMobileMoverEditer : EditToolMoverBase
    {
        MobileDisplayProperties selectedGrid;

        public override void PointerButtonDown(HomeDrawingViewModel vm, PointerButtonsEnum button, Point point)
        {
            IEnumerable<MobileDisplayProperties> allGrids = vm.GetAllMobileDisplayPropertiesOnCurrentFloor();
            int floorId = vm.SelectedFloorViewModel.FloorModel.StandardROMObjectProperties.ObjectId;

            foreach (MobileDisplayProperties grid in allGrids)
            {                        
                // Only the first hit counts when grids overlap, in the order the enumeration
                // yields them; a miss leaves IsInUse false so moves do nothing.
                if (grid.BoundingRect.Contains(point))
                {
                    IsInUse = true;
                    vm.Events.SuggestPointerCapture();
                    PointerDown(vm, point);
                    vm.Events.SuggestPointerCapture();
                    selectedGrid = grid;
                    break;
                }
            }
        }

        public override void PointerMove(HomeDrawingViewModel vm, PointerButtonsEnum button, Point point)
        {
            if (IsInUse &&
                button == PointerButtonsEnum.Main)
            {
                PointerMove(vm, point);
                // Diffs are truncated to short and the sum is checked: PosX 100 with a diff of
                // 12.6 becomes 112, while a result outside -32768..32767 throws OverflowException.
                selectedGrid.StandardROMObjectProperties.PosX = checked((short)(selectedGrid.StandardROMObjectProperties.PosX + (short)LastRealDiffX));
                selectedGrid.StandardROMObjectProperties.PosY = checked((short)(selectedGrid.StandardROMObjectProperties.PosY + (short)LastRealDiffY));

                vm.Events.SuggestInvalidateForMoved(selectedGrid);

                // CellRectangles is read after the position update, and each attached VE is placed
                // at the top-left of the cell rectangle stored under the same key as the VE.
                var boundingRects = selectedGrid.CellRectangles;
                foreach (var cellIndex in selectedGrid.AttachedVeProperties.Keys)
                {
                    double attachedVeX = boundingRects[cellIndex].Left;
                    double attachedVeY = boundingRects[cellIndex].Top;
                    VEInVDProperties attachedVE = selectedGrid.AttachedVeProperties[cellIndex];
                    attachedVE.TranslateX = attachedVeX;
                    attachedVE.TranslateY = attachedVeY;
                    attachedVE.FixBoundingRect(true);
                    vm.Events.SuggestInvalidateForRefresh(attachedVE);
                    MoveAllAttachedSpecialVeProperties(vm, attachedVE);
                }

                foreach (VEInVDProperties ve in selectedGrid.AttachedVeProperties.Values)
                {
                    if (!vm.Correlations.Connections.ContainsKey(ve.StandardROMObjectProperties.ObjectId))
                        continue;

                    ConnectionDescriptor vecd = vm.Correlations.Connections[ve.StandardROMObjectProperties.ObjectId];
                    HomeDrawingViewModel.EventBroker.SuggestedInvalidateEventArgs repaintArgs = new HomeDrawingViewModel.EventBroker.SuggestedInvalidateEventArgs();

                    Dictionary<MemCellsConnection, MemCellsConnection> cellsToUpdate = new Dictionary<MemCellsConnection, MemCellsConnection>();

                    foreach (MemCellsConnection mc in vecd.InputToOutputConnections)
                    {
                        // The OR keeps any flags already set on the connection and only adds
                        // JustMoved.
                        mc.VisualRepresentationState |= VisualRepresentationState.JustMoved;
                        repaintArgs.AddVisualRepresentation(mc);

                        // Passing false makes the helper search other descriptors'
                        // OutputToInputConnections, the opposite list; the outputs loop below
                        // passes true to search InputToOutputConnections.
                        UpdateCellsOnDifferentFloors(vm, cellsToUpdate, vecd, mc, false);                        
                    }

                    foreach (MemCellsConnection mc in vecd.OutputToInputConnections)
                    {
                        mc.VisualRepresentationState |= VisualRepresentationState.JustMoved;                        
                        repaintArgs.AddVisualRepresentation(mc);

                        UpdateCellsOnDifferentFloors(vm, cellsToUpdate, vecd, mc, true);
                    }

                    vm.Events.SuggestInvalidate(repaintArgs);

                    // The icon rectangles are copied only after the repaint request for this VE's
                    // connections has been issued.
                    foreach (var x in cellsToUpdate)
                    {
                        x.Value.TargetStepsIconRect = x.Key.SourceStepsIconRect;
                    }       
                }
            }
        }

        /// <summary>
        /// Only description displays are shifted by the same delta as the grid; every other
        /// attached special property keeps its position and is only invalidated.
        /// </summary>
        private void MoveAllAttachedSpecialVeProperties(HomeDrawingViewModel vm, VEInVDProperties ve)
        {
            foreach (var item in ve.AllAttachedSpecialVEProperties)
            {
                if (item is VEDescriptionDisplayVEProperties)
                {
                    item.StandardROMObjectProperties.PosX = checked((short)(item.StandardROMObjectProperties.PosX + (short)LastRealDiffX));
                    item.StandardROMObjectProperties.PosY = checked((short)(item.StandardROMObjectProperties.PosY + (short)LastRealDiffY));
                }

                vm.Events.SuggestInvalidateForMoved(item);
            }
        }
        /// <summary>
        /// Pairs the moved connection with each connection in every other descriptor that shares
        /// its VisualRepresentationId. It searches InputToOutputConnections when inputs is true and
        /// OutputToInputConnections otherwise. Dictionary.Add throws ArgumentException if one moved
        /// connection matches more than once.
        /// </summary>
        void UpdateCellsOnDifferentFloors(HomeDrawingViewModel vm, IDictionary<MemCellsConnection, MemCellsConnection> cellsToUpdate, ConnectionDescriptor movedCD, MemCellsConnection movedMemCell, bool inputs)
        {
            foreach (var cd in vm.Correlations.Connections.Values)
            {
                if (cd == movedCD)
                    continue;

                if (inputs)
                {
                    foreach (var otherInputCMMC in cd.InputToOutputConnections)
                    {
                        if (otherInputCMMC.VisualRepresentationId == movedMemCell.VisualRepresentationId)
                        {
                            cellsToUpdate.Add(movedMemCell, otherInputCMMC);
                        }
                    }
                }
                else
                {
                    foreach (var otherOutputCMMC in cd.OutputToInputConnections)
                    {
                        if (otherOutputCMMC.VisualRepresentationId == movedMemCell.VisualRepresentationId)
                        {
                            cellsToUpdate.Add(movedMemCell, otherOutputCMMC);
                        }
                    }
                }
            }
        }

        public override void DoubleClick(HomeDrawingViewModel vm, PointerButtonsEnum pb, Point point)
        {
        }

        /// <summary>
        /// Each release ends the drag and switches back to the pointer tool, so the mover handles a
        /// single drag.
        /// </summary>
        public override void PointerButtonUp(HomeDrawingViewModel vm, PointerButtonsEnum button, Point point)
        {
            PointerUp(vm, point);
            IsInUse = false;
            vm.Events.SuggestPointerRelease();
            selectedGrid = null;
            vm.SelectPointerTool();
        }
    }
}
