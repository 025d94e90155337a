/*
 * Undo and redo entry for a newly created room: Execute raises the added invalidation event for
 * the stored room, and Rollback raises the deleted event, both through the view model's Events.
 */
using VelviBex.Model;
using VelviBex.ViewModel.Tools.UndoRedo;

namespace VelviBex.ViewModel.Tools
{
    public class EditToolRoomCommand:IOperationCommand
    {
        private readonly Room _newRoom;
        private readonly EditToolRoom _editToolRoom;
        private readonly HomeDrawingViewModel _vm;

        public EditToolRoomCommand(Room newRoom, EditToolRoom editToolRoom, HomeDrawingViewModel vm)
        {
            _newRoom = newRoom;
            _editToolRoom = editToolRoom;
            _vm = vm;
        }

        public bool Execute()
        {
            _vm.Events.SuggestInvalidateForAdded(_newRoom);
            return true;
        }

        public bool Rollback()
        {
            _vm.Events.SuggestInvalidateForDeleted(_newRoom);
            return true;
        }
    }
}
