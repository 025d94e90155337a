/*
 * Keeps copied drawing elements together with their connections so they can be pasted later, and
 * provides an undoable paste command. PutElement stores a snapshot of an element and its
 * connections in the internal list. GetAllElements hands out fresh copies of the stored elements
 * on each call. ClipboardPasteCommand assigns such a list to the selected floor and pastes it
 * through EditToolPointer. Both copying paths go through CopyVeInVdPropertiesValues, so every
 * stored or returned element carries ObjectId 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using VelviBex.Mediator;
using VelviBex.Model;
using VelviBex.ViewModel.Tools.UndoRedo;
using WELLERO.Model;

namespace VelviBex.ViewModel.Tools.Clipboard
{
    class BrinotiaClipboard
    {
        /// <summary>
        /// Entries in insertion order; the capacity of 10 given in the constructor only presizes
        /// the list and does not limit how many entries it holds.
        /// </summary>
        private List<ClipboardContent> VeProps { get; set; }
        private VEInVDPropertiesFactory Factory { get; set; }
        private HomeDrawingViewModel ParentVm { get; set; }

        public BrinotiaClipboard(HomeDrawingViewModel parentVM)
        {
            VeProps = new List<ClipboardContent>(10);
            Factory = new VEInVDPropertiesFactory {ParentHomeDrawingViewModel = parentVM};
            ParentVm = parentVM;
        }

        // New method to put back a saved element
        public void PutElement(VEInVDProperties props, List<MemCellsConnection> connections)
        {
            // The values go into a new VEInVDProperties, so the clipboard entry is a separate
            // object from the one passed in.
            VEInVDProperties copy = new VEInVDProperties();
            CopyVeInVdPropertiesValues(props, copy, false);
            List<MemCellsConnection> newconnections = new List<MemCellsConnection>();
            if (connections != null)
            {
                foreach (var connection in connections)
                {
                    // Points are rebuilt one by one so the new connection gets its own list
                    // instead of sharing connection.MemPointsPosition.
                    List<Point> newPoints = new List<Point>();
                    foreach (Point p in connection.MemPointsPosition)
                    {
                        newPoints.Add(new Point(p.X,p.Y));
                    }
                    // The new connection keeps the ids, names, GUIDs, color, size and description
                    // of the original but is bound to the parent view model's Correlations.
                    var newConnection = new MemCellsConnection(
                        connection.VisualRepresentationId,ParentVm.Correlations,connection.SourceId,connection.TargetId,
                        connection.SourceMemCellId,connection.TargetMemCellId,connection.SourceVSEName,connection.TargetVSEName,
                        connection.LineColor,connection.BrushSize,connection.LineDescription,
                        connection.DescriptionAlwaysVisible,newPoints,
                        false,connection.IsRichConnection) {SrcGuid = connection.SrcGuid, DestGuid = connection.DestGuid};
                    newconnections.Add(newConnection);
                }
            }
            
            // Guid is found by scanning ParentVm.Objects for the entry whose value equals
            // props.ID; First throws InvalidOperationException if there is none, and then nothing
            // is added.
            VeProps.Add(new ClipboardContent
                            {
                                Object = copy,
                                Connections = newconnections,
                                OriginalId = props.VisualRepresentationId,
                                TopLeft = props.FixedBoundingRect.TopLeft,
                                BottomRight = props.FixedBoundingRect.BottomRight,
                                Floor = ParentVm.SelectedFloorViewModel,
                                Guid = ParentVm.Objects.Where(p => p.Value == props.ID).Select(p => p.Key).First()
                            });
        }

        /// <summary>
        /// Copies the visual properties through CloneAsVEProperties and the listed ROM object
        /// fields onto copy. ObjectId is always set to 0, and Tag ends up 0 because it is
        /// overwritten after being copied.
        /// </summary>
        internal static void CopyVeInVdPropertiesValues(VEInVDProperties props, VEInVDProperties copy, bool fromDeleted)
        {
            copy.AttachVEProperties(props.VE.CloneAsVEProperties());
            copy.StandardROMObjectProperties.RouterID = props.StandardROMObjectProperties.RouterID;
            copy.StandardROMObjectProperties.NetworkID = props.StandardROMObjectProperties.NetworkID;

            // The copy never inherits the source's ObjectId; the paste command sets it to 0 again
            // before every paste.
            copy.StandardROMObjectProperties.ObjectId = 0;

            copy.StandardROMObjectProperties.ParentId = props.StandardROMObjectProperties.ParentId;
            copy.StandardROMObjectProperties.PosX = props.StandardROMObjectProperties.PosX;
            copy.StandardROMObjectProperties.PosY = props.StandardROMObjectProperties.PosY;
            copy.StandardROMObjectProperties.Preset = props.StandardROMObjectProperties.Preset;
            copy.StandardROMObjectProperties.Tag = props.StandardROMObjectProperties.Tag;
            copy.StandardROMObjectProperties.NodeID = props.StandardROMObjectProperties.NodeID;
            copy.StandardROMObjectProperties.Tag = 0;
            copy.VE.Preset = props.VE.Preset;
        }

        public void Clear()
        {
            VeProps.Clear();
        }

        /// <summary>
        /// Each call builds new ClipboardContent objects with freshly copied element properties, so
        /// two pastes of the same clipboard do not share element objects. The connection objects
        /// are shared with the stored entries, only the list holding them is new, and Floor is not
        /// set.
        /// </summary>
        internal List<ClipboardContent> GetAllElements()
        {
            var result = new List<ClipboardContent>();
            foreach (var obj in VeProps)
            {
                VEInVDProperties copy = new VEInVDProperties();
                CopyVeInVdPropertiesValues(obj.Object, copy, false);
                var content = new ClipboardContent {Object = copy, OriginalId = obj.OriginalId,
                    TopLeft = obj.TopLeft, BottomRight = obj.BottomRight, Connections = new List<MemCellsConnection>(),Guid = obj.Guid};
                if (obj.Connections != null)
                {
                    foreach (var con in obj.Connections)
                    {
                        content.Connections.Add(con);
                    }
                }
                result.Add(content);
            }
            return result;
        }

        /// <summary>
        /// Implements IOperationCommand so UndoRedoManager can replay and roll back a paste.
        /// </summary>
        public class ClipboardPasteCommand : IOperationCommand
        {
            private readonly HomeDrawingViewModel _vm;
            private readonly Point _pointerPosition;
            private readonly List<ClipboardContent> _allElements;
            private readonly EditToolPointer _sender;
            private FloorViewModel _floorViewModel;

            public ClipboardPasteCommand(HomeDrawingViewModel vm, Point pointerPosition, List<ClipboardContent> allElements, EditToolPointer sender)
            {
                _vm = vm;
                _pointerPosition = pointerPosition;
                // The entries themselves are not copied: their Floor is overwritten with the
                // selected floor, which also changes the objects in the caller's list.
                _allElements = new List<ClipboardContent>();
                foreach (var a in allElements)
                {
                    a.Floor = vm.SelectedFloorViewModel;
                    _allElements.Add(a);
                }
                _sender = sender;
                // Remembered so Rollback removes the elements from the floor they were pasted
                // onto, even if another floor is selected by then.
                _floorViewModel = vm.SelectedFloorViewModel;
            }

            public bool Execute()
            {
                foreach (var clip in _allElements)
                {
                    // ObjectId is cleared on every run, so a redo after a rollback pastes the same
                    // objects again starting from ObjectId 0.
                    clip.Object.StandardROMObjectProperties.ObjectId = 0;
                }

                EditToolPointer.PasteElementsFromClipboard(_vm, _pointerPosition, _allElements, true);
                return true;
            }

            public bool Rollback()
            {
                // The stored floor is selected first because the removal call works on the
                // currently selected floor.
                _vm.SelectedFloorViewModel = _floorViewModel;
                foreach (var clip in _allElements)
                {
                    _vm.RemoveVectorElementFromCurrentlySelectedFloor(clip.Object);
                }
                return true;
            }
        }
    }
}
