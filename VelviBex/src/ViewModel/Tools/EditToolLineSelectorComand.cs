using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using VelviBex.ViewModel;
using VelviBex.ViewModel.Tools;
using VelviBex.ViewModel.Tools.UndoRedo;
using VelviBex.Utils;
using VelviBex.Model;

namespace VelviBex.ViewModel.Tools
{
    /// <summary>
    /// Undo/Redo class responsibly of changing properties and position of connections. Has implemented the 
    /// <see cref="IOperationCommand"/> interface.
    /// </summary>
    internal class EditToolLineSelectorComand : IOperationCommand
    {
        /// <summary>
        /// Reference to the main ViewModel of the floor where the connection with main points to be change are located.
        /// </summary>
        private readonly HomeDrawingViewModel _vm;

        /// <summary>
        /// Points list of points that represent the previous position of the connection.
        /// </summary>
        private readonly List<Point> _previouspoints;

        /// <summary>
        /// Points list of points that represent the new position of the connection to be changed.
        /// </summary>
        private readonly List<Point> _newpoints;

        /// <summary>
        /// Point that represent the start of the connection line.
        /// </summary>
        private readonly Point _startPoint;

        /// <summary>
        /// Point that represent the end of the connection line.
        /// </summary>
        private readonly Point _endPoint;

        /// <summary>
        /// A string that represent the new properties of the connection line. Field used for the connection line
        /// description.
        /// </summary>
        private readonly string _newTag;

        /// <summary>
        /// A string that represent the previous properties of the connection line. Field used for the connection line
        /// description.
        /// </summary>
        private readonly string _previousTag;
        
        /// <summary>
        /// Value in Pixels that represent the size of the wide of the line brush. Should be higher than 0. 
        /// </summary>
        private readonly double _newThicknessBrush;

        /// <summary>
        /// Value in Pixels that represent the size of the wide of the previous line brush. Should be higher than 0 (for consistency).
        /// </summary>
        private readonly double _previousThicknessBrush;

        /// <summary>
        /// Color that represent the new color of the connection line.
        /// </summary>
        private readonly Color _newColor;

        /// <summary>
        /// Color that represent the previous color of the connection line.
        /// </summary>
        private readonly Color _previousColor;
        /// <summary>
        /// Field that represent the new especial description behaviour of the connection description. If True, the
        /// connection description will never appear behind the connection line.
        /// </summary>
        private readonly bool _newAnchorTag;

        /// <summary>
        /// Field that represent the previous especial description behaviour of the connection description. If True, the
        /// connection description will never appear behind the connection line.
        /// </summary>
        private readonly bool _previousAnchorTag;

        /// <summary>
        /// Default class constructor.
        /// </summary>
        /// <param name="vm">Value for <see cref="_vm"/></param>
        /// <param name="newPoints">Value for <see cref="_newpoints"/></param>
        /// <param name="previousPoints">Value for <see cref="_previouspoints"/></param>
        /// <param name="startPoint">Value for <see cref="_startPoint"/></param>
        /// <param name="endPoint">Value for <see cref="_endPoint"/></param>
        /// <param name="newColor">Value for <see cref="_newColor"/></param>
        /// <param name="previousColor">Value for <see cref="_previousColor"/></param>
        /// <param name="newThicknessBrush">Value for <see cref="_newThicknessBrush"/></param>
        /// <param name="previousThicknessBrush">Value for <see cref="_previousThicknessBrush"/></param>
        /// <param name="newTag">Value for <see cref="_newTag"/></param>
        /// <param name="previousTag">Value for <see cref="_previousTag"/></param>
        /// <param name="newAnchorTag">Value for <see cref="_newAnchorTag"/></param>
        /// <param name="previousAnchorTag">Value for <see cref="_previousAnchorTag"/></param>
        public EditToolLineSelectorComand(
            HomeDrawingViewModel vm, 
            List<Point> newPoints, 
            List<Point> previousPoints, 
            Point startPoint, 
            Point endPoint, 
            Color newColor, 
            Color previousColor, 
            double newThicknessBrush, 
            double previousThicknessBrush,
            string newTag,
            string previousTag,
            bool newAnchorTag,
            bool previousAnchorTag)
        {
            // The point lists are kept by reference. If a caller changes them later, the values
            // applied by Execute and Rollback change too.
            this._vm = vm;
            this._newpoints = newPoints;
            this._previouspoints = previousPoints;
            this._startPoint = startPoint;
            this._endPoint = endPoint;
            this._newTag = newTag;
            this._previousTag = previousTag;
            this._newThicknessBrush = newThicknessBrush;
            this._previousThicknessBrush = previousThicknessBrush;
            this._newColor = newColor;
            this._previousColor = previousColor;
            this._newAnchorTag = newAnchorTag;
            this._previousAnchorTag = previousAnchorTag;
        }
        #region IOperationCommand members

