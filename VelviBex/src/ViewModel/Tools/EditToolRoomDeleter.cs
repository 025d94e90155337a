using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using VelviBex.Model;
using VelviBex.Utils;
using WELLERO.PropertiesOfVisuals;
using WELLERO.Visuals.Editable;

namespace VelviBex.ViewModel.Tools
{
    /// <summary>
    /// Tool for deleting rooms...
    /// </summary>
    public class EditToolRoomDeleter : EditToolMoverBase
    {
        /// <summary>
        /// Object that is being deleted.
        /// </summary>
        private Room iSelectedRoom;

        #region Mouse events

        /// <summary>
        /// Handle pointer button down.
        /// </summary>
        /// <param name="vm">The view model.</param>
        /// <param name="button">The button.</param>
        /// <param name="point">The point.</param>
        public override void PointerButtonDown(HomeDrawingViewModel vm, PointerButtonsEnum button, Point point)
        {
            FloorViewModel fvm = vm.SelectedFloorViewModel;

            // Any room still hidden from an earlier press is restored before a new one is chosen.
            UnselectAll(vm);
            ObservableCollection<Room> rooms = fvm.FloorModel.Rooms;

            for (Int32 i = 0; i < rooms.Count; i++)
            {
                if (!rooms[i].Visible) continue;

                // The first visible room whose walls contain the point is picked. It is hidden,
                // and a temporary red outline is drawn in its place until the release.
                if (((PropertiesOfVisual) rooms[i].Walls).Contains(point))
                {
                    PointerDown(vm, point);

                    IsInUse = true;
                    vm.Events.SuggestPointerCapture();

                    iSelectedRoom = rooms[i];

                    AttachScreenVisuals(vm, fvm);

                    iSelectedRoom.Visible = false;
                    vm.Events.SuggestInvalidateForHidden(iSelectedRoom);

                    return;
                }
            }
        }

        /// <summary>
        /// Attaches all necessary screen visuals.
        /// </summary>
        /// <param name="vm">The view model.</param>
        /// <param name="fvm">The floor view model.</param>
        private void AttachScreenVisuals(HomeDrawingViewModel vm, FloorViewModel fvm)
        {
            //Screen visuals
            fvm.EditableRoomViewModel.AttachTemporaryEditablePolyline(iSelectedRoom.Walls, iSelectedRoom.CreateNameProperties());

            SolidColorBrush tColor = new SolidColorBrush(Colors.Firebrick);
            fvm.EditableRoomViewModel.TemporaryEditablePolyline.SetOverrideExternalHandleBrush(tColor);
            fvm.EditableRoomViewModel.TemporaryEditablePolyline.SetOverrideInternalHandleBrush(tColor);

            fvm.EditableRoomViewModel.TemporaryEditablePolyline.Properties.Pen = new Pen(Brushes.Firebrick, fvm.EditableRoomViewModel.TemporaryEditablePolyline.Properties.Pen.Thickness);
            // The temporary copy is in model units and is scaled to display scale about the origin
            // so it lines up with the plan.
            fvm.EditableRoomViewModel.TemporaryEditablePolyline.Scale(vm.DTP.AsRealScale, vm.DTP.AsRealScale, 0, 0);

            if (fvm.EditableRoomViewModel.TemporaryTransformableName != null)
            {
                fvm.EditableRoomViewModel.TemporaryTransformableName.Scale(vm.DTP.AsRealScale, vm.DTP.AsRealScale, 0, 0);
                fvm.EditableRoomViewModel.TemporaryTransformableNameRect.Properties.Visible = false;
            }
        }

        /// <summary>
        /// Handle pointer move.
        /// </summary>
        /// <param name="vm">The view model.</param>
        /// <param name="button">The button that is currently pushed (moving primary, secondary, etc...).</param>
        /// <param name="point">The point.</param>
        public override void PointerMove(HomeDrawingViewModel vm, PointerButtonsEnum button, Point point)
        {
            if (IsInUse && button == PointerButtonsEnum.Main)
            {
                PointerMove(vm, point);
            }
        }

        /// <summary>
        /// We don't want double-click message to be parsed. We don't want inadvertent clicks between two simple clicks.
        /// </summary>
        /// <param name="vm"></param>
        /// <param name="pb"></param>
        /// <param name="point"></param>
        public override void DoubleClick(HomeDrawingViewModel vm, PointerButtonsEnum pb, Point point)
        {
        }

        /// <summary>
        /// Handle pointer button up.
        /// </summary>
        /// <param name="vm">The view model.</param>
        /// <param name="button">The button.</param>
        /// <param name="point">The point.</param>
        public override void PointerButtonUp(HomeDrawingViewModel vm, PointerButtonsEnum button, Point point)
        {
            PointerUp(vm, point);

            IsInUse = false;
            vm.Events.SuggestPointerRelease();
            
            FloorViewModel fvm = vm.SelectedFloorViewModel;

            // Confirmation is asked only when a room was picked on press. A click outside any room
            // just returns to the pointer tool.
            if (iSelectedRoom != null && fvm.EditableRoomViewModel.TemporaryEditablePolyline != null)
            {
                HomeDrawingViewModel.EventBroker.AskForRoomDeleteEventArgs ea = new HomeDrawingViewModel.EventBroker.AskForRoomDeleteEventArgs();
                vm.Events.FireAskForRoomDelete(ea);

                // The outline is detached before the room is either removed or made visible again,
                // so it never lingers over either result.
                fvm.EditableRoomViewModel.DettachTemporaryEditablePolyline();
                
                if (ea.DoDeleteRoom)
                {
                    vm.RemoveRoomFromCurrentlySelectedFloor(iSelectedRoom);
                }
                else
                {
                    iSelectedRoom.Visible = true;
                    vm.Events.SuggestInvalidateForShown(iSelectedRoom);
                }
                
                iSelectedRoom = null;
            }

            // iSelectedRoom is always null at this point, so every release switches back to the
            // pointer tool.
            if (iSelectedRoom == null) vm.SelectPointerTool();
        }

        #endregion

        #region State

        /// <summary>
        /// Unselects all [deletables and] movables...
        /// </summary>
        /// <param name="vm"></param>
        internal void UnselectAll(HomeDrawingViewModel vm)
        {
            //First, clear any existing and selected rooms.
            if (iSelectedRoom != null)
            {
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

        /// <summary>
        /// Reset state.
        /// </summary>
        private void ResetState()
        {
            iSelectedRoom = null;
        }
        #endregion
    }
}
