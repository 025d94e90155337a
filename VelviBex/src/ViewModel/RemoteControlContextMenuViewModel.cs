/*
 * Builds the right-click menu for elements on the selected floor. InitializeCommands empties the
 * command dictionary, finds the elements under the clicked point and passes each to
 * ProcessUserSettings, which adds one EditRAMCells entry if an element has an editable RAM cell.
 * Choosing that entry calls back into the attached HomeDrawingViewModel to open the user settings
 * dialog for that element. AttachHomeDrawingViewModel must be called before InitializeCommands,
 * because InitializeCommands reads the parent's selected floor.
 */
using System.Collections.Generic;
using System.Windows;
using VelviBex.Command;
using WELLERO.Model;

namespace VelviBex.ViewModel
{

    #region RemoteControlContextMenuViewModel implementation

    /// <summary>
    /// This class provides some user actions for right clicking on a virtual element associated
    /// with a BRINOTIA remote control.
    /// </summary>
    public class RemoteControlContextMenuViewModel : ViewModelBase, IContextMenuViewModel
    {
        #region Properties

        /// <summary>
        /// Initialize replaces this dictionary, and InitializeCommands clears whatever dictionary
        /// is held here, so a dictionary passed in from outside is emptied too.
        /// </summary>
        public IDictionary<ContextMenuCommandType, IList<ViewModelBase>> Commands { get; set; }

        #endregion Properties

        #region Public Methods

        public bool InitializeCommands(Point point)
        {
            Commands.Clear();
            // With no floor selected, the menu stays empty and false is returned.
            if (ParentVM.SelectedFloorViewModel == null)
                return false;

            FloorViewModel floorViewModel = ParentVM.SelectedFloorViewModel;
            // && binds tighter than ||. An element therefore matches when it is visible and its
            // fixed rectangle contains the point, or when its user settings display rectangle
            // contains the point, whatever its visibility. That display object must be a
            // SpecialVEProperties, or the cast throws.
            foreach (VEInVDProperties p in floorViewModel.FloorModel.VectorDrawing.VectorElements)
            {
                // Workaround because VisibleWhenLoggedInToBrinotia2, which would be used in the IF-part bellow, is false for a remote control.
                if (p.FixedBoundingRect.Contains(point) && p.Visible ||
                    p.UserSettingsDisplayVEProperties != null && ((SpecialVEProperties)(p.UserSettingsDisplayVEProperties)).BoundingRect.Contains(point))
                {
                    ProcessUserSettings(p);
                }
            }

            // Tells the caller whether any entry was added.
            return Commands.Count > 0;
        }


        public void Initialize(IDictionary<ContextMenuCommandType, IList<ViewModelBase>> commands)
        {
            Commands = commands;
        }


        public void AttachHomeDrawingViewModel(HomeDrawingViewModel hdvl)
        {
            ParentVM = hdvl;
        }

        #endregion Public Methods

        #region Private Properties

        HomeDrawingViewModel ParentVM { get; set; }

        #endregion Private Properties

        #region Constructors

        public RemoteControlContextMenuViewModel()
        {
            Commands = new Dictionary<ContextMenuCommandType, IList<ViewModelBase>>();
        }

        #endregion Constructors

        public void ProcessUserSettings(VEInVDProperties ve)
        {
            foreach (MEMCellData c in ve.VE.RAMCells)
            {
                // Unknown, CellHexLabel and TransparentSoftwareConstant editors do not count as
                // editable, and any other editor type qualifies.
                if (c.MemCellValueEditor != MemCellValueEditorTypes.Unknown &&
                    c.MemCellValueEditor != MemCellValueEditorTypes.CellHexLabel &&
                    c.MemCellValueEditor != MemCellValueEditorTypes.TransparentSoftwareConstant)
                {
                    // Only the first qualifying cell adds the entry. Later matches, from the same
                    // element or another one under the point, are skipped because the key is
                    // already present.
                    if (!Commands.ContainsKey(ContextMenuCommandType.EditRAMCells))
                    {
                        RelayCommand<ViewModelBase> command = new RelayCommand<ViewModelBase>(ExecuteCommand);
                        var editMemCellViewModel = new ProjectContextMenuViewModel.EditMemCellViewModel{Command = command, VE = ve, CellType = MemCellType.RamValue};
                        Commands.Add(ContextMenuCommandType.EditRAMCells, new List<ViewModelBase> { editMemCellViewModel });
                    }
                }
            }
        }

        private void ExecuteCommand(ViewModelBase param)
        {
            // Any other parameter type is ignored.
            if (param is ProjectContextMenuViewModel.EditMemCellViewModel)
            {
                var evp = (ProjectContextMenuViewModel.EditMemCellViewModel)param;
                ParentVM.ShowUserSettingsDialog(evp.VE);
            }
        }
    }
    #endregion RemoteControlContextMenuViewModel implementation
}