        /// <summary>
        /// See <see cref="IOperationCommand"/>, <see cref="IOperationCommand.Execute"/>.
        /// </summary>
        /// <returns></returns>
        public bool Execute()        
        {
            if (_vm.Correlations.Connections != null)
            {
                foreach (var connection in _vm.Correlations.Connections)
                {
                    // Every connection whose endpoints match is updated, not just the first one
                    // found.
                    foreach (var allConnection in connection.Value.AllConnections)
                    {
                        // Endpoints are matched in either direction, so a line stored as
                        // target-to-source is still found.
                        if (allConnection.MemPositionOfSourcePoint == _startPoint &&
                               allConnection.MemPositionOfTargetPoint == _endPoint ||
                               allConnection.MemPositionOfSourcePoint == _endPoint &&
                               allConnection.MemPositionOfTargetPoint == _startPoint)
                        {
                            // An empty list leaves the existing intermediate points unchanged
                            // instead of clearing the route.
                            if (_newpoints.Count>0)
                            {
                                allConnection.MemPointsPosition.Clear();
                                allConnection.MemPointsPosition.AddRange(_newpoints);
                            }

                            allConnection.LineColor = _newColor;

                            // A null tag keeps the current description. Color, thickness and
                            // anchor are always overwritten.
                            if(_newTag != null)
                                allConnection.LineDescription = _newTag;

                            allConnection.BrushSize = _newThicknessBrush;

                            allConnection.DescriptionAlwaysVisible = _newAnchorTag;

                            // Each changed connection is redrawn separately.
                            _vm.Events.SuggestInvalidateForRefresh( allConnection );
                        }
                    }
                }
            }
            // Returns true even when no connection matched or Connections is null.
            return true;
        }

        /// <summary>
        /// See <see cref="IOperationCommand"/>, <see cref="IOperationCommand.Rollback"/>.
        /// </summary>
        /// <returns></returns>
        public bool Rollback()
        {
            // Mirror of Execute using the previous values. The points are restored whenever Execute
            // replaced them; the description is not restored when its stored value is null.
            if (_vm.Correlations.Connections != null)
            {
                foreach (var connection in _vm.Correlations.Connections)
                {
                    foreach (var allConnection in connection.Value.AllConnections)
                    {
                        if (allConnection.MemPositionOfSourcePoint == _startPoint &&
                               allConnection.MemPositionOfTargetPoint == _endPoint ||
                               allConnection.MemPositionOfSourcePoint == _endPoint &&
                               allConnection.MemPositionOfTargetPoint == _startPoint)
                        {
                          
                                if (_previouspoints.Count > 0 || _newpoints.Count > 0)
                                {
                                        allConnection.MemPointsPosition.Clear();
                                        allConnection.MemPointsPosition.AddRange(_previouspoints);
                                }

                                allConnection.LineColor = _previousColor;
                                if (_previousTag != null)
                                {
                                    allConnection.LineDescription = _previousTag;
                                }
                                allConnection.BrushSize = _previousThicknessBrush;
                                allConnection.DescriptionAlwaysVisible = _previousAnchorTag;
                                _vm.Events.SuggestInvalidateForRefresh( allConnection );
                        }
                    }
                }
            }
            return true;
        }

        #endregion

    }

}
