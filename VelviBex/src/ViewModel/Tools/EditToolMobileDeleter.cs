/*
 * Lets the user pick a mobile grid with a press and asks on release whether to delete it. The
 * press hides the grid and captures the pointer, and drags go to the mover base while the main
 * button is held. On release a confirmation event decides the outcome. A confirmed delete marks
 * the grid, every attached VE, their connections and their attached special properties as Deleted,
 * and removes the grid and its VEs from the correlations and from the floor's vector drawing. A
 * refusal makes the grid visible again. selectedGrid carries the picked grid from press to
 * release.
 */
using WELLERO.Model;
using VelviBex.Model;
using VelviBex.Utils;
using System;
using System.Collections.Generic;
using System.Windows;

namespace VelviBex.ViewModel.Tools
{
    internal class EditToolMobileDeleter : EditToolMoverBase
    {
        MobileDisplayProperties selectedGrid;

        public override void PointerButtonDown(HomeDrawingViewModel vm, PointerButtonsEnum button, Point point)
        {
            // A press that hits no grid leaves IsInUse false, so later moves are ignored.
            MobileDisplayProperties mobileProp = vm.GetMobileFromPoint(point);

            if (mobileProp != null)
            {
                IsInUse = true;
                vm.Events.SuggestPointerCapture();
                PointerDown(vm, point);
                vm.Events.SuggestPointerCapture();
                selectedGrid = mobileProp;

                AttachScreenVisuals(vm, this.selectedGrid);
                // Hidden while the question is pending; the refusal branch of PointerButtonUp
                // restores it.
                this.selectedGrid.Visible = false;

                //grid on floor
                int parentId = mobileProp.StandardROMObjectProperties.ParentId;
                // The grid's parent id must map to a Floor in IdsToReferences; otherwise the press
                // throws.
                if (!(vm.Correlations.IdsToReferences[parentId] is VelviBex.Model.Floor))
                {
                    throw new Exception("Mobile Grid should lay on the Floor.");
                }
            }
        }

        private void AttachScreenVisuals(HomeDrawingViewModel vm, MobileDisplayProperties grid)
        {
        }

        public override void PointerMove(HomeDrawingViewModel vm, PointerButtonsEnum button, Point point)
        {
            // Dragging only forwards to the base PointerMove while a grid was picked and the
            // reported button is the main one.
            if (IsInUse &&
                button == PointerButtonsEnum.Main)
            {
                PointerMove(vm, point);                
            }
        }

        public override void DoubleClick(HomeDrawingViewModel vm, PointerButtonsEnum pb, Point point)
        {

        }
        
        public override void PointerButtonUp(HomeDrawingViewModel vm, PointerButtonsEnum button, Point point)
        {
            base.PointerButtonUp(vm, button, point);
            IsInUse = false;
            vm.Events.SuggestPointerRelease();

            FloorViewModel floor = vm.SelectedFloorViewModel;

            if (selectedGrid != null)
            {
                //Fire an event that asks whether or not to delete Mobile.
                var doDeleteEventArgs = new HomeDrawingViewModel.EventBroker.AskForMobileGridDeleteEventArgs();
                vm.Events.FireAskForMobileGridDelete(doDeleteEventArgs);

                if (doDeleteEventArgs.DoDeleteMobileGrid)
                {
                    vm.Events.SuggestInvalidateForHidden(selectedGrid);

                    //Manipulate the envelope
                    var invalidateAfterDeletingConnectionsEventArgs = new HomeDrawingViewModel.EventBroker.SuggestedInvalidateEventArgs();

                    // All deleted items are collected into one SuggestedInvalidateEventArgs, so
                    // the view gets a single repaint request after the hidden-grid invalidation
                    // above.
                    foreach (var kvpGridVes in selectedGrid.AttachedVeProperties)
                    {
                        VEInVDProperties ve = kvpGridVes.Value;
                        int veId = ve.VisualRepresentationId;

                        // Connections are looked up by the VE's VisualRepresentationId; a VE with
                        // no entry skips the connection cleanup.
                        if (vm.Correlations.Connections.ContainsKey(veId))
                        {
                            List<MemCellsConnection> inputs =
                                 vm.Correlations.Connections[veId].InputToOutputConnections;
                            List<MemCellsConnection> outs =
                                vm.Correlations.Connections[veId].OutputToInputConnections;


                            foreach (MemCellsConnection mc in inputs)
                            {
                                mc.VisualRepresentationState = VisualRepresentationState.Deleted;
                                invalidateAfterDeletingConnectionsEventArgs.AddVisualRepresentation(mc);
                            }

                            foreach (MemCellsConnection mc in outs)
                            {
                                mc.VisualRepresentationState = VisualRepresentationState.Deleted;
                                invalidateAfterDeletingConnectionsEventArgs.AddVisualRepresentation(mc);
                            }
                        }

                        foreach (SpecialVEProperties sve in ve.AllAttachedSpecialVEProperties)
                        {
                            sve.VisualRepresentationState = VisualRepresentationState.Deleted;
                            invalidateAfterDeletingConnectionsEventArgs.AddVisualRepresentation(sve);
                        }

                        ve.VisualRepresentationState = VisualRepresentationState.Deleted;
                        invalidateAfterDeletingConnectionsEventArgs.AddVisualRepresentation(ve);
                        // Removal from Correlations happens per VE inside the loop, while the
                        // AttachedVeProperties dictionary itself is only cleared later by
                        // DeleteConnectedVE.
                        vm.Correlations.RemoveObjectById(ve.VisualRepresentationId);
                    }

                    selectedGrid.VisualRepresentationState = VisualRepresentationState.Deleted;
                    invalidateAfterDeletingConnectionsEventArgs.AddVisualRepresentation(selectedGrid);

                    vm.Correlations.RemoveObjectById(selectedGrid.VisualRepresentationId);

                    vm.Events.SuggestInvalidate(invalidateAfterDeletingConnectionsEventArgs);

                    vm.SelectedFloorViewModel.ClearSelectedVe();
                    // Must run before selectedGrid is set to null below, because it reads the
                    // grid's attached VEs.
                    DeleteConnectedVE(vm);
                }
                else
                {
                    selectedGrid.Visible = true;
                    vm.Events.SuggestInvalidateForShown(selectedGrid);
                }

                selectedGrid = null;
            }

            // selectedGrid is null here on every path, so each release returns to the pointer tool
            // whether or not a grid was picked.
            if (selectedGrid == null)
            {
                vm.SelectPointerTool();
            }
        }

        /// <summary>
        /// Removes each attached VE from the current floor's vector element list and then empties
        /// the grid's attachment dictionary, so the grid keeps no references to the removed VEs.
        /// </summary>
        private void DeleteConnectedVE(HomeDrawingViewModel vm)
        {           
            foreach (VEInVDProperties vseForMobile in selectedGrid.AttachedVeProperties.Values)
            {
                vm.SelectedFloorViewModel.FloorModel.VectorDrawing.VectorElements.Remove(vseForMobile);
            }

            selectedGrid.AttachedVeProperties.Clear();
        }
    }
}
