/*
 * Handles drag-and-drop onto the floor drawing canvas and the mouse wheel over the view, both
 * through the HomeDrawingViewModel held in DataContext. DragOver works out whether the pointer is
 * over a mobile grid cell and whether that cell accepts the dragged protocol. It stores both
 * answers in two fields that Drop then reads, so Drop relies on a DragOver having run for the same
 * drag. Dropped data is either text holding a key, parsed by ParseKey, or a serialized element,
 * and a key of class 0 opens an add-module dialog first. The wheel scrolls or, with Control, zooms
 * through commands on the application view model.
 */
using System;
using System.Windows;
using System.Windows.Input;
using VelviBex.Mediator;
using VelviBex.Model;
using VelviBex.ViewModel;
using VelviBex.ViewModel.MainWorkArea;
using System.Windows.Controls;
using VelviBex.Canvas;
using WELLERO.Model;
using VelviBex.AddModule;
using VelviBex.AddModule.ViewModel;
using VelviBex.AddModule.Model;
using Key = VelviBex.Model.VectorElementsManager.Key;



namespace VelviBex.View
{
    // --------------------------- FloorMainView class --------------------------
    public partial class FloorMainView
    {

        /// <summary>
        /// Written through the out argument of MarkMobileGridCellIfPointIsOverOne during DragOver;
        /// Drop refuses a drop over a mobile grid cell while this is false, then sets it back to
        /// true.
        /// </summary>
        private bool allowDrop = true;
        /// <summary>
        /// Whether the last DragOver position was over the selected floor's mobile grid; only when
        /// this is true does Drop consult allowDrop.
        /// </summary>
        private bool isOverMobile = false;

        //-----------------------------constructor-------------------
        //------------------------------------------------------------
        public FloorMainView()
        {
            InitializeComponent();

            // PreviewMouseWheel is a tunnelling event, so this view sees the wheel before the
            // scroll viewer and child controls do.
            PreviewMouseWheel += FloorMainView_PreviewMouseWheel;
        }

        //================================================= Handlers region =================================================

        private void HCMainCanvas_DragOver(object sender, DragEventArgs e)
        {
            var viewModel = (HomeDrawingViewModel)DataContext;

            // A floor that refuses drops ends handling before any notification; with no selected
            // floor this check is skipped.
            if (viewModel.SelectedFloorViewModel != null && !viewModel.SelectedFloorViewModel.IsDropAllowed()) return;

            IDataObject data = e.Data;

            // Only the two formats read below are handled; any other drag leaves both fields as
            // they were.
            if (!(data.GetDataPresent(DataFormats.Text) || data.GetDataPresent(DataFormats.Serializable))) return;

            // Colleagues are told of the drag-over on every event that passes the checks above,
            // even when no floor is selected.
            Mediator.Mediator.NotifyColleagues("DragOverHCMainCanvas", true);

            HcMainCanvas homeDrawingCanvas = (HcMainCanvas)sender;

            // The position is relative to the canvas, the same frame Drop uses when placing the
            // element.
            Point mousePosition = e.GetPosition(homeDrawingCanvas);

            if (viewModel.SelectedFloorViewModel == null) return;

            isOverMobile = viewModel.SelectedFloorViewModel.IsOverMobileGrid(mousePosition, true);

            if (data.GetDataPresent(DataFormats.Text))
            {
                // Unparsable text returns early, so allowDrop keeps the value left by an earlier
                // DragOver.
                Key? dragKey = ParseKey(data.GetData(DataFormats.Text));
                if (dragKey == null) return;
                // The key's protocol, as a string, decides whether the cell under the pointer
                // accepts it; the answer lands in allowDrop.
                viewModel.SelectedFloorViewModel.MarkMobileGridCellIfPointIsOverOne(mousePosition, true, dragKey.Value.Protocol.ToString(), out allowDrop);
            }
            else if (data.GetDataPresent(DataFormats.Serializable))
            {
                VEInVDProperties vectorElement = data.GetData(DataFormats.Serializable) as VEInVDProperties;
                viewModel.SelectedFloorViewModel.MarkMobileGridCellIfPointIsOverOne(mousePosition, true, vectorElement.VE.Protocol.ToString(), out allowDrop);
            }
        }

        /// <summary>
        /// Expects "number;text", e.g. "3;abc" gives Key(3, "abc"). Text without ';', a
        /// non-numeric first part or a non-string gives null.
        /// </summary>
        private Key? ParseKey(object data)
        {
            string keyString = data as string;
            var simpleKey = keyString?.Split(';');
            int keyClass;
            // Parts after the second are ignored: "3;abc;x" gives Key(3, "abc").
            if (simpleKey == null || simpleKey.Length < 2 || !Int32.TryParse(simpleKey[0], out keyClass)) return null;
            return new Key(keyClass, simpleKey[1]);
        }

