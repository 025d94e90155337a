/*
 * Renders a floor drawing on a WPF canvas that sits directly inside a ScrollViewer and serves as
 * the view side of a HomeDrawingViewModel. Visuals built from the model are cached per floor and
 * per visual representation id in _iAllVisuals. The selected floor's visuals are mirrored into
 * _iDovse in ascending DisplayZOrderPriority, and that list is what gets drawn. Mouse input goes
 * to the view model as pointer calls, and the view model drives the canvas back through its event
 * broker, which is wired up on each DataContext change: invalidations update the cache, while
 * other events scroll, snap the cursor, open modal dialogs or the context menu, and draw hint or
 * drag previews in an adorner layer. Zooming first resizes the canvas and applies a quick
 * ScaleTransform, then a 2-second timer redraws the cached visuals at the real scale.
 */
using System.Linq;

namespace VelviBex.Canvas
{
    public class HcMainCanvas : ALDADEX.Canvas.SingleVectorSubElementCanvas
    {
        /// <summary>
        /// Cache of every visual built so far, keyed first by floor ObjectId and then by
        /// VisualRepresentationId; each list holds the visuals that one representation produced.
        /// Floors other than the selected one stay cached, so switching floors only re-sorts
        /// existing visuals instead of rebuilding them. A memory-cell connection can have lists
        /// under several floors, one for each floor its visuals are tagged with.
        /// </summary>
        private readonly System.Collections.Generic.IDictionary<int, System.Collections.Generic.IDictionary<int, System.Collections.Generic.IList<WELLERO.Visuals.DisplayOnly.DisplayOnlyVisual>>> _iAllVisuals;
        /// <summary>
        /// The element whose visual list is drawn; it is also handed to the base class as iVSE. Its
        /// list holds only the selected floor's visuals plus snap guidelines. It stays in ascending
        /// DisplayZOrderPriority because of the insert positions the Process methods compute.
        /// </summary>
        private readonly WELLERO.VectorSubElements.DisplayOnlyVectorSubElement _iDovse;
        /// <summary>
        /// Position and button that T_Tick replays to the view model as a pointer-down.
        /// </summary>
        private System.Windows.Point _p;
        private VelviBex.Utils.PointerButtonsEnum _pb;
        /// <summary>
        /// RealDrawingSize the canvas was last sized for. vm_InvalidateSuggested compares the
        /// current size against it, with a 0.00001 tolerance, to tell a zoom apart from an ordinary
        /// change list.
        /// </summary>
        private double _iOldDrawingSize;
        /// <summary>
        /// Scroll distance actually applied by the previous pan on each axis, carried into the next
        /// pan vector by vm_PanByVectorSuggested; after clamping at an edge it is smaller than what
        /// was asked for.
        /// </summary>
        private double _iLastHorizontalPan;
        private double _iLastVerticalPan;
        /// <summary>
        /// Floor visuals picked out by the last hint; null when no hint is running.
        /// </summary>
        private System.Collections.Generic.List<WELLERO.Visuals.DisplayOnly.DisplayOnlyVisual> _iAnimatedVisuals;
        /// <summary>
        /// One-shot timer for the slow, full-quality redraw after zooming; each resize restarts it,
        /// so it fires 2 seconds after the last zoom step.
        /// </summary>
        private readonly System.Windows.Threading.DispatcherTimer _iHighQualityRedrawTimer;
        /// <summary>
        /// Mobile display whose cell is marked while the context menu is open, kept so the Closed
        /// handler can unmark it; null otherwise.
        /// </summary>
        private WELLERO.Model.MobileDisplayProperties _mobileDisplayPropertiesForCurrentContextMenu;
        /// <summary>
        /// Single context menu reused for every opening; ProcessContextMenu clears and refills its
        /// items each time.
        /// </summary>
        private readonly System.Windows.Controls.ContextMenu _iContextMenu;

        /// <summary>
        /// Vertical (x) and horizontal (y) snap guideline currently shown, or null when that axis
        /// is not snapping.
        /// </summary>
        private HcMainCanvas.SnapHelper _iXSnapGuideline;
        private HcMainCanvas.SnapHelper _iYSnapGuideline;

        /// <summary>
        /// Adorners currently placed on a layer: the hint adorner or the drag-preview adorners. The
        /// hint and drag code share this list, and stopping either one empties it.
        /// </summary>
        private readonly System.Collections.Generic.List<MovedObjectAdorner> _iAdorner;
        /// <summary>
        /// Adorner layer the drag adorners were added to, kept so they can be removed later; null
        /// after a drag stops.
        /// </summary>
        private System.Windows.Documents.AdornerLayer _iLayer;
        /// <summary>
        /// Mouse position in AdornerScope coordinates at the last drag step; vm_MoveInAdornerLayer
        /// moves the preview by the difference to the new position.
        /// </summary>
        private double _iLastGlobalMousePosX;
        private double _iLastGlobalMousePosY;

        /// <summary>
        /// True while a modal dialog opened by this canvas is showing; vm_VETooltipSuggested skips
        /// tooltip updates while it is set, and each path that sets it clears the current tooltip
        /// first.
        /// </summary>
        private bool _iEditorIsShown;

        /// <summary>
        /// The keyboard overrides only pass events on to the base class; the canvas adds no key
        /// handling of its own.
        /// </summary>
        protected override void OnPreviewKeyUp(System.Windows.Input.KeyEventArgs e)
        {
            base.OnPreviewKeyUp(e);
        }

        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            base.OnKeyDown(e);
        }

        protected override void OnKeyUp(System.Windows.Input.KeyEventArgs e)
        {
            base.OnKeyUp(e);
        }

        /// <summary>
        /// Windows Forms timer with a 15 ms interval; its tick stops it and replays a stored
        /// pointer-down, and a double-click in OnMouseDown stops it first.
        /// </summary>
        private readonly System.Windows.Forms.Timer _t = new System.Windows.Forms.Timer { Interval = 15 };
        /// <summary>
        /// DTP.Scale at the last resize. The ratio of the new scale to this one rescales the scroll
        /// offsets; for example, offset 400 at scale 1 becomes 800 at scale 2.
        /// </summary>
        private double _iOldScale = 1.0;
        /// <summary>
        /// Scale before the current burst of zoom steps. It is captured only while the redraw timer
        /// is idle, so quick steps from 1 to 1.5 to 2 keep 1 here, and the redraw then scales
        /// editable on-screen visuals by 2 / 1 = 2 in one go.
        /// </summary>
        private double _iBeforeChangeScale = 1.0;
        /// <summary>
        /// Scale the cached visuals were last fully drawn at; the quick preview transform is
        /// DTP.Scale divided by this.
        /// </summary>
        private double _iVisualsCurrentScale = 1.0;
        /// <summary>
        /// Index of the mobile display cell marked for the open context menu, or -1 when none is
        /// marked.
        /// </summary>
        private int _markedMobileCellIndex = -1;

        /// <summary>
        /// The display element is created here and handed to the base class as iVSE, so it exists
        /// before DataContextChanged or any broker event can touch it. FindResource throws when a
        /// key is missing, so ContextMenuStyle must be reachable from the canvas when it is
        /// constructed.
        /// </summary>
        public HcMainCanvas()
        {
            _t.Tick += T_Tick;

            _iDovse = new WELLERO.VectorSubElements.DisplayOnlyVectorSubElement(this);
            iVSE = _iDovse;
            // Pre-sized for MaxFloorCount floors; each floor's inner dictionary is pre-sized to
            // MaxObjectsCount when it is created.
            _iAllVisuals = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.IDictionary<int, System.Collections.Generic.IList<WELLERO.Visuals.DisplayOnly.DisplayOnlyVisual>>>(VelviBex.Utils.Consts.MaxFloorCount);
            VeTooltipHelper = new VelviBex.View.VETooltipHelper(this);

            // Removes the dashed focus rectangle WPF would otherwise draw around the canvas when
            // it takes keyboard focus.
            FocusVisualStyle = null;

            // All view-model wiring happens in this handler, so the canvas does not react to the
            // view model until a DataContext is set.
            DataContextChanged += HCMainCanvas_DataContextChanged;
            CreateProjectionPopup();

            _iContextMenu = new System.Windows.Controls.ContextMenu
            {
                Style = (System.Windows.Style)FindResource("ContextMenuStyle"),
            };

            // Auto-scroll timer that runs every 100 ms for the life of the canvas; each tick
            // returns at once unless the mouse is captured with the left button held.
            var iAutoScrollTimer = new System.Windows.Threading.DispatcherTimer();
            iAutoScrollTimer.Tick += iAutoScrollTimer_Tick;
            iAutoScrollTimer.Interval = System.TimeSpan.FromMilliseconds(100);
            iAutoScrollTimer.Start();

            // Created stopped; UpdateSizeScrollsRunHighQualityTimer starts it after each resize.
            _iHighQualityRedrawTimer = new System.Windows.Threading.DispatcherTimer();
            _iHighQualityRedrawTimer.Tick += iHighQualityRedrawTimer_Tick;
            _iHighQualityRedrawTimer.Interval = System.TimeSpan.FromMilliseconds(2000);
            _iHighQualityRedrawTimer.Stop();

            _iAdorner = new System.Collections.Generic.List<MovedObjectAdorner>();
        }

        /// <summary>
        /// Set only in the DataContextChanged handler; the broker handlers and mouse overrides read
        /// it without null checks, so they assume a view model is already attached.
        /// </summary>
        private VelviBex.ViewModel.HomeDrawingViewModel ViewModel { get; set; }

        private VelviBex.View.VETooltipHelper VeTooltipHelper { get; }

        /// <summary>
        /// Shows the memory-cell editor modally. The tooltip is cleared and _iEditorIsShown is held
        /// true around ShowDialog, so no tooltip is shown over the dialog. Only an OK (true) result
        /// asks the view model to refresh e.VE, while the object search is refreshed after every
        /// close, cancelled or not.
        /// </summary>
        private void ProcessMemCellsEditorWindow(VelviBex.ViewModel.HomeDrawingViewModel.EventBroker.SuggestedMemCellsEditorWindowEventArgs e)
        {
            var dialog = new VelviBex.View.Dialogs.EditMemCellsDialog(e, ViewModel.Correlations, ViewModel)
            {
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner,
                Owner = System.Windows.Application.Current.MainWindow,
                DataContext = e
            };
            VeTooltipHelper.UpdateTooltip(null);
            _iEditorIsShown = true;
            var ires = dialog.ShowDialog();
            _iEditorIsShown = false;
            // ShowDialog returns a nullable bool; null and false both count as cancel.
            if (ires.HasValue && ires.Value)
                ViewModel.Events.SuggestInvalidateForRefresh(e.VE);

            //sanity for mem cell ids
            ViewModel.Correlations.RefreshObjectSearch();
        }

        /// <summary>
        /// Opens the module view in replace mode for ea.VE. The dialog is shown only when the
        /// parent view model is a ProjectViewModel; the application view model is taken from that
        /// project's parent.
        /// </summary>
        private void ProcessProgramRfmDialog(VelviBex.ViewModel.HomeDrawingViewModel.EventBroker.ProgramRFMDialogSuggestedEventArgs ea)
        {
            //get the required models
            if (ViewModel.ParentViewModel is VelviBex.ViewModel.MainWorkArea.ProjectViewModel project)
            {
                var appViewModel = project.ParentViewModel as VelviBex.ViewModel.ApplicationMainViewModel;
                var dialog =
                    new VelviBex.AddModule.AddModuleView(appViewModel, ea.VE,
                            VelviBex.AddModule.AddModuleActions.replace) { Owner = System.Windows.Application.Current.MainWindow };

                VeTooltipHelper.UpdateTooltip(null);
                _iEditorIsShown = true;
                dialog.ShowDialog();
            }

            // Reset outside the if, so the flag ends false even when no dialog was opened.
            _iEditorIsShown = false;
        }

        /// <summary>
        /// Same flow as ProcessProgramRfmDialog, with the module view opened in unregister mode.
        /// </summary>
        private void ProcessUnregisterDialog(VelviBex.ViewModel.HomeDrawingViewModel.EventBroker.UnregisterDialogSuggestedEventArgs ea)
        {
            //get the required models
            if (ViewModel.ParentViewModel is VelviBex.ViewModel.MainWorkArea.ProjectViewModel project)
            {
                var appViewModel = project.ParentViewModel as VelviBex.ViewModel.ApplicationMainViewModel;
                var dialog =
                    new VelviBex.AddModule.AddModuleView(appViewModel, ea.VE,
                            VelviBex.AddModule.AddModuleActions.unregister) { Owner = System.Windows.Application.Current.MainWindow };

                VeTooltipHelper.UpdateTooltip(null);
                _iEditorIsShown = true;
                dialog.ShowDialog();
            }

            _iEditorIsShown = false;
        }

        /// <summary>
        /// viewModel is the event sender cast with 'as'. The dialog view model gets the VE and the
        /// id generator from the event args, along with that view model.
        /// </summary>
        private void ProcessSetIdForRfm(VelviBex.ViewModel.HomeDrawingViewModel viewModel, VelviBex.ViewModel.HomeDrawingViewModel.EventBroker.SetIdForRFMDialogSuggestedEventArgs e)
        {
            var viewModelDialog = new VelviBex.ViewModel.Dialogs.RfmObjectIdSetViewModel(e.VE, e.IDGenerator, viewModel);
            var dialog = new VelviBex.View.Dialogs.RfmObjectIdSetView(viewModelDialog) { Owner = System.Windows.Application.Current.MainWindow };

            VeTooltipHelper.UpdateTooltip(null);
            _iEditorIsShown = true;
            dialog.ShowDialog();
            _iEditorIsShown = false;
        }

        /// <summary>
        /// Places the dialog's top-left corner 50 units left of and above the mouse in screen
        /// coordinates; for example, a mouse at screen (600, 400) gives Left 550 and Top 350.
        /// </summary>
        private void ProcessShowInfo(VelviBex.ViewModel.HomeDrawingViewModel.EventBroker.ShowInfoDialogSuggestedEventArgs e)
        {
            var dialog = new VelviBex.View.Dialogs.ShowInfoZWIRDialog(e.VE) { Owner = System.Windows.Application.Current.MainWindow };

            var p = PointToScreen(System.Windows.Input.Mouse.GetPosition(this));
            dialog.Left = p.X - 50;
            dialog.Top = p.Y - 50;

            VeTooltipHelper.UpdateTooltip(null);
            _iEditorIsShown = true;
            dialog.ShowDialog();
            _iEditorIsShown = false;
        }

