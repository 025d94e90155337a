using System;
using VelviBex.ViewModel.Tools.UndoRedo;
using VelviBex.Model;
using VelviBex.CommonData;
using WELLERO.VectorSubElements;

namespace VelviBex.ViewModel
{
    /// <summary>
    /// Represents an operation on a connection to be undone or redone.
    /// </summary>
    public class ConnectionDeleteCommand : IOperationCommand
    {
        /// <summary>
        /// The connection being removed; Rollback rebuilds it from the ids, memory cells, names and
        /// drawing attributes held here.
        /// </summary>
        private readonly MemCellsConnection _input;
        private readonly HomeDrawingViewModel _homeDrawingViewModel;
        private readonly int _veId;
        private readonly String _vseName;
        private Guid _targetGuid;
        private Guid _srcGuid;
        private VectorSubElementType _targetType;
        private VectorSubElementType _sourceType;
        /// <summary>
        /// Floor that was selected when the command was created; both Execute and Rollback switch
        /// back to it first.
        /// </summary>
        FloorViewModel _fvm;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionDeleteCommand"/> class.
        /// </summary>
        /// <param name="input">The object the connection was connected to.</param>
        /// <param name="homeDrawingViewModel">Parent view model.</param>
        /// <param name="veId">ID of the deleted connection.</param>
        /// <param name="vseName">Name of the source VSE.</param>
        /// <param name="srcGuid">GUID of the source MemPoint.</param>
        /// <param name="targetGuid">GUID of the target MemPoint.</param>
        /// <param name="sourceType">VSE type of the source.</param>
        /// <param name="targetType">VSE type of the target.</param>
        public ConnectionDeleteCommand(MemCellsConnection input, HomeDrawingViewModel homeDrawingViewModel, 
            int veId, String vseName, Guid srcGuid,Guid targetGuid,VectorSubElementType sourceType, VectorSubElementType targetType)
        {
            _input = input;
            _homeDrawingViewModel = homeDrawingViewModel;
            // Captured at construction so that undo and redo act on the floor the user was on,
            // even after switching floors.
            _fvm = _homeDrawingViewModel.SelectedFloorViewModel;
            _veId = veId;
            _vseName = vseName;
            _srcGuid = srcGuid;
            _targetGuid = targetGuid;
            _sourceType = sourceType;
            _targetType = targetType;
        }

        #region IOperationCommand Members

        /// <summary>
        /// Deletes the connection.
        /// </summary>
        /// <returns>True if execute went OK.</returns>
        public bool Execute()
        {
            // The removal and re-creation below work on the selected floor, so it is restored
            // before any change is made.
            if (_homeDrawingViewModel.SelectedFloorViewModel != _fvm)
            {
                _homeDrawingViewModel.SelectedFloorViewModel = _fvm;
            }
            // For an In source the connection is found by the element id and VSE name passed in;
            // otherwise it is found through the target side of the stored connection.
            if (_sourceType==VectorSubElementType.In)
                _homeDrawingViewModel.RemoveInputConnection(_veId, _vseName, false);
            else
            {
                _homeDrawingViewModel.RemoveInputConnection(_input.TargetId, _input.TargetVSEName, false);
            }
            return true;
        }

        /// <summary>
        /// Restore all execute changes.
        /// </summary>
        /// <returns>True if rollback went OK.</returns>
        public bool Rollback()
        {
            if (_homeDrawingViewModel.SelectedFloorViewModel != _fvm)
            {
                _homeDrawingViewModel.SelectedFloorViewModel = _fvm;
            }
            //Redraw the connection from the source
            _input.SourceId = _homeDrawingViewModel.Objects[_srcGuid];
            _input.TargetId =  _homeDrawingViewModel.Objects[_targetGuid];
            // The direction is taken from the stored source and target types, as in
            // ConnectionCreateCommand.
            MemCellsConnection newConnection = _homeDrawingViewModel.Correlations.EstablishConnection(_input.SourceId, _input.TargetId, _sourceType, _targetType,
                    _input.SourceMemCellId, _input.TargetMemCellId, _input.SourceVSEName, _input.TargetVSEName, _input.MemPointsPosition, _input.VEMoved, _input.LineColor, _input.BrushSize, _input.LineDescription, _input.DescriptionAlwaysVisible, true);
            // Without this notice the re-created connection would not be redrawn.
            _homeDrawingViewModel.Events.SuggestInvalidateForAdded(newConnection);
            return true;
        }