        private void HCMainCanvas_Drop(object sender, DragEventArgs e)
        {
            var viewModel = (HomeDrawingViewModel)DataContext;

            if (viewModel.SelectedFloorViewModel == null) return;

            // The floor's own refusal is checked before the mobile-grid state, and a hint is shown
            // for two seconds.
            if (!viewModel.SelectedFloorViewModel.IsDropAllowed())
            {
                Mediator.Mediator.NotificationMessageSend(Model.NotificationMessages.Hints.DropNotAllowedHere(TimeSpan.FromSeconds(2)));
                return;
            }

            HcMainCanvas homeDrawingCanvas = (HcMainCanvas)sender;

            Point mousePosition = e.GetPosition(homeDrawingCanvas);
            // Uses the state left by the last DragOver; resetting allowDrop afterwards keeps a
            // stale false from blocking the next drag.
            if (isOverMobile && !allowDrop)
            {
                viewModel.SelectedFloorViewModel.ClearMobileGridCellMarkers();
                Mediator.Mediator.NotificationMessageSend(Model.NotificationMessages.Hints.DropNotAllowedHere(TimeSpan.FromSeconds(2)));
                allowDrop = true;
                return;
            }

            IDataObject data = e.Data;
            if (data.GetDataPresent(DataFormats.Text))
            {
                string keyString = data.GetData(DataFormats.Text) as string;
                Key? parsedKey = ParseKey(keyString);
                if (parsedKey == null) return;
                Key key = parsedKey.Value;
                // Class 0 means the element is configured in an add-module dialog before
                // placement; any other class is added directly from the key.
                if (key.Class == 0)
                {
                    var parent = viewModel.ParentViewModel as ProjectViewModel;
                    var parentMain = parent.ParentViewModel as ApplicationMainViewModel;
                    // The dialog receives the key's protocol; setting Owner keeps it above this
                    // view's window.
                    AddModuleView addModuleView = new AddModuleView(parentMain, key.Protocol);
                    addModuleView.Owner = Window.GetWindow(this);
                    BaseAddModuleViewModel vmodel = addModuleView.ViewModel;
                    // The model is taken before the dialog is shown and read after it closes, when
                    // it holds the user's choices.
                    BaseAddModuleModel model = vmodel.Model;
                    if (addModuleView.ShowDialog() == true)
                    {
                        // A replace action adds nothing here; otherwise the element goes to the
                        // system floor or to the drop point.
                        if (model.Action != AddModuleActions.replace)
                        {
                            if (model.ToSystemFloor)
                                parent.HomeDrawingViewModel.AddToSystemFloor(model.VeInVD, false);
                            else
                                parent.HomeDrawingViewModel.SelectedFloorViewModel.AddVectorElementAtPosition(model.VeInVD, mousePosition);
                        }
                    }



                }
                else
                {
                    viewModel.SelectedFloorViewModel.AddVectorElementAtPosition(key, mousePosition);
                }
            }
            else if (data.GetDataPresent(DataFormats.Serializable))
            {
                // A serialized drag carries a VEInVDProperties that is added as it is.
                VEInVDProperties vectorElement = data.GetData(DataFormats.Serializable) as VEInVDProperties;
                viewModel.SelectedFloorViewModel.AddVectorElementAtPosition(vectorElement, mousePosition);
            }
        }

        //--------respond to the mouse wheel
        private void FloorMainView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var viewModel = (HomeDrawingViewModel)DataContext;
            // The application view model sits two parents up; it is resolved on every wheel event,
            // even when no zoom follows.
            var appModel = (ApplicationMainViewModel)viewModel.ParentViewModel.ParentViewModel;
            // Keyboard.Modifiers is compared as a whole, so combinations such as Control+Shift
            // match no case and fall to default.
            switch (Keyboard.Modifiers)
            {
                case ModifierKeys.None:
                    {
                        // A negative Delta (wheel turned toward the user) scrolls down one line.
                        if (e.Delta < 0)
                        {
                            scrollViewer.LineDown();
                        }
                        else
                        {
                            scrollViewer.LineUp();
                        }
                        break;
                    }
                case ModifierKeys.Alt:
                    {
                        break;
                    }
                case ModifierKeys.Control:
                    {
                        if (e.Delta > 0)
                        {
                            // Zooming goes through the commands, so whatever limits their
                            // CanExecute applies are respected.
                            if (appModel.IncreaseZoomCommand.CanExecute(null))
                                appModel.IncreaseZoomCommand.Execute(null);
                        }
                        else
                        {
                            if (appModel.DecreaseZoomCommand.CanExecute(null))
                                appModel.DecreaseZoomCommand.Execute(null);
                        }
                        break;
                    }
                case ModifierKeys.Shift:
                    {
                        // With Shift, a negative Delta scrolls right one line.
                        if (e.Delta < 0)
                        {
                            scrollViewer.LineRight();
                        }
                        else
                        {
                            scrollViewer.LineLeft();
                        }
                        break;
                    }
                case ModifierKeys.Windows:
                    {
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
            // Marking every wheel event handled, including the ignored modifiers, stops the scroll
            // viewer and child controls from scrolling on their own.
            e.Handled = true;
        }

    }
}