        /// <summary>
        /// Deletes through the same EditToolPointer.DeleteVes path as the edit tool, wrapping the
        /// single VE in a list, then clears the selection on the selected floor. viewModel is the
        /// sender cast with 'as'.
        /// </summary>
        private void ProcessDelete(VelviBex.ViewModel.HomeDrawingViewModel viewModel, VelviBex.ViewModel.HomeDrawingViewModel.EventBroker.DeleteDialogSuggestedEventArgs e)
        {
            VelviBex.ViewModel.Tools.EditToolPointer.DeleteVes(viewModel, new System.Collections.Generic.List<WELLERO.Model.VEInVDProperties> { e.VE });

            // ReSharper disable once PossibleNullReferenceException
            viewModel.SelectedFloorViewModel.ClearSelectedVe();
        }

        /// <summary>
        /// Opens the memory-cell-in-VE configuration dialog at the mouse, offset 50 units up and
        /// left as in ProcessShowInfo; the same args object serves as both EditorParams and
        /// DataContext.
        /// </summary>
        private void ProcessMemCellInVePropertiesConfiguration(VelviBex.ViewModel.HomeDrawingViewModel.EventBroker.SuggestedMemCellInVEConfigurationEventArgs e)
        {
            var dialog = new VelviBex.View.Dialogs.MemCellInVEConfigurationDialog
            {
                EditorParams = e,
                Owner = System.Windows.Application.Current.MainWindow
            };

            var mouse = System.Windows.Input.Mouse.PrimaryDevice.GetPosition(this);
            dialog.Left = PointToScreen(mouse).X - 50;
            dialog.Top = PointToScreen(mouse).Y - 50;

            dialog.DataContext = e;
            VeTooltipHelper.UpdateTooltip(null);
            _iEditorIsShown = true;
            dialog.ShowDialog();
            _iEditorIsShown = false;
        }

        /// <summary>
        /// Places the dialog relative to the main window's centre: Left = window Left + width / 2 -
        /// 200 and Top = window Top + height / 2 - 120. For example, a window at (100, 50) sized
        /// 1200 x 800 gives Left 500 and Top 330. Without a main window no dialog is shown and the
        /// flag is just reset.
        /// </summary>
        private void ProcessVeDescriptionDisplayConfiguration(VelviBex.ViewModel.HomeDrawingViewModel.EventBroker.SuggestedVEDescriptionDisplayConfigurationEventArgs e)
        {
            if (System.Windows.Application.Current.MainWindow != null)
            {
                var dialog = new VelviBex.View.Dialogs.VeDescriptionDisplayConfigurationDialog
                {
                    EditorParams = e,
                    Owner = System.Windows.Application.Current.MainWindow,
                    Left = System.Windows.Application.Current.MainWindow.Left + (System.Windows.Application.Current.MainWindow.ActualWidth / 2) - 200,
                    Top = System.Windows.Application.Current.MainWindow.Top + (System.Windows.Application.Current.MainWindow.ActualHeight / 2) - 120,
                    DataContext = e
                };
                VeTooltipHelper.UpdateTooltip(null);
                _iEditorIsShown = true;
                dialog.ShowDialog();
            }
            _iEditorIsShown = false;
        }

        /// <summary>
        /// Returns the selected floor's visual dictionary and creates an empty one on first access,
        /// so reading this property can add an entry to _iAllVisuals. Returns null when there is no
        /// selected floor or floor model.
        /// </summary>
        private System.Collections.Generic.IDictionary<int, System.Collections.Generic.IList<WELLERO.Visuals.DisplayOnly.DisplayOnlyVisual>> SelectedFloorVisuals
        {
            get
            {
                if (ViewModel.SelectedFloorViewModel?.FloorModel == null)
                    return null;
                var floorId = ViewModel.SelectedFloorViewModel.FloorModel.StandardROMObjectProperties.ObjectId;
                if (!_iAllVisuals.ContainsKey(floorId))
                    _iAllVisuals.Add(floorId, new System.Collections.Generic.Dictionary<int, System.Collections.Generic.IList<WELLERO.Visuals.DisplayOnly.DisplayOnlyVisual>>(VelviBex.Utils.Consts.MaxObjectsCount));
                return _iAllVisuals[floorId];
            }
        }

        /// <summary>
        /// DataContext must be a HomeDrawingViewModel: the hard cast throws for any other type, and
        /// the DTP read that follows needs a non-null value. Unsubscribing from the old view model
        /// stops it from driving this canvas after the switch.
        /// </summary>
        private void HCMainCanvas_DataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            ViewModel = (VelviBex.ViewModel.HomeDrawingViewModel)DataContext;
            _iOldDrawingSize = ViewModel.DTP.RealDrawingSize;

            if (e.OldValue is VelviBex.ViewModel.HomeDrawingViewModel oldDrawingViewModel)
            {
                oldDrawingViewModel.PropertyChanged -= vm_PropertyChanged;
                oldDrawingViewModel.Events.InvalidateSuggested -= vm_InvalidateSuggested;
                oldDrawingViewModel.Events.PointerCaptureSuggested -= vm_PointerCaptureSuggested;
                oldDrawingViewModel.Events.PointerReleaseSuggested -= vm_PointerReleaseSuggested;
                oldDrawingViewModel.Events.CursorChangeSuggested -= vm_CursorChangeSuggested;
                oldDrawingViewModel.Events.PanByVectorSuggested -= vm_PanByVectorSuggested;
                oldDrawingViewModel.Events.ProjectionSuggested -= vm_ProjectionSuggested;
                oldDrawingViewModel.Events.ContextMenuSuggested -= vm_ContextMenuSuggested;
                oldDrawingViewModel.Events.MemCellsEditorWindowSuggested -= vm_MemCellsEditorWindowSuggested;
                oldDrawingViewModel.Events.MemCellInVEConfigurationSuggested -= vm_MemCellInVEConfigurationSuggested;
                oldDrawingViewModel.Events.VeDescriptionDisplayConfigurationSuggested -= vm_VeDescriptionDisplayConfigurationSuggested;
                oldDrawingViewModel.Events.ClearSuggested -= vm_ClearSuggested;
                oldDrawingViewModel.Events.StartHintOnVisualsSuggested -= vm_StartHintOnVisualsSuggested;
                oldDrawingViewModel.Events.StopHintOnVisualsSuggested -= vm_StopHintOnVisualsSuggested;
                oldDrawingViewModel.Events.QueryWorkAreaMousePosition -= vm_QueryWorkAreaMousePosition;
                oldDrawingViewModel.Events.QueryAppWindowMousePosition -= vm_QueryAppWindowMousePosition;
                oldDrawingViewModel.Events.StartMoveInAdornerLayer -= vm_StartMoveInAdornerLayer;
                oldDrawingViewModel.Events.MoveInAdornerLayer -= vm_MoveInAdornerLayer;
                oldDrawingViewModel.Events.StopMoveInAdornerLayer -= vm_StopMoveInAdornerLayer;
                oldDrawingViewModel.Events.SnapToGuidelines -= vm_SnapToGuidelines;
                oldDrawingViewModel.Events.CursorSnapSuggested -= vm_CursorSnapSuggested;
                oldDrawingViewModel.Events.ProgramRFMDialogSuggested -= vm_ProgramRFMDialogSuggested;
                oldDrawingViewModel.Events.UnregisterDialogSuggested -= vm_UnregisterDialogSuggested;
                oldDrawingViewModel.Events.SetIdForRFMDialogSuggested -= vm_SetIdForRFMDialogSuggested;
                oldDrawingViewModel.Events.ShowInfoDialogSuggested -= vm_ShowInfoDialogSuggested;
                oldDrawingViewModel.Events.DeleteDialogSuggested -= vm_DeleteDialogSuggested;
                oldDrawingViewModel.Events.SetRoomNameSuggested -= vm_SetRoomNameSuggested;
                oldDrawingViewModel.Events.RefreshIVisualElementsSuggested -= vm_RefreshIVisualElementsSuggested;
                oldDrawingViewModel.Events.AskForRoomDelete -= vm_AskForRoomDelete;
                oldDrawingViewModel.Events.VETooltipSuggested -= vm_VETooltipSuggested;
                oldDrawingViewModel.Events.VisualIdChangeRequest -= vm_VisualIdChangeRequest;
                oldDrawingViewModel.Events.VisualsFilterChanged -= vm_VisualsFilterChanged;
                oldDrawingViewModel.Events.VisualsOpacityChangeRequest -= vm_VisualsOpacityChangeRequest;
                oldDrawingViewModel.Events.ChooseMobileGridProperties -= vm_ChooseMobileGridProperties;
                oldDrawingViewModel.Events.ConnectionImpossible -= EventsOnConnectionImpossible;
            }

            // Each event is removed before it is added, so setting the same view model again
            // leaves one subscription per handler instead of two.
            ViewModel.PropertyChanged -= vm_PropertyChanged;
            ViewModel.PropertyChanged += vm_PropertyChanged;

            ViewModel.Events.InvalidateSuggested -= vm_InvalidateSuggested;
            ViewModel.Events.InvalidateSuggested += vm_InvalidateSuggested;

            ViewModel.Events.PointerCaptureSuggested -= vm_PointerCaptureSuggested;
            ViewModel.Events.PointerCaptureSuggested += vm_PointerCaptureSuggested;

            ViewModel.Events.PointerReleaseSuggested -= vm_PointerReleaseSuggested;
            ViewModel.Events.PointerReleaseSuggested += vm_PointerReleaseSuggested;

            ViewModel.Events.CursorChangeSuggested -= vm_CursorChangeSuggested;
            ViewModel.Events.CursorChangeSuggested += vm_CursorChangeSuggested;

            ViewModel.Events.PanByVectorSuggested -= vm_PanByVectorSuggested;
            ViewModel.Events.PanByVectorSuggested += vm_PanByVectorSuggested;

            ViewModel.Events.ProjectionSuggested -= vm_ProjectionSuggested;
            ViewModel.Events.ProjectionSuggested += vm_ProjectionSuggested;

            ViewModel.Events.ContextMenuSuggested -= vm_ContextMenuSuggested;
            ViewModel.Events.ContextMenuSuggested += vm_ContextMenuSuggested;

            ViewModel.Events.MemCellsEditorWindowSuggested -= vm_MemCellsEditorWindowSuggested;
            ViewModel.Events.MemCellsEditorWindowSuggested += vm_MemCellsEditorWindowSuggested;

            ViewModel.Events.MemCellInVEConfigurationSuggested -= vm_MemCellInVEConfigurationSuggested;
            ViewModel.Events.MemCellInVEConfigurationSuggested += vm_MemCellInVEConfigurationSuggested;

            ViewModel.Events.VeDescriptionDisplayConfigurationSuggested -= vm_VeDescriptionDisplayConfigurationSuggested;
            ViewModel.Events.VeDescriptionDisplayConfigurationSuggested += vm_VeDescriptionDisplayConfigurationSuggested;

            ViewModel.Events.ClearSuggested -= vm_ClearSuggested;
            ViewModel.Events.ClearSuggested += vm_ClearSuggested;

            ViewModel.Events.StartHintOnVisualsSuggested -= vm_StartHintOnVisualsSuggested;
            ViewModel.Events.StartHintOnVisualsSuggested += vm_StartHintOnVisualsSuggested;

            ViewModel.Events.StopHintOnVisualsSuggested -= vm_StopHintOnVisualsSuggested;
            ViewModel.Events.StopHintOnVisualsSuggested += vm_StopHintOnVisualsSuggested;

            ViewModel.Events.QueryWorkAreaMousePosition -= vm_QueryWorkAreaMousePosition;
            ViewModel.Events.QueryWorkAreaMousePosition += vm_QueryWorkAreaMousePosition;

            ViewModel.Events.QueryAppWindowMousePosition -= vm_QueryAppWindowMousePosition;
            ViewModel.Events.QueryAppWindowMousePosition += vm_QueryAppWindowMousePosition;

            ViewModel.Events.StartMoveInAdornerLayer -= vm_StartMoveInAdornerLayer;
            ViewModel.Events.StartMoveInAdornerLayer += vm_StartMoveInAdornerLayer;

            ViewModel.Events.MoveInAdornerLayer -= vm_MoveInAdornerLayer;
            ViewModel.Events.MoveInAdornerLayer += vm_MoveInAdornerLayer;

            ViewModel.Events.StopMoveInAdornerLayer -= vm_StopMoveInAdornerLayer;
            ViewModel.Events.StopMoveInAdornerLayer += vm_StopMoveInAdornerLayer;

            ViewModel.Events.SnapToGuidelines -= vm_SnapToGuidelines;
            ViewModel.Events.SnapToGuidelines += vm_SnapToGuidelines;

            ViewModel.Events.CursorSnapSuggested -= vm_CursorSnapSuggested;
            ViewModel.Events.CursorSnapSuggested += vm_CursorSnapSuggested;

            ViewModel.Events.ProgramRFMDialogSuggested -= vm_ProgramRFMDialogSuggested;
            ViewModel.Events.ProgramRFMDialogSuggested += vm_ProgramRFMDialogSuggested;

            ViewModel.Events.UnregisterDialogSuggested -= vm_UnregisterDialogSuggested;
            ViewModel.Events.UnregisterDialogSuggested += vm_UnregisterDialogSuggested;

            ViewModel.Events.SetIdForRFMDialogSuggested -= vm_SetIdForRFMDialogSuggested;
            ViewModel.Events.SetIdForRFMDialogSuggested += vm_SetIdForRFMDialogSuggested;

            ViewModel.Events.ShowInfoDialogSuggested -= vm_ShowInfoDialogSuggested;
            ViewModel.Events.ShowInfoDialogSuggested += vm_ShowInfoDialogSuggested;

            ViewModel.Events.DeleteDialogSuggested -= vm_DeleteDialogSuggested;
            ViewModel.Events.DeleteDialogSuggested += vm_DeleteDialogSuggested;

            ViewModel.Events.GroupDialogSuggested -= EventsOnGroupDialogSuggested;
            ViewModel.Events.GroupDialogSuggested += EventsOnGroupDialogSuggested;

            ViewModel.Events.SetRoomNameSuggested -= vm_SetRoomNameSuggested;
            ViewModel.Events.SetRoomNameSuggested += vm_SetRoomNameSuggested;

            ViewModel.Events.RefreshIVisualElementsSuggested -= vm_RefreshIVisualElementsSuggested;
            ViewModel.Events.RefreshIVisualElementsSuggested += vm_RefreshIVisualElementsSuggested;

            ViewModel.Events.AskForRoomDelete -= vm_AskForRoomDelete;
            ViewModel.Events.AskForRoomDelete += vm_AskForRoomDelete;

            ViewModel.Events.AskForMobileGridDelete -= vm_AskForMobileGridDelete;
            ViewModel.Events.AskForMobileGridDelete += vm_AskForMobileGridDelete;

            ViewModel.Events.VETooltipSuggested -= vm_VETooltipSuggested;
            ViewModel.Events.VETooltipSuggested += vm_VETooltipSuggested;

            ViewModel.Events.VisualIdChangeRequest -= vm_VisualIdChangeRequest;
            ViewModel.Events.VisualIdChangeRequest += vm_VisualIdChangeRequest;