        #endregion
    }


    /// <summary>
    /// Represents an operation to be connection to be created on demand.
    /// </summary>
    public class ConnectionCreateCommand : IOperationCommand
    {
        private readonly MemCellsConnection _input;
        private readonly HomeDrawingViewModel _homeDrawingViewModel;
        private readonly int _veId;
        private readonly String _vseName;
        private Guid _targetGuid, _srcGuid;
        private VectorSubElementType _sourceType;
        private VectorSubElementType _targetType;
        /// <summary>
        /// Floor selected when the command was built; it is reselected before every redo or undo.
        /// </summary>
        FloorViewModel _fvm;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionCreateCommand"/> class.
        /// </summary>
        /// <param name="input">The input object for the destination connection.</param>
        /// <param name="homeDrawingViewModel">Parent view model.</param>
        /// <param name="veId">ID of the created connection.</param>
        /// <param name="vseName">Name of the source VSE.</param>
        /// <param name="srcGuid">GUID of the source MemPoint.</param>
        /// <param name="targetGuid">GUID of the target MemPoint.</param>
        /// <param name="sourceType">VSE type of the source.</param>
        /// <param name="targetType">VSE type of the target.</param>
        public ConnectionCreateCommand(MemCellsConnection input, HomeDrawingViewModel homeDrawingViewModel,
            int veId, String vseName, Guid srcGuid, Guid targetGuid, VectorSubElementType sourceType, VectorSubElementType targetType)
        {
            _input = input;
            _homeDrawingViewModel = homeDrawingViewModel;
            _fvm = _homeDrawingViewModel.SelectedFloorViewModel;
            _veId = veId;
            _vseName = vseName;
            _srcGuid = srcGuid;
            _targetGuid = targetGuid;
            _sourceType = sourceType;
            _targetType = targetType;
        }

        #region IOperationCommand Members

        /// <summary>
        /// Restore all execute changes.
        /// </summary>
        /// <returns>True if rollback went OK.</returns>
        public bool Rollback()
        {
            if (_homeDrawingViewModel.SelectedFloorViewModel != _fvm)
            {
                _homeDrawingViewModel.SelectedFloorViewModel = _fvm;
            }
            // Undo removes the connection the same way ConnectionDeleteCommand.Execute does, so
            // the two commands mirror each other.
            if (_sourceType == VectorSubElementType.In)
                _homeDrawingViewModel.RemoveInputConnection(_veId, _vseName, false);
            else
            {
                _homeDrawingViewModel.RemoveInputConnection(_input.TargetId, _input.TargetVSEName, false);
            }
            return true;
        }

        /// <summary>
        /// Creates a connection.
        /// </summary>
        /// <returns>True if execute went OK.</returns>
        public bool Execute()
        {
            if (_homeDrawingViewModel.SelectedFloorViewModel != _fvm)
            {
                _homeDrawingViewModel.SelectedFloorViewModel = _fvm;
            }
            // Ids are looked up from the GUIDs on every redo, so a redo after the elements were
            // recreated still reaches the current objects.
            _input.SourceId = _homeDrawingViewModel.Objects[_srcGuid];
            _input.TargetId = _homeDrawingViewModel.Objects[_targetGuid];
            // Like the delete rollback, this uses the source and target types given at
            // construction.
            MemCellsConnection newConnection = _homeDrawingViewModel.Correlations.EstablishConnection(_input.SourceId, _input.TargetId, _sourceType, _targetType,
                    _input.SourceMemCellId, _input.TargetMemCellId, _input.SourceVSEName, _input.TargetVSEName, _input.MemPointsPosition, _input.VEMoved, _input.LineColor, _input.BrushSize, _input.LineDescription, _input.DescriptionAlwaysVisible, true);
            _homeDrawingViewModel.Events.SuggestInvalidateForAdded(newConnection);

            return true;
        }


        #endregion
    }
}