            ViewModel.Events.VisualsFilterChanged -= vm_VisualsFilterChanged;
            ViewModel.Events.VisualsFilterChanged += vm_VisualsFilterChanged;

            ViewModel.Events.VisualsOpacityChangeRequest -= vm_VisualsOpacityChangeRequest;
            ViewModel.Events.VisualsOpacityChangeRequest += vm_VisualsOpacityChangeRequest;

            ViewModel.Events.ChooseMobileGridProperties -= vm_ChooseMobileGridProperties;
            ViewModel.Events.ChooseMobileGridProperties += vm_ChooseMobileGridProperties;

            ViewModel.Events.ConnectionImpossible -= EventsOnConnectionImpossible;
            ViewModel.Events.ConnectionImpossible += EventsOnConnectionImpossible;

            // Null args take the resize branch of vm_InvalidateSuggested, which sizes the canvas
            // and scroll offsets for the new view model.
            vm_InvalidateSuggested(ViewModel, null);
        }

        private void EventsOnGroupDialogSuggested(object sender, VelviBex.ViewModel.HomeDrawingViewModel.EventBroker.GroupDialogSuggestedEventArgs groupDialogSuggestedEventArgs)
        {
            System.Diagnostics.Debug.WriteLine("Clicked!");
        }

        /// <summary>
        /// Reports the failure in a blocking Windows Forms message box that uses the event's own
        /// title and message and offers only an OK button.
        /// </summary>
        private void EventsOnConnectionImpossible(object sender, VelviBex.ViewModel.HomeDrawingViewModel.EventBroker.ConnectionImpossibleEventArgs connectionImpossibleEventArgs)
        {
            System.Windows.Forms.MessageBox.Show(connectionImpossibleEventArgs.Message,
                connectionImpossibleEventArgs.Title,
                System.Windows.Forms.MessageBoxButtons.OK,
                System.Windows.Forms.MessageBoxIcon.Hand);
        }

        /// <summary>
        /// A first click (ClickCount 1) maps the right button to Auxiliary and any other button to
        /// Main, and is sent as PointerButtonDown. The second click arrives with ClickCount 2 and
        /// is sent as Doubleclick with Main, whatever button was used; higher click counts are not
        /// forwarded. A double-click therefore reaches the view model as PointerButtonDown followed
        /// by Doubleclick.
        /// </summary>
        protected override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            var p = e.GetPosition(this);
            var pb = VelviBex.Utils.PointerButtonsEnum.Main;
            System.Diagnostics.Debug.WriteLine("DOWN Number of clicks=" + e.ClickCount);

            switch (e.ClickCount)
            {
                case 1:
                    if (e.ChangedButton == System.Windows.Input.MouseButton.Right)
                        pb = VelviBex.Utils.PointerButtonsEnum.Auxiliary;
                    ViewModel.PointerButtonDown(pb, p);
                    break;
                case 2:
                    // Stops the pending replay timer so T_Tick cannot send a pointer-down after
                    // the double-click.
                    _t.Stop();
                    ViewModel.Doubleclick(pb, p);
                    break;
            }
        }

        /// <summary>
        /// One-shot: stops itself, then sends the stored button and position to the view model as a
        /// pointer-down.
        /// </summary>
        private void T_Tick(object sender, System.EventArgs e)
        {
            _t.Stop();
            ViewModel.PointerButtonDown(_pb, _p);
        }

        /// <summary>
        /// Every release is forwarded, including the one after a double-click; the right button
        /// maps to Auxiliary and all other buttons to Main.
        /// </summary>
        protected override void OnMouseUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Diagnostics.Debug.WriteLine("UP Number of clicks=" + e.ClickCount);

            var p = e.GetPosition(this);

            var pb = VelviBex.Utils.PointerButtonsEnum.Main;
            if (e.ChangedButton == System.Windows.Input.MouseButton.Right)
                pb = VelviBex.Utils.PointerButtonsEnum.Auxiliary;
            ViewModel.PointerButtonUp(pb, p);
        }

        /// <summary>
        /// Reports which button is held during the move: left wins when both are down, and None is
        /// sent when neither is.
        /// </summary>
        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            var p = e.GetPosition(this);
            var pb = VelviBex.Utils.PointerButtonsEnum.None;
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
                pb = VelviBex.Utils.PointerButtonsEnum.Main;
            else if (e.RightButton == System.Windows.Input.MouseButtonState.Pressed)
                pb = VelviBex.Utils.PointerButtonsEnum.Auxiliary;
            ViewModel.PointerMove(pb, p);
        }

        /// <summary>
        /// Reacts only to a floor change. The display list is cleared first, so it stays empty when
        /// no floor is selected, and is then refilled from the new floor's cache grouped by
        /// DisplayZOrderPriority. SortedList keeps the groups ascending, so priorities 5, 1, 5, 3
        /// are added as 1, 3, 5, 5; within one priority, visuals keep their dictionary enumeration
        /// order.
        /// </summary>
        private void vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "SelectedFloorViewModel")
                return;

            _iDovse.Clear();
            var selectedFloorVisuals = SelectedFloorVisuals;
            if (selectedFloorVisuals == null)
                return;

            var sortedList = new System.Collections.Generic.SortedList<int, System.Collections.Generic.List<WELLERO.Visuals.DisplayOnly.DisplayOnlyVisual>>();
            foreach (var visKey in selectedFloorVisuals.Keys)
                foreach (var vis in selectedFloorVisuals[visKey])
                {
                    if (!sortedList.ContainsKey(vis.DisplayZOrderPriority))
                        sortedList.Add(vis.DisplayZOrderPriority, new System.Collections.Generic.List<WELLERO.Visuals.DisplayOnly.DisplayOnlyVisual>());
                    sortedList[vis.DisplayZOrderPriority].Add(vis);
                }
            foreach (var key in sortedList.Keys)
                _iDovse.AddRange(sortedList[key]);
        }

        /// <summary>
        /// A size change larger than 0.00001, or null args such as those sent from
        /// DataContextChanged, takes the resize branch, and any change list in those args is not
        /// processed in that call. Otherwise each change is applied to the selected floor's cache
        /// and to the display list according to its state.
        /// </summary>
        private void vm_InvalidateSuggested(object sender, VelviBex.ViewModel.HomeDrawingViewModel.EventBroker.SuggestedInvalidateEventArgs e)
        {
            if (System.Math.Abs(ViewModel.DTP.RealDrawingSize - _iOldDrawingSize) > 0.00001 || (e == null))
            {
                UpdateSizeScrollsRunHighQualityTimer();
                return;
            }

            var selectedFloorVisuals = SelectedFloorVisuals;
            if (e.Changes == null || selectedFloorVisuals == null)
                return;
            foreach (var change in e.Changes)
            {
                switch (change.VisualRepresentationState)
                {
                    // Memory-cell connections can place visuals on several floors, so they go
                    // through their own add path.
                    case WELLERO.Model.VisualRepresentationState.Added:
                        //treat memcells connections
                        if (change is VelviBex.Model.MemCellsConnection)
                            ProcessAddedToCurrentFloorForMemCellsConnection(change);
                        else
                            ProcessAddedToCurrentFloor(selectedFloorVisuals, change);
                        break;
                    case WELLERO.Model.VisualRepresentationState.Moved:
                        ProcessMovedOnCurrentFloor(selectedFloorVisuals, change);
                        break;
                    case WELLERO.Model.VisualRepresentationState.Deleted:
                        ProcessDeletedIVisualRepresentation(selectedFloorVisuals, change);
                        break;
                    case WELLERO.Model.VisualRepresentationState.Hide:
                        ProcessHideIVisualRepresentation(selectedFloorVisuals, change);
                        break;
                    case WELLERO.Model.VisualRepresentationState.Show:
                        ProcessShowIVisualRepresentation(selectedFloorVisuals, change);
                        break;
                    // Refresh rebuilds from scratch: the old visuals are dropped from every floor,
                    // then fresh ones are created and inserted at the z-order position for the
                    // current priority.
                    case WELLERO.Model.VisualRepresentationState.Refresh:
                        ProcessDeletedIVisualRepresentation(selectedFloorVisuals, change);
                        ProcessAddedToCurrentFloor(selectedFloorVisuals, change);
                        break;
                }
                // Reset for every change, including states not handled by the switch.
                change.ResetRepresentationState();
            }
        }

        /// <summary>
        /// Capturing keeps mouse moves and the release coming to this canvas when the pointer
        /// leaves it during a drag; the auto-scroll tick also works only while the mouse is
        /// captured.
        /// </summary>
        private void vm_PointerCaptureSuggested(object sender, System.EventArgs e)
        {
            CaptureMouse();
        }

        private void vm_PointerReleaseSuggested(object sender, System.EventArgs e)
        {
            ReleaseMouseCapture();
        }

        private void vm_CursorChangeSuggested(object sender, VelviBex.ViewModel.HomeDrawingViewModel.EventBroker.SuggestedCursorEventArgs e)
        {
            Cursor = e.SuggestedCursor;
        }

        /// <summary>
        /// Answers the view model's query by writing the position, in canvas coordinates, back into
        /// the args.
        /// </summary>
        private void vm_QueryWorkAreaMousePosition(object sender, VelviBex.ViewModel.HomeDrawingViewModel.EventBroker.QueryWorkAreaMousePositionEventArgs e)
        {
            var p = System.Windows.Input.Mouse.PrimaryDevice.GetPosition(this);
            e.MousePos = new System.Windows.Point(p.X, p.Y);
        }

        /// <summary>
        /// Same query pattern, but relative to the application's main window.
        /// </summary>
        private void vm_QueryAppWindowMousePosition(object sender, VelviBex.ViewModel.HomeDrawingViewModel.EventBroker.QueryAppWindowMousePositionEventArgs e)
        {
            var p = System.Windows.Input.Mouse.GetPosition(System.Windows.Application.Current.MainWindow);
            e.MousePos = p;
        }

        /// <summary>
        /// Panning moves the content with the pointer, so the vector is negated into a scroll
        /// change and the previously applied pan is added on. The offsets are clamped to [0,
        /// ScrollableWidth] and [0, ScrollableHeight]. For example, offset 100, suggestion (30, 0)
        /// and last pan 0 give a new offset of 70 and a last pan of -30; a following suggestion of
        /// (10, 0) gives -10 - 30 = -40 and offset 30. The canvas's Parent must be a ScrollViewer,
        /// or the cast throws.
        /// </summary>
        private void vm_PanByVectorSuggested(object sender, VelviBex.ViewModel.HomeDrawingViewModel.EventBroker.PanByVectorEventArgs e)
        {
            var v = e.SuggestedPanVector;
            v.Negate();

            v.X += _iLastHorizontalPan;
            v.Y += _iLastVerticalPan;

            var parent = (System.Windows.Controls.ScrollViewer)Parent;
            var verticalOffset = parent.VerticalOffset;
            var horizontalOffset = parent.HorizontalOffset;
            var scrollableWidth = parent.ScrollableWidth;
            var scrollableHeight = parent.ScrollableHeight;

            var newHorizontalOffset = v.X + horizontalOffset;
            var newVerticalOffset = v.Y + verticalOffset;
            newHorizontalOffset = System.Math.Max(0, newHorizontalOffset);
            newVerticalOffset = System.Math.Max(0, newVerticalOffset);
            newHorizontalOffset = System.Math.Min(scrollableWidth, newHorizontalOffset);
            newVerticalOffset = System.Math.Min(scrollableHeight, newVerticalOffset);

            parent.ScrollToHorizontalOffset(newHorizontalOffset);
            parent.ScrollToVerticalOffset(newVerticalOffset);

            // Stores the distance really scrolled, not the requested one, so clamping at an edge
            // shrinks what is carried over. For example, offset 20 asked to move by -40 stops at 0
            // and stores -20.
            _iLastHorizontalPan = newHorizontalOffset - horizontalOffset;
            _iLastVerticalPan = newVerticalOffset - verticalOffset;
        }

        /// <summary>
        /// Null text hides and empties the popup. Otherwise the text is shown 20 units right of and
        /// below the mouse, with offsets measured from the canvas because the popup is placed
        /// Relative to it.
        /// </summary>
        private void vm_ProjectionSuggested(object sender, VelviBex.ViewModel.HomeDrawingViewModel.EventBroker.SuggestedProjectionEventArgs e)
        {
            if (e.SuggestedProjection == null)
            {
                ProjectionPopup.IsOpen = false;
                ProjectionText.Text = "";
            }
            else
            {
                ProjectionText.Text = e.SuggestedProjection;

                var mousePos = System.Windows.Input.Mouse.GetPosition(this);
                ProjectionPopup.HorizontalOffset = mousePos.X + 20;
                ProjectionPopup.VerticalOffset = mousePos.Y + 20;

                ProjectionPopup.IsOpen = true;
            }
        }

        /// <summary>
        /// The handlers from here to vm_DeleteDialogSuggested pass broker events straight to the
        /// matching Process methods; two of them pass the sender on as the view model.
        /// </summary>
        private void vm_ContextMenuSuggested(object sender, System.EventArgs e)
        {
            ProcessContextMenu();
        }

        private void vm_MemCellsEditorWindowSuggested(object sender, VelviBex.ViewModel.HomeDrawingViewModel.EventBroker.SuggestedMemCellsEditorWindowEventArgs e)
        {
            ProcessMemCellsEditorWindow(e);
        }

        private void vm_MemCellInVEConfigurationSuggested(object sender, VelviBex.ViewModel.HomeDrawingViewModel.EventBroker.SuggestedMemCellInVEConfigurationEventArgs e)
        {
            ProcessMemCellInVePropertiesConfiguration(e);
        }

        private void vm_VeDescriptionDisplayConfigurationSuggested(object sender, VelviBex.ViewModel.HomeDrawingViewModel.EventBroker.SuggestedVEDescriptionDisplayConfigurationEventArgs e)
        {
            ProcessVeDescriptionDisplayConfiguration(e);
        }

        private void vm_ProgramRFMDialogSuggested(object sender, VelviBex.ViewModel.HomeDrawingViewModel.EventBroker.ProgramRFMDialogSuggestedEventArgs e)
        {
            ProcessProgramRfmDialog(e);
        }
        private void vm_UnregisterDialogSuggested(object sender, VelviBex.ViewModel.HomeDrawingViewModel.EventBroker.UnregisterDialogSuggestedEventArgs e)
        {
            ProcessUnregisterDialog(e);
        }
        private void vm_SetIdForRFMDialogSuggested(object sender, VelviBex.ViewModel.HomeDrawingViewModel.EventBroker.SetIdForRFMDialogSuggestedEventArgs e)
        {
            ProcessSetIdForRfm(sender as VelviBex.ViewModel.HomeDrawingViewModel, e);
        }

        private void vm_ShowInfoDialogSuggested(object sender, VelviBex.ViewModel.HomeDrawingViewModel.EventBroker.ShowInfoDialogSuggestedEventArgs e)
        {
            ProcessShowInfo(e);
        }

        private void vm_DeleteDialogSuggested(object sender, VelviBex.ViewModel.HomeDrawingViewModel.EventBroker.DeleteDialogSuggestedEventArgs e)
        {
            ProcessDelete(sender as VelviBex.ViewModel.HomeDrawingViewModel, e);
        }

        /// <summary>
        /// Drops the cached visuals of every floor together with the display list, and resets the
        /// role filter to IgnoreFilter, so visuals added afterwards are filtered against that
        /// value.
        /// </summary>
        private void vm_ClearSuggested(object sender, System.EventArgs e)
        {
            _iAllVisuals.Clear();
            _iDovse.Clear();

            RolesHidden = WELLERO.Visuals.DisplayOnly.VisualRole.IgnoreFilter;
        }

        /// <summary>
        /// Handles each axis on its own. Without a value, that axis's guideline is removed from
        /// display and forgotten. With a value, the guideline is created once across the whole
        /// canvas and afterwards moved only when the coordinate changes by more than 0.00001. When
        /// SnapPointer is set, the system cursor is also moved onto the guideline or guidelines.
        /// </summary>
        private void vm_SnapToGuidelines(object sender, VelviBex.ViewModel.HomeDrawingViewModel.EventBroker.SnapToGuidelinesEventArgs e)
        {
            if (!e.X.HasValue)
            {
                if (_iXSnapGuideline?.Guideline != null)
                    _iDovse.Remove(_iXSnapGuideline.Guideline);
                _iXSnapGuideline = null;
            }
            if (!e.Y.HasValue)
            {
                if (_iYSnapGuideline?.Guideline != null)
                    _iDovse.Remove(_iYSnapGuideline.Guideline);
                _iYSnapGuideline = null;
            }

            // Built on each call but used only when a guideline is created.
            var snapGuidelinePen = new System.Windows.Media.Pen(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(128, 0, 150, 150)), 1);
            if (e.X.HasValue)
            {
                //snapping x-wise
                if (_iXSnapGuideline == null)
                {
                    _iXSnapGuideline = new SnapHelper
                    {
                        Coord = e.X.Value,
                        Guideline = new WELLERO.Visuals.DisplayOnly.DisplayOnlyLine(snapGuidelinePen, new System.Windows.Point(e.X.Value, 0),
                            new System.Windows.Point(e.X.Value, ActualHeight))
                    };
                    // Drawn before it is added so it shows at once; the new guideline then passes
                    // the change check below without an update, since Coord already holds the same
                    // value.
                    _iXSnapGuideline.Guideline.RefreshDrawing(false);
                    _iDovse.Add(_iXSnapGuideline.Guideline);
                }

                if (System.Math.Abs(e.X.Value - _iXSnapGuideline.Coord) > 0.00001)
                {
                    // The line properties are unfrozen to be moved, then refrozen and redrawn;
                    // Coord records the drawn position for the next comparison.
                    _iXSnapGuideline.Guideline.Properties.Unfreeze();
                    _iXSnapGuideline.Guideline.Properties.StartPoint = new System.Windows.Point(e.X.Value, 0);
                    _iXSnapGuideline.Guideline.Properties.EndPoint = new System.Windows.Point(e.X.Value, ActualHeight);
                    _iXSnapGuideline.Guideline.Properties.Freeze();
                    _iXSnapGuideline.Guideline.RefreshDrawing(false);
                    _iXSnapGuideline.Coord = e.X.Value;
                }
            }
            if (e.Y.HasValue)
            {
                //snapping y-wise
                if (_iYSnapGuideline == null)
                {
                    _iYSnapGuideline = new SnapHelper
                    {
                        Coord = e.Y.Value,
                        Guideline = new WELLERO.Visuals.DisplayOnly.DisplayOnlyLine(snapGuidelinePen, new System.Windows.Point(0, e.Y.Value),
                        new System.Windows.Point(ActualWidth, e.Y.Value))
                    };
                    _iYSnapGuideline.Guideline.RefreshDrawing(false);
                    _iDovse.Add(_iYSnapGuideline.Guideline);
                }

                if (System.Math.Abs(e.Y.Value - _iYSnapGuideline.Coord) > 0.00001)
                {
                    _iYSnapGuideline.Guideline.Properties.Unfreeze();
                    _iYSnapGuideline.Guideline.Properties.StartPoint = new System.Windows.Point(0, e.Y.Value);
                    _iYSnapGuideline.Guideline.Properties.EndPoint = new System.Windows.Point(ActualWidth, e.Y.Value);
                    _iYSnapGuideline.Guideline.Properties.Freeze();
                    _iYSnapGuideline.Guideline.RefreshDrawing(false);
                    _iYSnapGuideline.Coord = e.Y.Value;
                }
            }

            if (!e.SnapPointer)
                return;
            // In a checked block, a double-to-int cast of a value outside the int range throws
            // OverflowException instead of giving an unspecified result.
            checked
            {
                // Each axis starts at the current cursor position on screen, so only the snapped
                // axes move. For example, X = 120 with no Y puts the cursor at the screen x of
                // canvas point (120, 0) and keeps its current screen y.
                var xCursorSnap = (int)PointToScreen(System.Windows.Input.Mouse.GetPosition(this)).X;
                var yCursorSnap = (int)PointToScreen(System.Windows.Input.Mouse.GetPosition(this)).Y;
                if (e.X.HasValue)
                    xCursorSnap = (int)PointToScreen(new System.Windows.Point(e.X.Value, 0)).X;
                if (e.Y.HasValue)
                    yCursorSnap = (int)PointToScreen(new System.Windows.Point(0, e.Y.Value)).Y;
                VelviBex.Utils.NativeMethods.SetCursorPos(xCursorSnap, yCursorSnap);
            }
        }

        /// <summary>
        /// Scrolls so the snap point is centred in the viewport as far as the scroll range allows,
        /// then moves the system cursor there. Offsets are clamped to [0, ActualWidth -
        /// ViewportWidth] and [0, ActualHeight - ViewportHeight].
        /// </summary>
        private void vm_CursorSnapSuggested(object sender, VelviBex.ViewModel.HomeDrawingViewModel.EventBroker.SuggestedCursorSnapArgs e)
        {
            var xToSnap = e.SnapPoint.X;
            var yToSnap = e.SnapPoint.Y;

            var parent = (System.Windows.Controls.ScrollViewer)Parent;
            var viewWidth = parent.ViewportWidth;
            var viewHeight = parent.ViewportHeight;
            var maxHorizontalOffset = ActualWidth - viewWidth;
            var maxVerticalOffset = ActualHeight - viewHeight;

            // Offset that would put the point in the middle of the viewport: the point minus half
            // the viewport size.
            var hPos = xToSnap - viewWidth / 2;
            var vPos = yToSnap - viewHeight / 2;

            var px = System.Math.Max(0, hPos);
            px = System.Math.Min(maxHorizontalOffset, px);

            var py = System.Math.Max(0, vPos);
            py = System.Math.Min(maxVerticalOffset, py);

            // Example: snap (1000, 500), viewport 800 x 600, canvas 4000 x 4000 and current
            // offsets (100, 50) give hPos 600 and vPos 200, both in range, so px = 600 and py =
            // 200. The point becomes (1000 + 100 - 600, 500 + 50 - 200) = (500, 350) before
            // PointToScreen.
            xToSnap += parent.HorizontalOffset;
            yToSnap += parent.VerticalOffset;

            parent.ScrollToHorizontalOffset(px);
            parent.ScrollToVerticalOffset(py);

            xToSnap -= px;
            yToSnap -= py;

            var p = PointToScreen(new System.Windows.Point(xToSnap, yToSnap));
            checked
            {
                VelviBex.Utils.NativeMethods.SetCursorPos((int)p.X, (int)p.Y);
            }
        }

        /// <summary>
        /// Ends the hint: forgets the hinted visuals, removes the first adorner in the list from
        /// AdornerScope's layer, which is where the hint placed its single adorner, and then
        /// empties the shared adorner list.
        /// </summary>
        private void vm_StopHintOnVisualsSuggested(object sender, System.EventArgs e)
        {
            _iAnimatedVisuals?.Clear();
            _iAnimatedVisuals = null;

            if (_iAdorner != null && _iAdorner.Count > 0)
                System.Windows.Documents.AdornerLayer.GetAdornerLayer(AdornerScope).Remove(_iAdorner.First());
            _iAdorner?.Clear();
        }

        /// <summary>
        /// Highlights the visuals named in e.Visuals on the selected floor by drawing a shaded ring
        /// around each one, all in a single adorner over the canvas. The sender must be a
        /// HomeDrawingViewModel, and a floor with no cached visuals shows no hint.
        /// </summary>
        private void vm_StartHintOnVisualsSuggested(object sender, VelviBex.ViewModel.HomeDrawingViewModel.EventBroker.SuggestedStartHintOnVisualsEventArgs e)
        {
            var vm = (VelviBex.ViewModel.HomeDrawingViewModel)sender;
            var floorVisuals = SelectedFloorVisuals;

            if (floorVisuals.Count == 0)
                return;

            var visuals = e.Visuals;
            _iAnimatedVisuals = new System.Collections.Generic.List<WELLERO.Visuals.DisplayOnly.DisplayOnlyVisual>();
            AdornerScope = this;

            var pen = new System.Windows.Media.Pen(System.Windows.Media.Brushes.Transparent, 1);

            var brush = new System.Windows.Media.RadialGradientBrush
            {
                RadiusX = 0.5,
                RadiusY = 0.5,
                GradientOrigin = new System.Windows.Point(0.5, 0.5),
                Center = new System.Windows.Point(0.5, 0.5)
            };
            // Radial stops: fully transparent from the centre out to a quarter of the radius, then
            // a jump to alpha 150 grey at 0.25, fading back to transparent by 0.90, so the centre
            // of the hinted visual stays uncovered. The pen is transparent, so the ellipse has no
            // outline.
            var gs1 = new System.Windows.Media.GradientStop(System.Windows.Media.Color.FromArgb(0, 64, 64, 64), 0.0);
            var gs2 = new System.Windows.Media.GradientStop(System.Windows.Media.Color.FromArgb(0, 64, 64, 64), 0.25);
            var gs3 = new System.Windows.Media.GradientStop(System.Windows.Media.Color.FromArgb(150, 64, 64, 64), 0.25);
            var gs4 = new System.Windows.Media.GradientStop(System.Windows.Media.Color.FromArgb(0, 64, 64, 64), 0.90);
            brush.GradientStops.Add(gs1);
            brush.GradientStops.Add(gs2);
            brush.GradientStops.Add(gs3);
            brush.GradientStops.Add(gs4);
            System.Collections.Generic.IList<WELLERO.Visuals.DisplayOnly.DisplayOnlyVisual> adornVisuals =
                new System.Collections.Generic.List<WELLERO.Visuals.DisplayOnly.DisplayOnlyVisual>();

            // The ring's half-size grows with the zoom: Scale 2 gives s = 18, an ellipse 36 x 36
            // around the centre.
            var s = vm.DTP.Scale * 9;
            foreach (var visKey in visuals.Keys)
            {
                if (!floorVisuals.ContainsKey(visKey))
                    continue;

                foreach (var id in visuals[visKey])
                {
                    string previousTag = "";
                    foreach (WELLERO.Visuals.DisplayOnly.DisplayOnlyVisual thevis in floorVisuals[visKey])
                    {
                        string tag;
                        // Only visuals whose Tag is a string take part; that tag is compared with
                        // the requested id.
                        if (!((tag = thevis.Tag as string) != null))
                            continue;
                        // A visual whose tag repeats the previous visual's tag is skipped, so a
                        // run of consecutive visuals with the same tag gets one ring, placed on
                        // the first of them. For example, tags A, A, B with id A yield one ring.
                        if (!id.Equals(tag) || previousTag.Equals(tag))
                        {
                            previousTag = tag;
                            continue;
                        }
                        // The ring is centred on the visual's content bounds.
                        var p = global::Utils.Extensions.GeometryExtensions.GetCenterPoint(thevis.ContentBounds);
                        var v = new WELLERO.Visuals.DisplayOnly.DisplayOnlyEllipse(pen, brush, p.X - s, p.Y - s, p.X + s, p.Y + s);
                        v.RefreshDrawing(false);
                        adornVisuals.Add(v);
                        _iAnimatedVisuals.Add(thevis);
                        previousTag = tag;
                    }
                }
            }

            // The shared list is reset so it holds just the hint adorner, which
            // vm_StopHintOnVisualsSuggested removes as its first entry. GetAdornerLayer returns
            // null when there is no adorner layer above the canvas, and Add would then throw.
            _iAdorner.Clear();
            _iAdorner.Add(
                new MovedObjectAdorner(AdornerScope, adornVisuals));
            _iLayer = System.Windows.Documents.AdornerLayer.GetAdornerLayer(AdornerScope);
            _iLayer.Add(_iAdorner.First());
        }

        /// <summary>
        /// Starts a drag preview whose adorner scope is the main window's content rather than the
        /// canvas, clipped to the canvas viewport. It returns early with no preview when there is
        /// no main window or when its content is not a FrameworkElement.
        /// </summary>
        private void vm_StartMoveInAdornerLayer(object sender, VelviBex.ViewModel.HomeDrawingViewModel.EventBroker.StartMoveInAdornerLayerEventArgs e)
        {
            if (System.Windows.Application.Current.MainWindow == null)
                return;
            AdornerScope = System.Windows.Application.Current.MainWindow.Content as System.Windows.FrameworkElement;
            if (AdornerScope == null)
                return;

            // Offset of the scope's top-left corner from the main window's origin, in screen
            // units; it is added to the clip rectangle below.
            var summandRelativeToMainWindow = AdornerScope.PointToScreen(new System.Windows.Point(0, 0)) - System.Windows.Application.Current.MainWindow.PointToScreen(new System.Windows.Point(0, 0));

            var selectedVekvm = e.SelectedVEVM;

            // Preview content at the real scale: the selected VE's untransformed visuals, its
            // visuals without translation, and those of its attached special properties except
            // UserSettingsDisplayVEProperties.
            var adornVisuals = selectedVekvm.CreateVisualsForUntransformedVe(ViewModel.DTP.AsRealScale);

            foreach (var vs in selectedVekvm.SelectedVe.CreateVisualsWithoutVETranslation(ViewModel.DTP.AsRealScale))
                adornVisuals.Add(vs);

            foreach (var sp in selectedVekvm.SelectedVe.AllAttachedSpecialVEProperties)
            {
                if (sp is WELLERO.Model.UserSettingsDisplayVEProperties)
                    continue; // NOT moving the items onscreen so they are not displayed moved

                foreach (var vs in sp.CreateVisualsWithoutTranslation(ViewModel.DTP.AsRealScale))
                    adornVisuals.Add(vs);
            }

            var adorner = new MovedObjectAdorner(AdornerScope,
                adornVisuals);
            var p = System.Windows.Input.Mouse.GetPosition(AdornerScope);
            // Offsets the preview from the mouse by the grab vector; for example, a mouse at (300,
            // 200) and a TranslateVector of (20, 10) give offsets (280, 190).
            adorner.LeftOffset = p.X - e.TranslateVector.X;
            adorner.TopOffset = p.Y - e.TranslateVector.Y;

            // Clip rectangle: canvas points (0, 0) and (viewport width, viewport height) are
            // mapped into the scope, then shifted by the scroll offsets and by the scope's offset
            // from the main window.
            var generalTransform = TransformToAncestor(AdornerScope);

            var parent = (System.Windows.Controls.ScrollViewer)Parent;
            var viewWidth = parent.ViewportWidth;
            var viewHeight = parent.ViewportHeight;
            var tgrp = new System.Windows.Media.TranslateTransform(parent.HorizontalOffset + summandRelativeToMainWindow.X, parent.VerticalOffset + summandRelativeToMainWindow.Y);
            var topLeft = generalTransform.Transform(new System.Windows.Point(0, 0));
            var bottomRight = generalTransform.Transform(new System.Windows.Point(viewWidth, viewHeight));
            topLeft = tgrp.Transform(topLeft);
            bottomRight = tgrp.Transform(bottomRight);

            // Baseline for the move deltas computed in vm_MoveInAdornerLayer.
            _iLastGlobalMousePosX = p.X;
            _iLastGlobalMousePosY = p.Y;

            _iLayer = System.Windows.Documents.AdornerLayer.GetAdornerLayer(AdornerScope);
            _iLayer.Clip = new System.Windows.Media.RectangleGeometry(new System.Windows.Rect(topLeft, bottomRight));

            _iAdorner.Add(adorner);
            _iLayer.Add(adorner);
        }

        /// <summary>
        /// Called per drag step: adds the mouse movement since the last step to the preview
        /// offsets. Each offset setter asks the adorner layer to update, which repositions the
        /// preview.
        /// </summary>
        private void vm_MoveInAdornerLayer(object sender, System.EventArgs e)
        {
            var p = System.Windows.Input.Mouse.GetPosition(AdornerScope);
            foreach (var adorner in _iAdorner)
            {
                adorner.LeftOffset += p.X - _iLastGlobalMousePosX;
                adorner.TopOffset += p.Y - _iLastGlobalMousePosY;
                _iLastGlobalMousePosX = p.X;
                _iLastGlobalMousePosY = p.Y;
            }
        }

        /// <summary>
        /// Ends the drag: removes the viewport clip and the preview adorners from the layer, then
        /// empties the shared list and drops the layer reference.
        /// </summary>
        private void vm_StopMoveInAdornerLayer(object sender, System.EventArgs e)
        {
            if (_iLayer != null && _iAdorner.Count > 0)
            {
                _iLayer.Clip = null;
                foreach (var adorner in _iAdorner)
                    _iLayer.Remove(adorner);
            }

            _iAdorner.Clear();
            _iLayer = null;
        }

        /// <summary>
        /// Asks for a room name. A new room (empty name) is offered the room caption followed by
        /// _roomCounter, and an existing room is offered its current name. OK with text sets the
        /// name. OK with empty text sets null only for an existing room and leaves a new room's
        /// name unchanged. Cancel sets the name to null. The counter advances on every OK, so a
        /// counter of 3 offers the caption with 3 and then becomes 4.
        /// </summary>
        private void vm_SetRoomNameSuggested(object sender, VelviBex.ViewModel.HomeDrawingViewModel.EventBroker.SetRoomNameSuggestedEventArgs e)
        {
            var modify = !string.IsNullOrEmpty(e.Room.Name);
            var name = modify ? e.Room.Name : HCMainCanvas_Res.roomName_Room1 + _roomCounter;
            var d = new VelviBex.View.Dialogs.SetTextDialog(HCMainCanvas_Res.Dialog_RoomName_Caption,
                HCMainCanvas_Res.Dialog_EnterRoomName_Message, name, true)
            { Owner = System.Windows.Application.Current.MainWindow };
            VeTooltipHelper.UpdateTooltip(null);
            _iEditorIsShown = true;
            d.ShowDialog();
            _iEditorIsShown = false;
            if (d.Result == VelviBex.View.Dialogs.MessageBoxResult.OK)
            {
                _roomCounter++;
                if (!string.IsNullOrEmpty(d.Text) | modify)
                    e.Room.Name = d.Text.Length > 0 ? d.Text : null;
            }
            else
            {
                //abort created room
                e.Room.Name = null;
            }
        }

        /// <summary>
        /// Rebuilds the visuals of each listed element. Its old visuals leave the display when it
        /// is on the selected floor, and they leave every floor's cache. New visuals are created at
        /// the real scale with problem icons, filtered by role and clipped when the element is
        /// invisible. They are inserted into the display only for the selected floor and cached
        /// only if that floor already has a dictionary in _iAllVisuals.
        /// </summary>
        private void vm_RefreshIVisualElementsSuggested(object sender, VelviBex.ViewModel.HomeDrawingViewModel.EventBroker.RefreshIVisualElementEventArgs e)
        {
            foreach (var visualData in e.VisualElementsToRefreshList)
            {
                var floorIdInWhichVisualIsLocated = visualData.ParentFloorId;
                var visualRepresentationId = visualData.VisualRepresentation.VisualRepresentationId;

                //remove it from _iDovse
                if (floorIdInWhichVisualIsLocated == ViewModel.SelectedFloorViewModel.Id)
                    //is on selected floor, will be removed from view
                    if (SelectedFloorVisuals.ContainsKey(visualRepresentationId))
                        foreach (var vis in SelectedFloorVisuals[visualRepresentationId])
                            _iDovse.Remove(vis);
                //remove it from other (not current) floors
                foreach (var visKey in _iAllVisuals.Keys)
                    if (_iAllVisuals[visKey].ContainsKey(visualRepresentationId))
                    {
                        _iAllVisuals[visKey][visualRepresentationId].Clear();
                        _iAllVisuals[visKey].Remove(visualRepresentationId);
                    }

                //refresh
                var visuals = visualData.VisualRepresentation.CreateVisuals(ViewModel.DTP.AsRealScale);
                AddProblemIcons(visualData.VisualRepresentation as WELLERO.Model.VEInVDProperties, visuals);

                //apply settings which are relative to its state
                InitalizeNewVisuals(visuals, ViewModel);
                if (!visualData.VisualRepresentation.Visible)
                    foreach (var v in visuals)
                        ClipVisualIfNotAlwaysVisible(v);

                //add it back
                var insertIndex = _iDovse.TakeWhile(vis => vis.DisplayZOrderPriority < visualData.VisualRepresentation.DisplayZOrderPriority).Count();
                if (floorIdInWhichVisualIsLocated == ViewModel.SelectedFloorViewModel.FloorModel.StandardROMObjectProperties.ObjectId)
                    _iDovse.InsertRange(insertIndex, visuals);
                if (_iAllVisuals.ContainsKey(floorIdInWhichVisualIsLocated))
                    _iAllVisuals[floorIdInWhichVisualIsLocated].Add(visualRepresentationId, visuals);
            }
        }

        /// <summary>
        /// The answer is written back into the args: Yes sets DoDeleteRoom to true, and any other
        /// result sets it to false.
        /// </summary>
        private void vm_AskForRoomDelete(object sender, VelviBex.ViewModel.HomeDrawingViewModel.EventBroker.AskForRoomDeleteEventArgs e)
        {
            var msg = HCMainCanvas_Res.Question_SelectedRoomWillBeDeleted;
            var result = VelviBex.View.Dialogs.MessageBox.Show(msg,
                HCMainCanvas_Res.ConfirmRoomDelete_Message,
                VelviBex.View.Dialogs.MessageBoxButton.YesNo,
                System.Windows.MessageBoxImage.Question, false);
            e.DoDeleteRoom = result == VelviBex.View.Dialogs.MessageBoxResult.Yes;
        }

        /// <summary>
        /// Same confirmation pattern for a mobile grid: the flag starts false and only a Yes sets
        /// it.
        /// </summary>
        private void vm_AskForMobileGridDelete(object sender, VelviBex.ViewModel.HomeDrawingViewModel.EventBroker.AskForMobileGridDeleteEventArgs e)
        {
            var msg = HCMainCanvas_Res.Question_SelectedMobileGridWillBeDeleted;
            var result = VelviBex.View.Dialogs.MessageBox.Show(msg,
                HCMainCanvas_Res.ConfirmMobileGridDelete_Message,
                VelviBex.View.Dialogs.MessageBoxButton.YesNo,
                System.Windows.MessageBoxImage.Question, false);
            e.DoDeleteMobileGrid = false;
            if (result == VelviBex.View.Dialogs.MessageBoxResult.Yes)
                e.DoDeleteMobileGrid = true;

        }

        /// <summary>
        /// Tooltips are suppressed while the context menu or a dialog is open; both of those paths
        /// clear the current tooltip before opening.
        /// </summary>
        private void vm_VETooltipSuggested(object sender, VelviBex.ViewModel.HomeDrawingViewModel.EventBroker.VETooltipSuggestedEventArgs e)
        {
            if (!_iContextMenu.IsOpen && !_iEditorIsShown)
                VeTooltipHelper.UpdateTooltip(e.Tooltip);
        }

        /// <summary>
        /// Re-keys cached visuals from OldId to NewId on every floor that has OldId, moving the
        /// same list object, so the display list needs no change. Add throws if a floor already
        /// holds NewId.
        /// </summary>
        private void vm_VisualIdChangeRequest(object sender, VelviBex.ViewModel.HomeDrawingViewModel.EventBroker.VisualIdChangeRequestEventArgs e)
        {
            var oldId = e.OldId;
            var newId = e.NewId;
            foreach (var currentFloorId in _iAllVisuals.Keys)
                if (_iAllVisuals[currentFloorId].ContainsKey(oldId))
                {
                    var vissVal = _iAllVisuals[currentFloorId][oldId];
                    _iAllVisuals[currentFloorId].Remove(oldId);
                    _iAllVisuals[currentFloorId].Add(newId, vissVal);
                }
        }

        /// <summary>
        /// Stores the new hidden-role mask and reapplies it to every cached visual on all floors.
        /// </summary>
        private void vm_VisualsFilterChanged(object sender, VelviBex.ViewModel.HomeDrawingViewModel.EventBroker.VisualsFilterChangedEventArgs e)
        {
            RolesHidden = e.VisualRole;
            ApplyVisualRolesVisibility();
        }

        /// <summary>
        /// Sets the opacity of every cached visual on all floors that shares at least one role bit
        /// with e.VisualRole; for example, a role of 0b0110 matches a mask of 0b0010.
        /// </summary>
        private void vm_VisualsOpacityChangeRequest(object sender, VelviBex.ViewModel.HomeDrawingViewModel.EventBroker.VisualsOpacityChangeRequestArgs e)
        {
            foreach (var floor in _iAllVisuals.Keys)
            {
                foreach (var ve in _iAllVisuals[floor].Keys)
                {
                    foreach (var vis in _iAllVisuals[floor][ve])
                        if ((vis.VisualRole & e.VisualRole) != 0)
                            vis.Opacity = e.NewOpacity;
                }
            }
        }

        /// <summary>
        /// WasCancel is true unless the dialog result is OK, so closing the dialog any other way
        /// counts as cancel.
        /// </summary>
        private void vm_ChooseMobileGridProperties(object sender, VelviBex.ViewModel.HomeDrawingViewModel.EventBroker.ChooseMobileGridPropertiesEventArgs e)
        {
            var dialog = new VelviBex.View.Dialogs.MobileGridConfigDialog(e.MobileGridConfigViewModel)
            {
                Owner = System.Windows.Application.Current.MainWindow
            };
            VeTooltipHelper.UpdateTooltip(null);
            _iEditorIsShown = true;
            dialog.ShowDialog();
            _iEditorIsShown = false;

            e.WasCancel = dialog.Result != VelviBex.View.Dialogs.MessageBoxResult.OK;
        }

        /// <summary>
        /// Full-quality redraw after zooming, run once per timer start. Cached visuals on all
        /// floors are redrawn at the real scale, except tagged ones. Schematic images and 'do not
        /// update scale' visuals are skipped. Editable on-screen visuals are instead scaled in
        /// place about the origin by DTP.Scale / _iBeforeChangeScale, and they must be
        /// TransformableVisual or an exception is thrown. Finally the quick preview transforms are
        /// removed from the displayed visuals.
        /// </summary>
        private void iHighQualityRedrawTimer_Tick(object sender, System.EventArgs e)
        {
            _iHighQualityRedrawTimer.Stop();
            var scale = ViewModel.DTP.AsRealScale;
            foreach (var floor in _iAllVisuals.Keys)
            {
                var floorVisuals = _iAllVisuals[floor];
                foreach (var visKey in floorVisuals.Keys)
                    foreach (var vis in floorVisuals[visKey])
                    {
                        string tag = null;
                        if (vis.Tag != null && vis.Tag is string)
                            tag = (string)vis.Tag;
                        if (tag != null && tag.Equals("VisualTagSpecialDoNotUpdateScale"))
                            continue;
                        if (tag != null && tag.Equals("VisualTagSpecialSchematicImage"))
                            continue;
                        if (tag != null && tag.Equals("EditableOnScreenVisual"))
                        {
                            var asTransformable = vis as WELLERO.Visuals.Transformable.TransformableVisual;
                            if (asTransformable != null)
                                asTransformable.Scale(ViewModel.DTP.Scale / _iBeforeChangeScale, ViewModel.DTP.Scale / _iBeforeChangeScale, 0, 0);
                            else
                                throw new System.Exception(HCMainCanvas_Res.Exception_HCMainCanvasOnScreenVisualNotTransformable);
                            continue;
                        }

                        vis.Properties.Scale = scale;
                        vis.RefreshDrawing(false);
                    }
            }

            // Records the scale the visuals now match, so the next preview factor starts again
            // from 1. Visuals carrying a TransformGroup keep it.
            _iVisualsCurrentScale = ViewModel.DTP.Scale;
            foreach (var vis in _iDovse)
                if (!(vis.Transform is System.Windows.Media.TransformGroup))
                    vis.Transform = null;
        }

        /// <summary>
        /// The popup is placed Relative to the canvas, so its offsets are measured from the
        /// canvas's top-left corner.
        /// </summary>
        private void CreateProjectionPopup()
        {
            ProjectionPopup = new System.Windows.Controls.Primitives.Popup();
            ProjectionText = new System.Windows.Controls.TextBlock
            {
                Background = System.Windows.Media.Brushes.BlanchedAlmond,
                Foreground = System.Windows.Media.Brushes.Blue
            };
            ProjectionPopup.Child = ProjectionText;
            ProjectionPopup.PlacementTarget = this;
            ProjectionPopup.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
        }

        private System.Windows.Controls.Primitives.Popup ProjectionPopup { get; set; }

        private System.Windows.Controls.TextBlock ProjectionText { get; set; }

        /// <summary>
        /// Drag auto-scroll, run every 100 ms while the mouse is captured and the left button is
        /// held. The mouse position is turned into viewport coordinates by subtracting the scroll
        /// offsets. Beyond an edge, the view scrolls 50 units that way per tick, clamped to the
        /// scroll range; beyond a corner, both axes scroll.
        /// </summary>
        private void iAutoScrollTimer_Tick(object sender, System.EventArgs e)
        {
            if (IsMouseCaptured && System.Windows.Input.Mouse.PrimaryDevice.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                var parent = (System.Windows.Controls.ScrollViewer)Parent;
                var verticalOffset = parent.VerticalOffset;
                var horizontalOffset = parent.HorizontalOffset;
                var viewWidth = parent.ViewportWidth;
                var viewHeight = parent.ViewportHeight;
                var scrollableWidth = parent.ScrollableWidth;
                var scrollableHeight = parent.ScrollableHeight;

                var mousePosition = System.Windows.Input.Mouse.PrimaryDevice.GetPosition(this);
                // Example: offset 300, a viewport 800 wide and the mouse at canvas x 1150 give a
                // viewport x of 850, which is past 800, so the horizontal offset becomes
                // min(ScrollableWidth, 350).
                mousePosition.Offset(-horizontalOffset, -verticalOffset);

                var horizontalStep = 50.0;
                var verticalStep = 50.0;

                if (mousePosition.X < 0)
                    horizontalStep = 50;
                else if (mousePosition.X > viewWidth)
                    horizontalStep = 50;
                if (mousePosition.Y < 0)
                    verticalStep = 50;
                else if (mousePosition.Y > viewHeight)
                    verticalStep = 50;

                // double.MinValue marks an axis that should not scroll; only axes with a computed
                // offset are scrolled below.
                var newHorizontalOffset = double.MinValue;
                var newVerticalOffset = double.MinValue;

                if ((mousePosition.X < 0) && (mousePosition.Y < 0))
                {
                    newHorizontalOffset = System.Math.Max(0, horizontalOffset - horizontalStep);
                    newVerticalOffset = System.Math.Max(0, verticalOffset - verticalStep);
                }
                else if ((mousePosition.X > viewWidth) && (mousePosition.Y < 0))
                {
                    newHorizontalOffset = System.Math.Min(scrollableWidth, horizontalOffset + horizontalStep);
                    newVerticalOffset = System.Math.Max(0, verticalOffset - verticalStep);
                }
                else if ((mousePosition.X < 0) && (mousePosition.Y > viewHeight))
                {
                    newHorizontalOffset = System.Math.Max(0, horizontalOffset - horizontalStep);
                    newVerticalOffset = System.Math.Min(scrollableHeight, verticalOffset + verticalStep);
                }
                else if ((mousePosition.X > viewWidth) && (mousePosition.Y > viewHeight))
                {
                    newHorizontalOffset = System.Math.Min(scrollableWidth, horizontalOffset + horizontalStep);
                    newVerticalOffset = System.Math.Min(scrollableHeight, verticalOffset + verticalStep);
                }
                else if (mousePosition.X > viewWidth)
                {
                    newHorizontalOffset = System.Math.Min(scrollableWidth, horizontalOffset + horizontalStep);
                }
                else if (mousePosition.X < 0)
                {
                    newHorizontalOffset = System.Math.Max(0, horizontalOffset - horizontalStep);
                }
                else if (mousePosition.Y < 0)
                {
                    newVerticalOffset = System.Math.Max(0, verticalOffset - verticalStep);
                }
                else if (mousePosition.Y > viewHeight)
                {
                    newVerticalOffset = System.Math.Min(scrollableHeight, verticalOffset + verticalStep);
                }

                if (System.Math.Abs(newHorizontalOffset - double.MinValue) > 0.00001)
                    parent.ScrollToHorizontalOffset(newHorizontalOffset);
                if (System.Math.Abs(newVerticalOffset - double.MinValue) > 0.00001)
                    parent.ScrollToVerticalOffset(newVerticalOffset);
            }
        }

        /// <summary>
        /// Rebuilds the shared context menu from the view model's command groups, in the order the
        /// dictionary enumerates them, then clears the tooltip and opens the menu. Each command
        /// type maps to one or more item builders, and register items are inserted at the top
        /// rather than appended.
        /// </summary>
        private void ProcessContextMenu()
        {
            var vm = ViewModel.ContextMenuViewModel;
            _iContextMenu.Items.Clear();

            foreach (var commandType in vm.Commands.Keys)
                switch (commandType)
                {
                    case VelviBex.ViewModel.ContextMenuCommandType.EditRAMCells:
                        AddEditRamCells(vm.Commands[commandType], _iContextMenu);
                        break;
                    case VelviBex.ViewModel.ContextMenuCommandType.EditROMCells:
                        AddEditRomCells(vm.Commands[commandType], _iContextMenu);
                        break;
                    case VelviBex.ViewModel.ContextMenuCommandType.DisplayROMCells:
                        AddDisplayRomCells(vm.Commands[commandType], _iContextMenu);
                        break;
                    case VelviBex.ViewModel.ContextMenuCommandType.DisplayRAMCells:
                        AddDisplayRamCells(vm.Commands[commandType], _iContextMenu);
                        break;
                    case VelviBex.ViewModel.ContextMenuCommandType.Presets:
                        AddPresets(vm.Commands[commandType], _iContextMenu);
                        break;
                    case VelviBex.ViewModel.ContextMenuCommandType.MemCellInVEProperties:
                        AddMemCellInVeProperties(vm.Commands[commandType], _iContextMenu);
                        break;
                    case VelviBex.ViewModel.ContextMenuCommandType.GoToFloorMemCellsConnection:
                        AddGoToFloorMemCellsConnection(vm.Commands[commandType], _iContextMenu);
                        break;
                    // A programmable element gets both a Register entry at the top and a
                    // Set-number entry at the end.
                    case VelviBex.ViewModel.ContextMenuCommandType.ProgramRFM:
                        AddRegisterElement(vm.Commands[commandType], _iContextMenu);
                        AddChageRfmNo(vm.Commands[commandType], _iContextMenu);
                        break;
                    case VelviBex.ViewModel.ContextMenuCommandType.IncludeZWIR:
                        AddRegisterElement(vm.Commands[commandType], _iContextMenu);
                        AddUnregisterElement(vm.Commands[commandType], _iContextMenu);
                        AddShowInfo(vm.Commands[commandType], _iContextMenu);
                        break;
                    case VelviBex.ViewModel.ContextMenuCommandType.IncludeEnOcean:
                        AddRegisterElement(vm.Commands[commandType], _iContextMenu);
                        break;
                    case VelviBex.ViewModel.ContextMenuCommandType.Delete:
                        AddDelete(vm.Commands[commandType], _iContextMenu);
                        break;
                    case VelviBex.ViewModel.ContextMenuCommandType.UserSettingsDisplay:
                        AddUserSettingsDisplay(vm.Commands[commandType], _iContextMenu);
                        break;
                    case VelviBex.ViewModel.ContextMenuCommandType.VEDescriptionDisplay:
                        AddVeDescriptionDisplay(vm.Commands[commandType], _iContextMenu);
                        break;
                    case VelviBex.ViewModel.ContextMenuCommandType.VEDescriptionDisplayConfigure:
                        AddVeDescriptionDisplayConfigure(vm.Commands[commandType], _iContextMenu);
                        break;
                    case VelviBex.ViewModel.ContextMenuCommandType.MobileDisplayConfigure:
                        AddMobileDisplayConfigure(vm.Commands[commandType], _iContextMenu);
                        break;
                    case VelviBex.ViewModel.ContextMenuCommandType.AddToGroup:
                        AddGroupManagement(vm.Commands[commandType], _iContextMenu);
                        break;
                }

            VeTooltipHelper.UpdateTooltip(null);

            _iContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Builds a Groups submenu with one entry per security group, except the group with Id 0.
        /// Each entry holds a read-only check item and a full-control check item bound to an
        /// IconGroup, whose initial values say whether the group's lists contain the element's ID.
        /// StaysOpenOnClick lets several boxes be toggled without the menu closing.
        /// </summary>
        private void AddGroupManagement(System.Collections.Generic.IList<VelviBex.ViewModel.ViewModelBase> commands, System.Windows.Controls.ContextMenu rootMenu)
        {
            var c = (VelviBex.ViewModel.ProjectContextMenuViewModel.VECommandViewModel)commands[0];
            var mi = new System.Windows.Controls.MenuItem { Header = HCMainCanvas_Res.CreateMenuItem_Groups, Style = (System.Windows.Style)FindResource("ContextMenuItem") };
            foreach (var group in ViewModel.Security.Groups)
            {
                if (group.Id == 0) { continue; }
                var parentGroupItem = new System.Windows.Controls.MenuItem { Header = group.Name, Style = (System.Windows.Style)FindResource("ContextMenuItem") };
                var iconGroup = new VelviBex.UsersManagement.ViewModel.IconGroup() { FullControl = group.FullControl.Contains(c.VEInVDProperties.ID), ReadOnly = group.ReadOnly.Contains(c.VEInVDProperties.ID), GroupName = group.Name, Group = group, Ve = c.VEInVDProperties};
                var roGroupItem = new System.Windows.Controls.MenuItem { Header = HCMainCanvas_Res.group_readOnly, Style = (System.Windows.Style)FindResource("ContextMenuItem"), IsCheckable = true, StaysOpenOnClick = true };

                var readOnlyBinding = new System.Windows.Data.Binding("ReadOnly") { Source = iconGroup };
                roGroupItem.SetBinding(System.Windows.Controls.MenuItem.IsCheckedProperty, readOnlyBinding);
                var fcGroupItem = new System.Windows.Controls.MenuItem { Header = HCMainCanvas_Res.group_fullControl, Style = (System.Windows.Style)FindResource("ContextMenuItem"), IsCheckable = true, StaysOpenOnClick = true };
                var fullControlBinding = new System.Windows.Data.Binding("FullControl") { Source = iconGroup };
                fcGroupItem.SetBinding(System.Windows.Controls.MenuItem.IsCheckedProperty, fullControlBinding);
                parentGroupItem.Items.Add(roGroupItem);
                parentGroupItem.Items.Add(fcGroupItem);
                parentGroupItem.StaysOpenOnClick = true;
                mi.Items.Add(parentGroupItem);
            }
            rootMenu.Items.Add(mi);

        }

        /// <summary>
        /// These builders use only the first command of their group; the cast throws
        /// InvalidCastException if that command is of another type.
        /// </summary>
        private void AddEditRamCells(System.Collections.Generic.IList<VelviBex.ViewModel.ViewModelBase> commands, System.Windows.Controls.ItemsControl rootMenu)
        {
            var c = (VelviBex.ViewModel.ProjectContextMenuViewModel.EditMemCellViewModel)commands[0];
            var mi = CreateMenuItem(HCMainCanvas_Res.CreateMenuItem_UserSettings, c.Command, c);
            rootMenu.Items.Add(mi);
        }

        private void AddEditRomCells(System.Collections.Generic.IList<VelviBex.ViewModel.ViewModelBase> commands, System.Windows.Controls.ItemsControl rootMenu)
        {
            var c = (VelviBex.ViewModel.ProjectContextMenuViewModel.EditMemCellViewModel)commands[0];
            var mi = CreateMenuItem(HCMainCanvas_Res.CreateMenuItem_InstallerSettings, c.Command, c);
            rootMenu.Items.Add(mi);
        }

        private void AddDisplayRomCells(System.Collections.Generic.IEnumerable<VelviBex.ViewModel.ViewModelBase> commands, System.Windows.Controls.ItemsControl rootMenu)
        {
            AddDisplayMemCellViewModels(commands, rootMenu, HCMainCanvas_Res.AddDisplayMemCellViewModels_DisplayROMCells);
        }

        private void AddDisplayRamCells(System.Collections.Generic.IEnumerable<VelviBex.ViewModel.ViewModelBase> commands, System.Windows.Controls.ItemsControl rootMenu)
        {
            AddDisplayMemCellViewModels(commands, rootMenu, HCMainCanvas_Res.AddDisplayMemCellViewModels_DisplayRAMCells);
        }

        private void AddPresets(System.Collections.Generic.IList<VelviBex.ViewModel.ViewModelBase> commands, System.Windows.Controls.ItemsControl rootMenu)
        {
            var c = (VelviBex.ViewModel.ProjectContextMenuViewModel.PresetSelectorContextMenuViewModel)commands[0];
            var mi = new System.Windows.Controls.MenuItem
            {
                Header = HCMainCanvas_Res.Header_Preset,
                Style = (System.Windows.Style)FindResource("ContextMenuItem"),
                Command = c.Command,
                CommandParameter = c
            };
            rootMenu.Items.Add(mi);
        }

        /// <summary>
        /// Inserted at index 0, so Register comes first whatever was added before it.
        /// </summary>
        private void AddRegisterElement(System.Collections.Generic.IList<VelviBex.ViewModel.ViewModelBase> commands, System.Windows.Controls.ItemsControl rootMenu)
        {
            var c = (VelviBex.ViewModel.ProjectContextMenuViewModel.ProgramRFMViewModel)commands[0];
            var mi = CreateMenuItem(HCMainCanvas_Res.CreateMenuItem_Register, c.RegisterCommand, c);
            rootMenu.Items.Insert(0, mi);
        }

        private void AddUnregisterElement(System.Collections.Generic.IList<VelviBex.ViewModel.ViewModelBase> commands, System.Windows.Controls.ItemsControl rootMenu)
        {
            var c = (VelviBex.ViewModel.ProjectContextMenuViewModel.ProgramRFMViewModel)commands[0];
            var mi = CreateMenuItem(HCMainCanvas_Res.CreateMenuItem_Unregister, c.UnregisterCommand, c);
            // Index 1 puts Unregister right after Register; the IncludeZWIR branch adds Register
            // just before this call, so index 1 exists.
            rootMenu.Items.Insert(1, mi);
        }

        private void AddChageRfmNo(System.Collections.Generic.IList<VelviBex.ViewModel.ViewModelBase> commands, System.Windows.Controls.ItemsControl rootMenu)
        {
            var c = (VelviBex.ViewModel.ProjectContextMenuViewModel.ProgramRFMViewModel)commands[0];

            var ve = c.VE;
            // The header shows the current object id; for example, ObjectId 17 gives the Set text
            // followed by " [17]".
            var chgNumberMi = CreateMenuItem(HCMainCanvas_Res.CreateMenuItem_Set + " [" + ve.StandardROMObjectProperties.ObjectId + "]", c.Command, c);

            rootMenu.Items.Add(chgNumberMi);
        }

        private void AddShowInfo(System.Collections.Generic.IList<VelviBex.ViewModel.ViewModelBase> commands, System.Windows.Controls.ItemsControl rootMenu)
        {
            var c = (VelviBex.ViewModel.ProjectContextMenuViewModel.ProgramRFMViewModel)commands[0];
            var mi = CreateMenuItem(HCMainCanvas_Res.CreateMenuItem_ShowInfo, c.Command, c);
            rootMenu.Items.Add(mi);
        }

        private void AddDelete(System.Collections.Generic.IList<VelviBex.ViewModel.ViewModelBase> commands, System.Windows.Controls.ItemsControl rootMenu)
        {
            var c = (VelviBex.ViewModel.ProjectContextMenuViewModel.VECommandViewModel)commands[0];

            var deleteMi = CreateMenuItem(HCMainCanvas_Res.CreateMenuItem_Delete, c.Command, c);

            rootMenu.Items.Add(deleteMi);
        }

        /// <summary>
        /// Unlike the single-command builders, this one and the next add one item per command in
        /// the group.
        /// </summary>
        private void AddMemCellInVeProperties(System.Collections.Generic.IEnumerable<VelviBex.ViewModel.ViewModelBase> commands, System.Windows.Controls.ItemsControl rootMenu)
        {
            foreach (var command in commands)
            {
                var c = (VelviBex.ViewModel.ProjectContextMenuViewModel.ConfigureMemCellInVEPropertiesViewModel)command;
                var mi = CreateMenuItem(HCMainCanvas_Res.CreateMenuItem_Configure, c.Command.Command, c);
                rootMenu.Items.Add(mi);
            }
        }

        private void AddVeDescriptionDisplayConfigure(System.Collections.Generic.IEnumerable<VelviBex.ViewModel.ViewModelBase> commands, System.Windows.Controls.ItemsControl rootMenu)
        {
            foreach (var command in commands)
            {
                var c = (VelviBex.ViewModel.ProjectContextMenuViewModel.ConfigureVEDescriptionDisplayVEPropertiesViewModel)command;
                var mi = CreateMenuItem(HCMainCanvas_Res.CreateMenuItem_Configure, c.Command.Command, c);
                rootMenu.Items.Add(mi);
            }
        }

        /// <summary>
        /// For a command aimed at a specific cell (index 0 or above), the cell is marked on the
        /// model for drop, remembered in the fields, and a refresh of that display is requested
        /// while the menu is open. A Closed handler is attached once per call and detaches itself
        /// after undoing the mark.
        /// </summary>
        private void AddMobileDisplayConfigure(System.Collections.Generic.IEnumerable<VelviBex.ViewModel.ViewModelBase> commands, System.Windows.Controls.ItemsControl rootMenu)
        {
            foreach (var command in commands)
            {
                var c = (VelviBex.ViewModel.ProjectContextMenuViewModel.ConfigureMobileDisplayViewModel)command;
                var header = HCMainCanvas_Res.CreateMenuItem_Configure;
                if (c.CellIndexToConfigure >= 0)
                {
                    header = HCMainCanvas_Res.CreateMenuItem_ConfigureMobileCell;
                    //mark
                    c.MobileDisplayProperties.IndexOfCellMarkedForDrop = c.CellIndexToConfigure;
                    _markedMobileCellIndex = c.CellIndexToConfigure;
                    _mobileDisplayPropertiesForCurrentContextMenu = c.MobileDisplayProperties;
                    ViewModel.Events.SuggestInvalidateForRefresh(c.MobileDisplayProperties);
                }
                var mi = CreateMenuItem(header, c.Command.Command, c);
                rootMenu.Items.Add(mi);
            }
            _iContextMenu.Closed += ContextMenuForMobileDisplay_Closed;
        }

        /// <summary>
        /// Unmarks the cell and requests a refresh only when a cell was marked, then resets the
        /// fields and detaches itself, so later menus without a marked cell do not run it.
        /// </summary>
        private void ContextMenuForMobileDisplay_Closed(object sender, System.Windows.RoutedEventArgs e)
        {
            if (_markedMobileCellIndex >= 0 && _mobileDisplayPropertiesForCurrentContextMenu != null)
            {
                //unmark
                _mobileDisplayPropertiesForCurrentContextMenu.IndexOfCellMarkedForDrop = -1;
                ViewModel.Events.SuggestInvalidateForRefresh(_mobileDisplayPropertiesForCurrentContextMenu);
            }
            _markedMobileCellIndex = -1;
            _mobileDisplayPropertiesForCurrentContextMenu = null;
            _iContextMenu.Closed -= ContextMenuForMobileDisplay_Closed;
        }

        private void AddGoToFloorMemCellsConnection(System.Collections.Generic.IEnumerable<VelviBex.ViewModel.ViewModelBase> commands, System.Windows.Controls.ItemsControl rootMenu)
        {
            foreach (var command in commands)
            {
                var c = (VelviBex.ViewModel.Tools.EditToolPointerBase.GoToFloorMemCellsConnectionViewModel)command;
                var mi = CreateMenuItem(c.Command.DisplayName, c.Command.Command, c);
                rootMenu.Items.Add(mi);
            }
        }

        /// <summary>
        /// Groups the display-memory-cell commands under one captioned submenu; each item is a
        /// check item showing whether that cell is currently displayed.
        /// </summary>
        private void AddDisplayMemCellViewModels(System.Collections.Generic.IEnumerable<VelviBex.ViewModel.ViewModelBase> commands, System.Windows.Controls.ItemsControl rootMenu, string caption)
        {
            var mi = new System.Windows.Controls.MenuItem { Header = caption, Style = (System.Windows.Style)FindResource("ContextMenuItem") };
            foreach (var command in commands)
            {
                var c = (VelviBex.ViewModel.ProjectContextMenuViewModel.DisplayMemCellViewModel)command;
                var cmi = CreateMenuItem(c.Command.DisplayName, c.Command.Command, c);
                cmi.IsCheckable = true;
                cmi.IsChecked = c.IsDisplayed;
                mi.Items.Add(cmi);
            }
            rootMenu.Items.Add(mi);
        }

        /// <summary>
        /// Check item whose initial state comes from the view model; clicking it runs the command
        /// with that view model as the parameter.
        /// </summary>
        private void AddUserSettingsDisplay(System.Collections.Generic.IList<VelviBex.ViewModel.ViewModelBase> commands, System.Windows.Controls.ItemsControl rootMenu)
        {
            var c = (VelviBex.ViewModel.ProjectContextMenuViewModel.UserSettingsDisplayViewModel)commands[0];
            var mi = CreateMenuItem(HCMainCanvas_Res.CreateMenuItem_UserSettingsDisplay, c.Command, c);
            mi.IsCheckable = true;
            mi.IsChecked = c.IsChecked;
            rootMenu.Items.Add(mi);
        }

        private void AddVeDescriptionDisplay(System.Collections.Generic.IList<VelviBex.ViewModel.ViewModelBase> commands, System.Windows.Controls.ItemsControl rootMenu)
        {
            var c = (VelviBex.ViewModel.ProjectContextMenuViewModel.VEDescriptionDisplayViewModel)commands[0];
            var mi = CreateMenuItem(HCMainCanvas_Res.CreateMenuItem_VEDescriptionDisplay, c.Command, c);
            mi.IsCheckable = true;
            mi.IsChecked = c.IsChecked;
            rootMenu.Items.Add(mi);
        }

        /// <summary>
        /// Shared factory for menu items; FindResource throws if ContextMenuItem is not reachable
        /// from the canvas.
        /// </summary>
        private System.Windows.Controls.MenuItem CreateMenuItem(string header, System.Windows.Input.ICommand command, object commandParameter)
        {
            return new System.Windows.Controls.MenuItem
            {
                Command = command,
                CommandParameter = commandParameter,
                Header = header,
                Style = (System.Windows.Style)FindResource("ContextMenuItem")
            };
        }

        /// <summary>
        /// Runs on zoom. The canvas becomes a square of RealDrawingSize, and the scroll offsets are
        /// scaled by the scale ratio. Displayed visuals get a quick ScaleTransform so the view
        /// follows the zoom before the slow redraw, and elements crossing ConstBaseScale are
        /// rebuilt. The redraw timer is restarted, so the full-quality pass runs 2 seconds after
        /// the last step.
        /// </summary>
        private void UpdateSizeScrollsRunHighQualityTimer()
        {
            Width = ViewModel.DTP.RealDrawingSize;
            Height = ViewModel.DTP.RealDrawingSize;
            _iOldDrawingSize = ViewModel.DTP.RealDrawingSize;

            var parent = (System.Windows.Controls.ScrollViewer)Parent;
            // Scaling the offsets by new / old scale keeps the same drawing point at the
            // viewport's top-left; for example, offset 400 at scale 1 becomes 800 at scale 2.
            var h = parent.HorizontalOffset * (ViewModel.DTP.Scale / _iOldScale);
            var v = parent.VerticalOffset * (ViewModel.DTP.Scale / _iOldScale);
            parent.ScrollToHorizontalOffset(h);
            parent.ScrollToVerticalOffset(v);

            // Captured only when no redraw is pending, so a burst of zoom steps keeps the scale
            // from before the first step.
            if (!_iHighQualityRedrawTimer.IsEnabled)
                _iBeforeChangeScale = _iOldScale;

            // Preview factor relative to how the visuals were last drawn: drawn at 1 and now at
            // 1.5 gives 1.5. A further step to 2 before the redraw gives 2, not 2 / 1.5, because
            // _iVisualsCurrentScale changes only in the redraw.
            var finalScale = ViewModel.DTP.Scale / _iVisualsCurrentScale;
            _iOldScale = ViewModel.DTP.Scale;

            var veToStopDisplaying = new System.Collections.Generic.Dictionary<WELLERO.Model.VEInVDProperties, int>();

            foreach (var visKey in _iAllVisuals.Keys)
            {
                var floorVisuals = _iAllVisuals[visKey];
                foreach (var visualViewerKey in floorVisuals.Keys)
                {
                    // Finds the VEInVDProperties entries among the correlation references whose
                    // VisualRepresentationId matches this cache key; the query is run again for
                    // every key.
                    var vevos = ViewModel.Correlations.IdsToReferences.Values.Where(p => p is WELLERO.Model.VEInVDProperties);
                    var ves = vevos.Where(p => ((WELLERO.Model.VEInVDProperties)p).VisualRepresentationId == visualViewerKey).Select(p => (WELLERO.Model.VEInVDProperties)p);
                    if (ves.Any())
                    {
                        var ve = ves.First();
                        // An element whose InitialScale is below ConstBaseScale is queued for
                        // rebuilding once the real scale reaches ConstBaseScale; the dictionary
                        // keeps one entry per element.
                        if (ve.InitialScale < VelviBex.Utils.Consts.ConstBaseScale && ViewModel.DTP.AsRealScale >= VelviBex.Utils.Consts.ConstBaseScale)
                        {
                            if (!veToStopDisplaying.ContainsKey(ve))
                                veToStopDisplaying.Add(ve, visKey);
                        }
                    }

                    foreach (var visual in floorVisuals[visualViewerKey])
                    {
                        var tag = visual.Tag as string;
                        if (tag != null && tag.Equals("VisualTagSpecialSchematicImage"))
                        {
                            // Schematic images carry a TransformGroup. The zoom scale goes in as
                            // its fourth child: it is added when the group has some other count of
                            // children and replaced when it already has four.
                            var t = visual.Transform as System.Windows.Media.TransformGroup;
                            if (t.Children.Count != 4)
                                t.Children.Add(new System.Windows.Media.ScaleTransform(ViewModel.DTP.Scale, ViewModel.DTP.Scale));
                            else t.Children[3] = new System.Windows.Media.ScaleTransform(ViewModel.DTP.Scale, ViewModel.DTP.Scale);
                        }
                    }
                }
            }

            foreach (var vis in _iDovse)
            {
                var tag = vis.Tag as string;
                if (tag != null && tag.Equals("VisualTagSpecialSchematicImage"))
                {
                    continue;
                }
                // Replaces any previous transform rather than stacking on it, so the factor stays
                // relative to the last full redraw.
                vis.Transform = new System.Windows.Media.ScaleTransform(finalScale, finalScale);
            }

            // Rebuilt elements are deleted and re-added on their own floor.
            // ProcessAddedToCurrentFloor also inserts into the display list, so for a floor other
            // than the selected one the new visuals are removed from it again. The element's
            // connections are then redrawn.
            foreach (var pair in veToStopDisplaying)
            {
                ProcessDeletedIVisualRepresentation(_iAllVisuals[pair.Value], pair.Key);
                ProcessAddedToCurrentFloor(_iAllVisuals[pair.Value], pair.Key);
                if (_iAllVisuals[pair.Value] != SelectedFloorVisuals)
                    foreach (var vis in _iAllVisuals[pair.Value][pair.Key.VisualRepresentationId])
                        _iDovse.Remove(vis);
                ViewModel.RedrawAllConnectionsFor(pair.Key);
            }

            // Stop followed by Start restarts the 2-second interval, pushing the redraw back with
            // each zoom step.
            _iHighQualityRedrawTimer.Stop();
            _iHighQualityRedrawTimer.Start();
        }

        /// <summary>
        /// A visual that shares any role bit with RolesHidden gets an empty clip rectangle, which
        /// keeps it in the lists but draws nothing.
        /// </summary>
        private void InitializeNewVisual(WELLERO.Visuals.DisplayOnly.DisplayOnlyVisual newVisual, VelviBex.ViewModel.HomeDrawingViewModel vm)
        {
            if ((newVisual.VisualRole & RolesHidden) > 0)
            {
                newVisual.SetClipping(new System.Windows.Media.RectangleGeometry(new System.Windows.Rect(0, 0, 0, 0)));
                return;
            }
        }

        private void InitalizeNewVisuals(System.Collections.IEnumerable newVisuals, VelviBex.ViewModel.HomeDrawingViewModel vm)
        {
            foreach (WELLERO.Visuals.DisplayOnly.DisplayOnlyVisual v in newVisuals)
                InitializeNewVisual(v, vm);
        }

        /// <summary>
        /// Creates an element's visuals at the real scale, adds problem icons, applies the role
        /// filter and caches the visuals under the id. It clips them when the element is invisible
        /// and inserts them into the display list, whatever floor floorVisuals belongs to.
        /// </summary>
        private void ProcessAddedToCurrentFloor(System.Collections.Generic.IDictionary<int, System.Collections.Generic.IList<WELLERO.Visuals.DisplayOnly.DisplayOnlyVisual>> floorVisuals, WELLERO.Model.IVisualRepresentation change)
        {
            //in case of an exception, check whether the IVisualRepresentation's VisualRepresentationId has been initialized
            if (floorVisuals.ContainsKey(change.VisualRepresentationId))
                throw new System.Exception(HCMainCanvas_Res.Exception_HCMainCanvasAlreadyIsIVisualRepresentationWithSuchId);
            var vsForChange = change.CreateVisuals(ViewModel.DTP.AsRealScale);
            AddProblemIcons(change as WELLERO.Model.VEInVDProperties, vsForChange);
            InitalizeNewVisuals(vsForChange, ViewModel);

            floorVisuals.Add(change.VisualRepresentationId, vsForChange);

            if (!change.Visible)
                foreach (WELLERO.Visuals.DisplayOnly.DisplayOnlyVisual vis in vsForChange)
                    ClipVisualIfNotAlwaysVisible(vis);

            // Inserts after the last visual whose priority is not higher, that is, behind equal
            // priorities. For example, priorities [1, 1, 3, 5] and a new priority 3 give startsAt
            // 3.
            var startsAt = 0;
            foreach (var visual in _iDovse)
            {
                if (visual.DisplayZOrderPriority > change.DisplayZOrderPriority)
                    break;
                startsAt++;
            }

            _iDovse.InsertRange(startsAt, vsForChange);
        }

        /// <summary>
        /// Adds the warning icons of an RF module marked without connection or with a low battery,
        /// at the places the remote pointer shows their tooltips.
        /// </summary>
        private void AddProblemIcons(WELLERO.Model.VEInVDProperties ve, System.Collections.Generic.IList<WELLERO.Visuals.DisplayOnly.DisplayOnlyVisual> visuals)
        {
            const string iconPath = "pack://application:,,,/Resources/Icons/32/ErrorExclamationIcon.png";
            // The 'as' cast in the callers yields null for non-element representations, which get
            // no icons. Both icons can be added. They are appended to the element's own list, so
            // they are cached and removed with it. Their AlwaysVisible role keeps
            // ClipVisualIfNotAlwaysVisible from clipping them on an invisible element.
            if (ve != null && ve.HasProblemWithConnection)
                VelviBex.Utils.OverlayIcons.AddProblemIcon(ve.RectForConnectionProblemIcon, iconPath, ve, visuals, true, ViewModel.DTP.AsRealScale, WELLERO.Visuals.DisplayOnly.VisualRole.AlwaysVisible);
            if (ve != null && ve.HasProblemWithBattery)
                VelviBex.Utils.OverlayIcons.AddProblemIcon(ve.RectForBatteryProblemIcon, iconPath, ve, visuals, true, ViewModel.DTP.AsRealScale, WELLERO.Visuals.DisplayOnly.VisualRole.AlwaysVisible);
        }

        /// <summary>
        /// Each visual of a memory-cell connection carries its floor id as an int Tag, and the
        /// unboxing cast throws otherwise. The visuals are grouped per floor, each group is cached
        /// under its floor, and only the selected floor's group is inserted into the display list,
        /// ahead of equal priorities. These visuals are filtered by role but are not clipped for
        /// invisibility here.
        /// </summary>
        private void ProcessAddedToCurrentFloorForMemCellsConnection(WELLERO.Model.IVisualRepresentation change)
        {
            var vsForChange = change.CreateVisuals(ViewModel.DTP.AsRealScale);
            System.Collections.Generic.IDictionary<int, System.Collections.Generic.List<WELLERO.Visuals.DisplayOnly.DisplayOnlyVisual>> resultVisuals =
                new System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<WELLERO.Visuals.DisplayOnly.DisplayOnlyVisual>>();
            foreach (var newVis in vsForChange)
            {
                InitializeNewVisual(newVis, ViewModel);
                var floor = (int)newVis.Tag;
                if (!resultVisuals.ContainsKey(floor))
                    resultVisuals.Add(floor, new System.Collections.Generic.List<WELLERO.Visuals.DisplayOnly.DisplayOnlyVisual>());
                var flrvs = resultVisuals[floor];
                flrvs.Add(newVis);
            }

            var selectedFloorOsmID = ViewModel.SelectedFloorViewModel.FloorModel.StandardROMObjectProperties.ObjectId;
            var insertIndex = 0;
            // Dictionary keys are unique, so the selected floor matches at most once, and
            // insertIndex, which starts at 0, is simply the z-order position.
            foreach (var floor in resultVisuals.Keys)
            {
                if (!_iAllVisuals.ContainsKey(floor))
                    _iAllVisuals.Add(floor, new System.Collections.Generic.Dictionary<int, System.Collections.Generic.IList<WELLERO.Visuals.DisplayOnly.DisplayOnlyVisual>>(VelviBex.Utils.Consts.MaxObjectsCount));
                // A second add for the same id on any floor throws, as in
                // ProcessAddedToCurrentFloor.
                if (_iAllVisuals[floor].ContainsKey(change.VisualRepresentationId))
                    throw new System.Exception(HCMainCanvas_Res.Exception_HCMainCanvasAlreadyIsIVisualRepresentationWithSuchId);

                _iAllVisuals[floor].Add(change.VisualRepresentationId, resultVisuals[floor]);

                if (floor != selectedFloorOsmID)
                    continue;

                insertIndex += _iDovse.TakeWhile(vis => vis.DisplayZOrderPriority < change.DisplayZOrderPriority).Count();

                _iDovse.InsertRange(insertIndex, resultVisuals[floor]);
            }
        }

        /// <summary>
        /// Rebuilds a moved element in place on the selected floor. The cached list object is kept:
        /// its old visuals leave the display, it is emptied, and it is refilled with fresh ones.
        /// The id must already be cached on that floor, or an exception is thrown.
        /// </summary>
        private void ProcessMovedOnCurrentFloor(System.Collections.Generic.IDictionary<int, System.Collections.Generic.IList<WELLERO.Visuals.DisplayOnly.DisplayOnlyVisual>> floorVisuals, WELLERO.Model.IVisualRepresentation change)
        {
            if (!floorVisuals.ContainsKey(change.VisualRepresentationId))
                throw new System.Exception(HCMainCanvas_Res.Exception_HCMainCanvasMovedStateNoSuchVisualRepresentationId);

            var vsInvalidated = floorVisuals[change.VisualRepresentationId];
            foreach (var vis in vsInvalidated)
                _iDovse.Remove(vis);
            vsInvalidated.Clear();

            // For a connection, only the visuals tagged with the selected floor are kept; lists
            // cached under other floors are not touched here.
            if (change is VelviBex.Model.MemCellsConnection)
            {
                var selectedFloorOsmID = ViewModel.SelectedFloorViewModel.FloorModel.StandardROMObjectProperties.ObjectId;
                foreach (var vis in change.CreateVisuals(ViewModel.DTP.AsRealScale))
                {
                    InitializeNewVisual(vis, ViewModel);
                    var floor = (int)vis.Tag;
                    if (floor == selectedFloorOsmID)
                        vsInvalidated.Add(vis);
                }
            }
            else
            {
                foreach (var vis in change.CreateVisuals(ViewModel.DTP.AsRealScale))
                {
                    InitializeNewVisual(vis, ViewModel);
                    vsInvalidated.Add(vis);
                }
            }

            if (!change.Visible)
                foreach (WELLERO.Visuals.DisplayOnly.DisplayOnlyVisual vis in vsInvalidated)
                    ClipVisualIfNotAlwaysVisible(vis);

            // Reinserted ahead of equal priorities, as in the refresh path.
            var startsAt = _iDovse.TakeWhile(vis => vis.DisplayZOrderPriority < change.DisplayZOrderPriority).Count();

            _iDovse.InsertRange(startsAt, vsInvalidated);
        }

        /// <summary>
        /// Shows an element by removing the clip from its visuals on every floor where it is
        /// cached.
        /// </summary>
        private void ProcessShowIVisualRepresentation(System.Collections.Generic.IDictionary<int, System.Collections.Generic.IList<WELLERO.Visuals.DisplayOnly.DisplayOnlyVisual>> floorVisuals, WELLERO.Model.IVisualRepresentation change)
        {
            foreach (var floor in _iAllVisuals.Keys)
                if (_iAllVisuals[floor].ContainsKey(change.VisualRepresentationId))
                    foreach (var vis in _iAllVisuals[floor][change.VisualRepresentationId])
                        vis.SetClipping(null);
        }

        /// <summary>
        /// Hides an element on every floor with an empty clip rectangle; the visuals stay cached
        /// and in the display list, so showing it again only has to lift the clip.
        /// </summary>
        private void ProcessHideIVisualRepresentation(System.Collections.Generic.IDictionary<int, System.Collections.Generic.IList<WELLERO.Visuals.DisplayOnly.DisplayOnlyVisual>> floorVisuals, WELLERO.Model.IVisualRepresentation change)
        {
            foreach (var floor in _iAllVisuals.Keys)
                if (_iAllVisuals[floor].ContainsKey(change.VisualRepresentationId))
                    foreach (var vis in _iAllVisuals[floor][change.VisualRepresentationId])
                        vis.SetClipping(new System.Windows.Media.RectangleGeometry(new System.Windows.Rect(0, 0, 0, 0)));
        }

        /// <summary>
        /// Removes from the display only the visuals found in the given floor's dictionary, then
        /// empties and removes the id on every floor. Unknown ids are ignored.
        /// </summary>
        private void ProcessDeletedIVisualRepresentation(System.Collections.Generic.IDictionary<int, System.Collections.Generic.IList<WELLERO.Visuals.DisplayOnly.DisplayOnlyVisual>> floorVisuals, WELLERO.Model.IVisualRepresentation change)
        {
            if (floorVisuals.ContainsKey(change.VisualRepresentationId))
            {
                var vsInvalidated = floorVisuals[change.VisualRepresentationId];
                foreach (var vis in vsInvalidated)
                    _iDovse.Remove(vis);
            }

            foreach (var floor in _iAllVisuals.Keys)
                if (_iAllVisuals[floor].ContainsKey(change.VisualRepresentationId))
                {
                    _iAllVisuals[floor][change.VisualRepresentationId].Clear();
                    _iAllVisuals[floor].Remove(change.VisualRepresentationId);
                }
        }

        /// <summary>
        /// Clips a visual only if it lacks some AlwaysVisible bit, so visuals carrying all of those
        /// bits, such as the problem icons, stay drawn on an invisible element.
        /// </summary>
        private void ClipVisualIfNotAlwaysVisible(WELLERO.Visuals.DisplayOnly.DisplayOnlyVisual visual)
        {
            if ((int)(visual.VisualRole & WELLERO.Visuals.DisplayOnly.VisualRole.AlwaysVisible) != (int)WELLERO.Visuals.DisplayOnly.VisualRole.AlwaysVisible)
                visual.SetClipping(new System.Windows.Media.RectangleGeometry(new System.Windows.Rect(0, 0, 0, 0)));
        }

        /// <summary>
        /// Element the adorners are attached to: the canvas during hints and the main window's
        /// content during a drag.
        /// </summary>
        private System.Windows.FrameworkElement AdornerScope { get; set; }

        /// <summary>
        /// Mask of visual roles to hide; a visual is clipped when its role shares any bit with it.
        /// </summary>
        private WELLERO.Visuals.DisplayOnly.VisualRole RolesHidden { get; set; }

        /// <summary>
        /// Sets either an empty clip or no clip, so reapplying the filter also un-hides visuals the
        /// mask no longer matches.
        /// </summary>
        private static void ClipVisualForAllVisibiltyRoles(WELLERO.Visuals.DisplayOnly.DisplayOnlyVisual visual, WELLERO.Visuals.DisplayOnly.VisualRole role)
        {
            visual.SetClipping((visual.VisualRole & role) > 0 ? new System.Windows.Media.RectangleGeometry(new System.Windows.Rect(0, 0, 0, 0)) : null);
        }

        private void ApplyVisualRolesVisibility()
        {
            foreach (var floor in _iAllVisuals.Keys)
            {
                foreach (var ve in _iAllVisuals[floor].Keys)
                {
                    foreach (var vis in _iAllVisuals[floor][ve])
                    {
                        ClipVisualForAllVisibiltyRoles(vis, RolesHidden);
                    }
                }
            }
        }

        /// <summary>
        /// Static, so all canvases in the process share one counter for default room names,
        /// starting at 1.
        /// </summary>
        private static int _roomCounter = 1;

        /// <summary>
        /// Holds a guideline and the coordinate it is currently drawn at. Coord is updated whenever
        /// the guideline moves, so later calls compare new values against the drawn coordinate.
        /// </summary>
        private class SnapHelper
        {
            public double Coord { get; set; }
            public WELLERO.Visuals.DisplayOnly.DisplayOnlyLine Guideline { get; set; }
        }

        /// <summary>
        /// Adorner that draws a fixed list of display-only visuals as its children and moves them
        /// by LeftOffset and TopOffset. The offsets are applied as a translation in
        /// GetDesiredTransform, and setting one asks the parent layer to update, so WPF arranges
        /// the adorner again with the new transform.
        /// </summary>
        private class MovedObjectAdorner : System.Windows.Documents.Adorner
        {
            /// <summary>
            /// A scale of 1 leaves the preview at its drawn size.
            /// </summary>
            private const double Scale = 1;
            private readonly System.Collections.Generic.IList<WELLERO.Visuals.DisplayOnly.DisplayOnlyVisual> _children;

            private double _leftOffset;
            private double _topOffset;

            public MovedObjectAdorner(System.Windows.UIElement owner, System.Collections.Generic.IList<WELLERO.Visuals.DisplayOnly.DisplayOnlyVisual> adornVisuals) : base(owner)
            {
                // Keeps the caller's list itself; that list's count and items are what the adorner
                // reports as its visual children.
                _children = adornVisuals;
            }

            public double LeftOffset
            {
                get
                {
                    return _leftOffset;
                }
                set
                {
                    _leftOffset = value;
                    UpdatePosition();
                }
            }

            public double TopOffset
            {
                get
                {
                    return _topOffset;
                }
                set
                {
                    _topOffset = value;
                    UpdatePosition();
                }
            }

            protected override int VisualChildrenCount => _children.Count;

            private void UpdatePosition()
            {
                // Parent is null before the adorner is added to a layer, so offsets set at that
                // point, as vm_StartMoveInAdornerLayer does, only store the value.
                var layer = (System.Windows.Documents.AdornerLayer)Parent;
                layer?.Update(AdornedElement);
            }

            protected override System.Windows.Media.Visual GetVisualChild(int index)
            {
                return _children[index];
            }

            /// <summary>
            /// The transforms are applied in this order: the base adorner transform, then the
            /// offset translation, then the unit scale.
            /// </summary>
            public override System.Windows.Media.GeneralTransform GetDesiredTransform(System.Windows.Media.GeneralTransform transform)
            {
                var result = new System.Windows.Media.GeneralTransformGroup();
                result.Children.Add(base.GetDesiredTransform(transform));
                result.Children.Add(new System.Windows.Media.TranslateTransform(_leftOffset, _topOffset));
                result.Children.Add(new System.Windows.Media.ScaleTransform(Scale, Scale));
                return result;
            }
        }
    }
}
