/*
 * Builds the right-click menu for the floor drawing. Given a click point, it finds the topmost
 * visible element under it and fills Commands with entries grouped by ContextMenuCommandType. Each
 * entry is a small view model that carries a RelayCommand and the element or cell it acts on.
 * AttachHomeDrawingViewModel must be called first, because hit-testing, model edits and every
 * dialog go through that parent and its Events broker. When an entry runs, ExecuteCommand or a
 * dedicated Execute method either toggles an overlay on the parent, opens a dialog, or raises a
 * suggestion event whose accept command later writes the user's choices back and asks for a
 * redraw.
 */
#region Usings

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using VelviBex.Command;
using VelviBex.Model;
using VelviBex.UsersManagement.Model;
using VelviBex.Utils;
using VelviBex.View.Dialogs;
using VelviBex.ViewModel.Dialogs;
using VelviBex.ViewModel.Tools;
using log4net;

using WELLERO.Helpers;
using WELLERO.Model;

using Utils.Localisation;


#endregion

namespace VelviBex.ViewModel
{
    /// <summary>
    /// One instance is reused across menus: each initialization clears and refills the same
    /// Commands dictionary, unless Initialize has swapped in another one.
    /// </summary>
    public class ProjectContextMenuViewModel : ViewModelBase, IContextMenuViewModel
    {
        #region Private properties

        /// <summary>
        /// Parent drawing view model that supplies the selected floor, the model mutation methods
        /// and the Events broker. It is null until AttachHomeDrawingViewModel runs, and every
        /// initialization and command dereferences it without a check.
        /// </summary>
        private HomeDrawingViewModel ParentVM { get; set; }

        #endregion


        #region Constructor

        public ProjectContextMenuViewModel()
        {
            // Starts with an empty dictionary so that InitializeCommands can Clear it; Initialize
            // may later replace it with a caller-owned dictionary.
            Commands = new Dictionary<ContextMenuCommandType, IList<ViewModelBase>>();
        }

        #endregion


        #region Nested type: CommandViewModel

        /// <summary>
        /// Menu entry for showing or hiding one RAM or ROM cell on an element. VEId, CellType and
        /// CellId are what ExecuteCommand passes to the parent to create or delete that cell's
        /// overlay. The size, editor type and editor parameter properties are not set anywhere in
        /// this class.
        /// </summary>
        public class GenericMemCellViewModel : ViewModelBase
        {
            /// <summary>
            /// Wraps the RelayCommand together with its display text, which is the cell's
            /// description, or its name when the description is empty.
            /// </summary>
            public CommandViewModel Command { get; set; }
            public int VEId { get; set; }
            public MemCellType CellType { get; set; }
            public int CellId { get; set; }
            public MEMCellSize CellSize { get; set; }
            public MemCellValueEditorTypes CellEditorType { get; set; }
            public XmlLocalString CellEditorParam { get; set; }
        }
        /// <summary>
        /// Single entry that opens the bulk cell editor for one element; CellType decides whether
        /// ExecuteCommand gathers the element's RAM cells or its ROM cells.
        /// </summary>
        public class EditMemCellViewModel : ViewModelBase
        {
            public ICommand Command { get; set; }
            public VEInVDProperties VE { get; set; }
            public MemCellType CellType { get; set; }
        }
        public class DisplayMemCellViewModel : GenericMemCellViewModel
        {
            /// <summary>
            /// True when the element already has an overlay for this cell, so running the command
            /// deletes the overlay instead of creating one.
            /// </summary>
            public bool IsDisplayed { get; set; }
        }

        /// <summary>
        /// Entry for a clicked on-canvas cell value box; its command opens the box's text and font
        /// size settings.
        /// </summary>
        public class ConfigureMemCellInVEPropertiesViewModel : ViewModelBase
        {
            public CommandViewModel Command { get; set; }
            public MemCellInVEProperties MemCellInVEProperties { get; set; }
        }

        /// <summary>
        /// Entry for the element's description box; its command opens the description text and
        /// visibility settings.
        /// </summary>
        public class ConfigureVEDescriptionDisplayVEPropertiesViewModel : ViewModelBase
        {
            public CommandViewModel Command { get; set; }
            public VEDescriptionDisplayVEProperties VeDescriptionDisplayVeProperties { get; set; }
        }

        public class ConfigureMobileDisplayViewModel : ViewModelBase
        {
            public CommandViewModel Command { get; set; }
            public MobileDisplayProperties MobileDisplayProperties { get; set; }
            /// <summary>
            /// Index of the clicked grid cell. A negative value makes ExecuteCommand open the whole
            /// grid's settings instead of one cell's description.
            /// </summary>
            public int CellIndexToConfigure { get; set; }
        }
        

        /// <summary>
        /// Entry bound to a whole element. The derived types below add no data; they exist so that
        /// ExecuteCommand can tell the entries apart by runtime type.
        /// </summary>
        public class VECommandViewModel : ViewModelBase
        {
            public ICommand Command { get; set; }
            public VEInVDProperties VEInVDProperties { get; set; }
            /// <summary>
            /// For toggle entries, true when the overlay already exists, which turns the command
            /// into a delete.
            /// </summary>
            public bool IsChecked { get; set; }
            public bool Fc { get; set; }
            public Group MyGroup { get; set; }
        }

        /// <summary>
        /// Opens the preset selector for VEInVDProperties.
        /// </summary>
        public class PresetSelectorContextMenuViewModel : VECommandViewModel
        {
        }

        /// <summary>
        /// Toggles the element's user settings display.
        /// </summary>
        public class UserSettingsDisplayViewModel : VECommandViewModel
        {
        }

        /// <summary>
        /// Toggles the element's description display.
        /// </summary>
        public class VEDescriptionDisplayViewModel : VECommandViewModel
        {
        }

        /// <summary>
        /// Entry for radio registration. Command, RegisterCommand and UnregisterCommand are filled
        /// differently for HRF, ZWIR and EnOcean, and any property not set for a protocol stays
        /// null.
        /// </summary>
        public class ProgramRFMViewModel : ViewModelBase
        {
            public ICommand RegisterCommand { get; set; }
            public ICommand UnregisterCommand { get; set; }
            public ICommand Command { get; set; }
            public VEInVDProperties VE { get; set; }
        }

        #endregion


        #region Implementation of IContextMenuViewModel

        /// <summary>
        /// Keyed by menu section; each list holds that section's entries in the order they were
        /// added. Initialize replaces the whole dictionary.
        /// </summary>
        public IDictionary<ContextMenuCommandType, IList<ViewModelBase>> Commands { get; set; }

        /// <summary>
        /// Rebuilds Commands for a click at point and returns whether anything was added. Elements
        /// are tried from the highest DisplayZOrderPriority down and invisible ones are skipped, so
        /// the first hit is the element drawn on top. A hit on an element's own bounds gives the
        /// full element menu. Otherwise a hit on one of its cell boxes or on its description box
        /// gives a single configure entry. Either outcome ends the search. If no element matched, a
        /// mobile display under the point is tried last.
        /// </summary>
        public bool InitializeCommands(Point point)
        {
            // Clearing first keeps entries from the previous click out of this menu.
            Commands.Clear();

            // With no floor selected there is nothing to hit-test, so the menu stays empty and
            // false is returned.
            if (ParentVM.SelectedFloorViewModel == null)
                return false;

            FloorViewModel currentFloorVm = ParentVM.SelectedFloorViewModel;

            foreach (VEInVDProperties ve in currentFloorVm.FloorModel.VectorDrawing.VectorElements.OrderByDescending(ve => ve.DisplayZOrderPriority))
            {
                if (!ve.Visible)
                    continue;

                // FixedBoundingRect is the element's own bounds. Cell and description boxes are
                // tested further down, and only when this test fails.
                if (ve.FixedBoundingRect.Contains(point))
                {
                    // ProcessPresets and ProcessVEDescription always add an entry, so any element
                    // hit here produces a non-empty menu and the method returns true.
                    ProcessROMCells(ve);
                    ProcessRAMCells(ve);
                    ProcessPresets(ve);
                    ProcessVEDescription(ve);

                    #region RFM/FSR retasking commands

                    // Protocol is stored as text and compared with the enum member's name.
                    // Registration entries appear only when RomHelper reports the element as
                    // registrable, and each protocol gets its own section.
                    if (RomHelper.VEIsRegistrable(ve) && ve.StandardROMObjectProperties.Protocol == VEProtocol.EnOcean.ToString())
                    {
                        ProcessIncludeEnOcean(ve);
                    }

                    if (RomHelper.VEIsRegistrable(ve) && ve.StandardROMObjectProperties.Protocol == VEProtocol.ZWIR.ToString())
                    {
                        ProcessIncludeZWIR(ve);
                    }

                    if (RomHelper.VEIsRegistrable(ve) && ve.StandardROMObjectProperties.Protocol == VEProtocol.HRF.ToString())
                    {
                        ProcessRFMs(ve);
                    }

                    #endregion


                    // Delete is offered for every element except those that RomHelper classifies
                    // as system objects.
                    if (!RomHelper.VEIsSystemObject(ve))
                    {
                        ProcessDelete(ve);
                    }

                    // Group assignment is offered only for FSR elements, and only when the
                    // security model has more than one group; with zero or one group the section
                    // is left out entirely.
                    if (ve.StandardROMObjectProperties.Protocol == VEProtocol.FSR.ToString())
                    {
                        if (!Commands.ContainsKey(ContextMenuCommandType.AddToGroup))
                        {
                            var cmd = new RelayCommand<ViewModelBase>(
                                ExecuteAddToGroupCommand,
                                CanExecuteCommand);

                            var commandVm = new VECommandViewModel
                            {
                                Command = cmd,
                                VEInVDProperties = ve
                            };

                            if (currentFloorVm.ParentHomeDrawingViewModel.Security.Groups.Count() > 1)
                                Commands.Add(ContextMenuCommandType.AddToGroup, new List<ViewModelBase> { commandVm });
                        }
                    }

                    // Only the topmost element under the point contributes, even when lower
                    // elements also contain the point.
                    break;
                }

                // Reached only when the point missed the element's own bounds. A hit on a visible
                // cell box of this element ends the search with that box's configure entry.
                if (ProcessMemCellsInVEProperties(ve, point))
                    break;

                if (ProcessVEDescriptionDisplayVEProperties(ve, point))
                    break;
            }

            // Fallback: a mobile display is consulted only when no element produced any entry.
            if (Commands.Count == 0)
            {
                MobileDisplayProperties mobileDisplay;
                int cellIndex;
                if (ParentVM.SelectMobileDisplayUnderPoint(point, out mobileDisplay, out cellIndex))
                {
                    ProcessMobileDisplay(mobileDisplay, cellIndex);
                }
            }

            return Commands.Count > 0;
        }
        /// <summary>
        /// Builds the full element menu for an element the caller already holds, without
        /// hit-testing. It uses a default Point, which is (0, 0), and strict true, so
        /// ProcessMemCellsInVEProperties takes the element's first cell box whatever its visibility
        /// or position. ProcessVEDescriptionDisplayVEProperties does not read strict and still
        /// tests visibility and bounds against that point. Nothing is returned; callers read
        /// Commands.
        /// </summary>
        public void InitializeCommandsForPreset(VEInVDProperties VeInVd)
        {
            Commands.Clear();

            FloorViewModel currentFloorVm = ParentVM.SelectedFloorViewModel;
            VEInVDProperties ve = VeInVd;
            Point point1 = new Point();
            bool strict1 = true;
            ProcessROMCells(ve);
            ProcessRAMCells(ve);
            ProcessPresets(ve);
            ProcessVEDescription(ve);

            #region RFM/FSR retasking commands

            if (RomHelper.VEIsRegistrable(ve) && ve.StandardROMObjectProperties.Protocol == VEProtocol.EnOcean.ToString())
            {
                ProcessIncludeEnOcean(ve);
            }

            if (RomHelper.VEIsRegistrable(ve) && ve.StandardROMObjectProperties.Protocol == VEProtocol.ZWIR.ToString())
            {
                ProcessIncludeZWIR(ve);
            }

            if (RomHelper.VEIsRegistrable(ve) && ve.StandardROMObjectProperties.Protocol == VEProtocol.HRF.ToString())
            {
                ProcessRFMs(ve);
            }

            #endregion


            if (!RomHelper.VEIsSystemObject(ve))
            {
                ProcessDelete(ve);
            }

            ProcessMemCellsInVEProperties(ve, point1, strict1);
            ProcessVEDescriptionDisplayVEProperties(ve, point1, strict1);

            if (Commands.Count == 0)
            {
                MobileDisplayProperties mobileDisplay;
                int cellIndex;
                if (ParentVM.SelectMobileDisplayUnderPoint(point1, out mobileDisplay, out cellIndex))
                {
                    ProcessMobileDisplay(mobileDisplay, cellIndex);
                }
            }
        }
        /// <summary>
        /// Replaces the dictionary that later initializations clear and fill, so the caller can own
        /// the collection. Passing null makes the next initialization throw when it calls Clear.
        /// </summary>
        public void Initialize(IDictionary<ContextMenuCommandType, IList<ViewModelBase>> commands)
        {
            Commands = commands;
        }

        /// <summary>
        /// Must be called before any initialization or command execution, since all of them go
        /// through ParentVM.
        /// </summary>
        public void AttachHomeDrawingViewModel(HomeDrawingViewModel hdvl)
        {
            ParentVM = hdvl;
        }

        /// <summary>
        /// For the element's RAM cells, adds at most one user settings display toggle and one
        /// show/hide entry per displayable cell under DisplayRAMCells. Any cell with an editor
        /// other than None, NoGroups or PA is enough to add the toggle; later cells of that kind
        /// are skipped by the ContainsKey check.
        /// </summary>
        private void ProcessRAMCells(VEInVDProperties ve)
        {
            // User settings menu item
            foreach (var memCell in ve.VE.RAMCells)
            {
                if (memCell.MemCellValueEditor != MemCellValueEditorTypes.None &&
                    memCell.MemCellValueEditor != MemCellValueEditorTypes.NoGroups &&
                    memCell.MemCellValueEditor != MemCellValueEditorTypes.PA)
                {
                    if (!Commands.ContainsKey(ContextMenuCommandType.UserSettingsDisplay))
                    {
                        var cmd = new RelayCommand<ViewModelBase>(
                            ExecuteCommand);

                        // IsChecked records whether the element already has user settings display
                        // properties; ExecuteCommand uses it to choose delete over create.
                        var commandVm = new UserSettingsDisplayViewModel
                        {
                            Command = cmd,
                            VEInVDProperties = ve,
                            IsChecked = ve.UserSettingsDisplayVEProperties != null,
                        };

                        Commands.Add(ContextMenuCommandType.UserSettingsDisplay, new List<ViewModelBase> { commandVm });
                    }
                }

                // A non-displayable cell can still trigger the toggle above, but it gets no
                // show/hide entry.
                if (!memCell.IsDisplayable)
                    continue;

                // Linear search of the element's existing cell overlays for a RAM overlay with the
                // same Id. For example, an overlay list holding only ROM cell 3 does not mark RAM
                // cell 3 as displayed.
                bool isMemCellInVeProperties = false;
                foreach (var memCellInVeProperties in ve.MemCellInVEPropertiesList)
                {
                    if (memCellInVeProperties.MemCellType == MemCellType.RAM && memCellInVeProperties.MemCell.Id.Equals(memCell.Id))
                    {
                        isMemCellInVeProperties = true;
                        break;
                    }
                }

                var disableMemCell = new RelayCommand<ViewModelBase>(
                  ExecuteCommand,CanExecuteCommand);
                // The label falls back to the cell name when the description is null or empty.
                var memCellCommand = new CommandViewModel(memCell.Description.IsNullOrEmpty() ? memCell.Name.Phrase : memCell.Description.Phrase, disableMemCell);
                var memCellCommandVm = new DisplayMemCellViewModel
                {
                    Command = memCellCommand,
                    VEId = ve.StandardROMObjectProperties.ObjectId,
                    CellId = memCell.Id,
                    CellType = MemCellType.RAM,
                    IsDisplayed = isMemCellInVeProperties
                };

                // The section list is created on first use, so an element with no displayable RAM
                // cells leaves no empty section.
                if (!Commands.ContainsKey(ContextMenuCommandType.DisplayRAMCells))
                    Commands.Add(ContextMenuCommandType.DisplayRAMCells, new List<ViewModelBase>());

                IList<ViewModelBase> displayMemCellsCommands = Commands[ContextMenuCommandType.DisplayRAMCells];
                displayMemCellsCommands.Add(memCellCommandVm);
            }
        }
        /// <summary>
        /// Works like ProcessRAMCells but for ROM cells. The one-time entry it adds is
        /// EditROMCells, which opens the bulk ROM cell editor instead of a display toggle. Unlike
        /// its RAM counterpart, this method is public.
        /// </summary>
        public void ProcessROMCells(VEInVDProperties ve)
        {
            foreach (var memCell in ve.VE.ROMCells)
            {
                if (memCell.MemCellValueEditor != MemCellValueEditorTypes.None &&
                    memCell.MemCellValueEditor != MemCellValueEditorTypes.PA &&
                    memCell.MemCellValueEditor != MemCellValueEditorTypes.NoGroups)
                {
                    if (!Commands.ContainsKey(ContextMenuCommandType.EditROMCells))
                    {
                        var cmd = new RelayCommand<ViewModelBase>(
                             ExecuteCommand);

                        var commandVm = new EditMemCellViewModel
                        {
                            Command = cmd,
                            VE = ve,
                            CellType = MemCellType.ROM
                        };

                        Commands.Add(ContextMenuCommandType.EditROMCells, new List<ViewModelBase> { commandVm });
                    }
                }

                if (!memCell.IsDisplayable)
                    continue;

                bool isMemCellInVeProperties = false;
                foreach (var memCellInVeProperties in ve.MemCellInVEPropertiesList)
                {
                    // Type is checked as well as Id, so a RAM overlay with the same Id does not
                    // count as displayed.
                    if (memCellInVeProperties.MemCellType == MemCellType.ROM && memCellInVeProperties.MemCell.Id.Equals(memCell.Id))
                    {
                        isMemCellInVeProperties = true;
                        break;
                    }
                }

                var disableMemCell = new RelayCommand<ViewModelBase>(
                    ExecuteCommand,CanExecuteCommand);
                var memCellCommand = new CommandViewModel(memCell.Description.IsNullOrEmpty() ? memCell.Name.Phrase : memCell.Description.Phrase, disableMemCell);
                var memCellCommandVm = new DisplayMemCellViewModel
                {
                    Command = memCellCommand,
                    VEId = ve.StandardROMObjectProperties.ObjectId,
                    CellId = memCell.Id,
                    CellType = MemCellType.ROM,
                    IsDisplayed = isMemCellInVeProperties
                };

                if (!Commands.ContainsKey(ContextMenuCommandType.DisplayROMCells))
                    Commands.Add(ContextMenuCommandType.DisplayROMCells, new List<ViewModelBase>());

                IList<ViewModelBase> displayMemCellsCommands = Commands[ContextMenuCommandType.DisplayROMCells];
                displayMemCellsCommands.Add(memCellCommandVm);
            }
        }
        /// <summary>
        /// Adds one preset selector entry on every call. The entry itself has no ContainsKey guard,
        /// so calling this twice on the same dictionary lists two preset entries.
        /// </summary>
        private void ProcessPresets(VEInVDProperties ve)
        {
            if (!Commands.ContainsKey(ContextMenuCommandType.Presets))
                Commands.Add(ContextMenuCommandType.Presets, new List<ViewModelBase>());

            IList<ViewModelBase> presetMemCellsCommands = Commands[ContextMenuCommandType.Presets];

                var cmd = new RelayCommand<ViewModelBase>(
                    ExecuteCommand, CanExecuteCommand);

                var commandVm = new PresetSelectorContextMenuViewModel
                {
                    Command = cmd,
                    VEInVDProperties = ve
                };

            presetMemCellsCommands.Add(commandVm);
        }
        /// <summary>
        /// Adds the description display toggle, with IsChecked set when the element already has
        /// description display properties. Dictionary.Add throws ArgumentException if the
        /// VEDescriptionDisplay key is already present, so this must run at most once per cleared
        /// dictionary; each initializer calls it once.
        /// </summary>
        private void ProcessVEDescription(VEInVDProperties ve)
        {
            var cmd = new RelayCommand<ViewModelBase>(
                ExecuteCommand);

            var commandVm = new VEDescriptionDisplayViewModel
            {
                Command = cmd,
                VEInVDProperties = ve,
                IsChecked = ve.VEDescriptionDisplayVEProperties != null,
            };

            Commands.Add(ContextMenuCommandType.VEDescriptionDisplay, new List<ViewModelBase> { commandVm });
        }

        /// <summary>
        /// Adds a configure entry for the first of the element's cell boxes that is visible and
        /// contains point, then returns true. With strict true, the first box is taken without any
        /// test. An element with no cell boxes returns false. The entry is labelled "Configure: "
        /// followed by the cell's description.
        /// </summary>
        private bool ProcessMemCellsInVEProperties(VEInVDProperties ve, Point point, bool strict = false)
        {
            foreach (var memCellInVeProperties in ve.MemCellInVEPropertiesList)
            {
                if (!strict)
                {
                    if (!memCellInVeProperties.Visible || !memCellInVeProperties.BoundingRect.Contains(point))
                        continue;
                }

                var cmd = new RelayCommand<ViewModelBase>(
                     ExecuteCommand, CanExecuteCommand);
                var commandVm = new CommandViewModel("Configure: " + memCellInVeProperties.MemCell.Description.Phrase, cmd);
                
                var disableMemCellCommandVm = new ConfigureMemCellInVEPropertiesViewModel
                {
                    Command = commandVm,
                    MemCellInVEProperties = memCellInVeProperties
                };

                if (!Commands.ContainsKey(ContextMenuCommandType.MemCellInVEProperties))
                    Commands.Add(ContextMenuCommandType.MemCellInVEProperties, new List<ViewModelBase>());

                IList<ViewModelBase> displayMemCellsCommands = Commands[ContextMenuCommandType.MemCellInVEProperties];
                displayMemCellsCommands.Add(disableMemCellCommandVm);

                return true;
            }

            return false;
        }
        /// <summary>
        /// Adds a configure entry and returns true when the element has description display
        /// properties that are visible and whose bounding box contains point. Returns false when
        /// the properties are null or either test fails.
        /// </summary>
        private bool ProcessVEDescriptionDisplayVEProperties(VEInVDProperties ve, Point point, bool strict = false)
        {
            if (ve.VEDescriptionDisplayVEProperties == null)
                return false;

            if (!ve.VEDescriptionDisplayVEProperties.Visible || !ve.VEDescriptionDisplayVEProperties.BoundingRect.Contains(point))
                return false;

            var cmd = new RelayCommand<ViewModelBase>(
                 ExecuteCommand, CanExecuteCommand);
            var commandVm = new CommandViewModel("Configure: ", cmd);

            var disableMemCellCommandVm = new ConfigureVEDescriptionDisplayVEPropertiesViewModel
            {
                Command = commandVm,
                VeDescriptionDisplayVeProperties = ve.VEDescriptionDisplayVEProperties
            };

            if (!Commands.ContainsKey(ContextMenuCommandType.VEDescriptionDisplayConfigure))
                Commands.Add(ContextMenuCommandType.VEDescriptionDisplayConfigure, new List<ViewModelBase>());

            IList<ViewModelBase> displayMemCellsCommands = Commands[ContextMenuCommandType.VEDescriptionDisplayConfigure];
            displayMemCellsCommands.Add(disableMemCellCommandVm);

            return true;
        }
        /// <summary>
        /// Adds a configure entry for a mobile display; cellId is the hit cell's index and is
        /// stored as CellIndexToConfigure.
        /// </summary>
        private void ProcessMobileDisplay(MobileDisplayProperties mobileDisplay, int cellId)
        {
            var cmd = new RelayCommand<ViewModelBase>(
                 ExecuteCommand, CanExecuteCommand);
            var commandVm = new CommandViewModel("Configure: ", cmd);

            var configureMobileDisplayVm = new ConfigureMobileDisplayViewModel
            {
                Command = commandVm,
                MobileDisplayProperties = mobileDisplay,
                CellIndexToConfigure = cellId
            };

            if (!Commands.ContainsKey(ContextMenuCommandType.MobileDisplayConfigure))
                Commands.Add(ContextMenuCommandType.MobileDisplayConfigure, new List<ViewModelBase>());

            IList<ViewModelBase> configureMobileDisplayCommands = Commands[ContextMenuCommandType.MobileDisplayConfigure];
            configureMobileDisplayCommands.Add(configureMobileDisplayVm);
        }
        /// <summary>
        /// HRF elements get one entry with two commands: a register command, enabled only while the
        /// ConToPcb connection is open, and a set-id command that is always enabled.
        /// UnregisterCommand stays null.
        /// </summary>
        private void ProcessRFMs(VEInVDProperties ve)
        {
            if (!Commands.ContainsKey(ContextMenuCommandType.ProgramRFM))
            {
                var registerCommand = new RelayCommand<ViewModelBase>(
                      ExecuteRegisterIdRFMCommand, CanExecuteRegisterIdRFMCommand);

                var setIdCommand = new RelayCommand<ViewModelBase>(
                     ExecuteSetIdRFMCommand, CanExecuteCommand);

                var commandVm = new ProgramRFMViewModel
                {
                    RegisterCommand = registerCommand,
                    Command = setIdCommand,
                    VE = ve
                };

                Commands.Add(ContextMenuCommandType.ProgramRFM, new List<ViewModelBase> { commandVm });
            }
        }
        /// <summary>
        /// ZWIR devices get register, unregister and show-info actions. Both register and
        /// unregister are enabled only while the connection is open.
        /// </summary>
        private void ProcessIncludeZWIR(VEInVDProperties ve)
        {
            if (!Commands.ContainsKey(ContextMenuCommandType.IncludeZWIR))
            {
                var registerCommand = new RelayCommand<ViewModelBase>(
                      ExecuteRegisterIdRFMCommand, CanExecuteRegisterIdRFMCommand);

                var unregisterCommand = new RelayCommand<ViewModelBase>(
                      ExecuteUnregisterCommand, CanExecuteRegisterIdRFMCommand);

                var showInfoCommand = new RelayCommand<ViewModelBase>(
                     ExecuteShowInfoCommand, CanExecuteCommand);

                var commandVm = new ProgramRFMViewModel
                {
                    RegisterCommand = registerCommand,
                    UnregisterCommand = unregisterCommand,
                    Command = showInfoCommand,
                    VE = ve
                };

                Commands.Add(ContextMenuCommandType.IncludeZWIR, new List<ViewModelBase> { commandVm });
            }
        }
        /// <summary>
        /// EnOcean elements get only a register command; Command and UnregisterCommand stay null.
        /// </summary>
        private void ProcessIncludeEnOcean(VEInVDProperties ve)
        {
            if (!Commands.ContainsKey(ContextMenuCommandType.IncludeEnOcean))
            {
                var registerCommand = new RelayCommand<ViewModelBase>(
                      ExecuteRegisterIdRFMCommand, CanExecuteRegisterIdRFMCommand);

                var commandVm = new ProgramRFMViewModel
                {
                    RegisterCommand = registerCommand,
                    VE = ve
                };

                Commands.Add(ContextMenuCommandType.IncludeEnOcean, new List<ViewModelBase> { commandVm });
            }
        }
        /// <summary>
        /// Only one Delete entry per menu, bound to the first element that reaches this method.
        /// </summary>
        private void ProcessDelete(VEInVDProperties ve)
        {
            if (!Commands.ContainsKey(ContextMenuCommandType.Delete))
            {
                var cmd = new RelayCommand<ViewModelBase>(
                    ExecuteDeleteCommand, CanExecuteCommand);

                var commandVm = new VECommandViewModel
                {
                    Command = cmd,
                    VEInVDProperties = ve
                };

                Commands.Add(ContextMenuCommandType.Delete, new List<ViewModelBase> { commandVm });
            }
        }

        /// <summary>
        /// Shared CanExecute for entries that are always enabled.
        /// </summary>
        private bool CanExecuteCommand(ViewModelBase param)
        {
            return true;
        }
        /// <summary>
        /// Enables radio registration only while the singleton connection reports it is open. This
        /// reads live state, so the result can change between building the menu and querying the
        /// command.
        /// </summary>
        private bool CanExecuteRegisterIdRFMCommand(ViewModelBase param)
        {
            return ConToPcb.Singleton.IsOpened;
        }

        /// <summary>
        /// Central handler for most entries; it dispatches on the parameter's runtime type. Derived
        /// types are tested directly, so preset selector, user settings display and description
        /// display entries reach their own branches even though all of them derive from
        /// VECommandViewModel. A parameter that matches no branch does nothing.
        /// </summary>
        private void ExecuteCommand(ViewModelBase param)
        {
            if (param is DisplayMemCellViewModel)
            {
                DisplayMemCellViewModel dmcVm = (DisplayMemCellViewModel)param;

                // Toggle: if the cell has no overlay one is created, and if it has one it is
                // deleted. Both go through the parent, using the element's object Id.
                if (!dmcVm.IsDisplayed)
                {
                    ParentVM.CreateMemCellInVEProperties(dmcVm.VEId, dmcVm.CellType, dmcVm.CellId);
                }
                else
                {
                    ParentVM.DeleteMemCellInVEProperties(dmcVm.VEId, dmcVm.CellType, dmcVm.CellId);
                }
            }
            else if (param is ConfigureMemCellInVEPropertiesViewModel)
            {
                ConfigureMemCellInVEPropertiesViewModel cmceVm = (ConfigureMemCellInVEPropertiesViewModel)param;

                // No dialog is opened here. The parent's event carries the current texts and font
                // size, and the accept command writes them back when the user confirms.
                var acceptCommand =
                    new RelayCommand<HomeDrawingViewModel.EventBroker.SuggestedMemCellInVEConfigurationEventArgs>(
                        ConfigureMemCellInVEPropertiesAcceptCommandExecuted,
                        CanConfigureMemCellInVEPropertiesCommandExecute);
                HomeDrawingViewModel.EventBroker.SuggestedMemCellInVEConfigurationEventArgs eventArgs =
                    new HomeDrawingViewModel.EventBroker.SuggestedMemCellInVEConfigurationEventArgs
                    {
                        MemCellInVEProperties = cmceVm.MemCellInVEProperties,
                        AcceptCommand = acceptCommand,
                        TextBeforeValue = cmceVm.MemCellInVEProperties.TextBeforeValue,
                        TextAfterValue = cmceVm.MemCellInVEProperties.TextAfterValue,
                        SelectedTextFontSize = cmceVm.MemCellInVEProperties.TextFontSize
                    };

                // Offers every integer size from Consts.DisplayMinFontSize to
                // Consts.DisplayMaxFontSize inclusive. If these were 8 and 12, the list would be
                // 8, 9, 10, 11 and 12; an inverted range gives an empty list.
                List<int> textFontSizes = new List<int>();
                for (int i = Consts.DisplayMinFontSize; i <= Consts.DisplayMaxFontSize; i++)
                {
                    textFontSizes.Add(i);
                }

                eventArgs.TextFontSizes = new ReadOnlyCollection<int>(textFontSizes);

                ParentVM.Events.SuggestMemCellInVEConfiguration(eventArgs);
            }
            else if (param is EditMemCellViewModel)
            {
                var emcVm = (EditMemCellViewModel)param;

                var memCellsEditorWindowEventArgs = new HomeDrawingViewModel.EventBroker.SuggestedMemCellsEditorWindowEventArgs();
                // Filled through EditToolVEMover.UpdateCells from the element's RAM cells or ROM
                // cells. A CellType other than RAM or ROM leaves the list empty.
                var memCellsForEdit = new List<MEMCellData>();

                switch (emcVm.CellType)
                {
                    case MemCellType.RAM:
                    {
                        memCellsEditorWindowEventArgs.CellType = MemCellType.RAM;

                        foreach (var memCell in emcVm.VE.VE.RAMCells)
                        {
                            EditToolVEMover.UpdateCells(memCell, emcVm.VE, memCellsForEdit, emcVm.CellType);
                        }

                        break;
                    }
                    case MemCellType.ROM:
                    {
                        memCellsEditorWindowEventArgs.CellType = MemCellType.ROM;

                        foreach (var memCell in emcVm.VE.VE.ROMCells)
                        {
                            EditToolVEMover.UpdateCells(memCell, emcVm.VE, memCellsForEdit, emcVm.CellType);
                        }

                        break;
                    }
                }

                // Sorted by MemCellOrder; OrderBy is stable, so cells with equal order keep the
                // order in which they were gathered.
                memCellsForEdit = memCellsForEdit.OrderBy(p => p.MemCellOrder).ToList();

                memCellsEditorWindowEventArgs.MemCells = new ReadOnlyCollection<MEMCellData>(memCellsForEdit);

                var acceptCommand = new RelayCommand<HomeDrawingViewModel.EventBroker.SuggestedMemCellsEditorWindowEventArgs>(
                        MemCellsEditorAcceptCommandExecuted);

                memCellsEditorWindowEventArgs.AcceptCommand = acceptCommand;

                memCellsEditorWindowEventArgs.VE = emcVm.VE;

                ParentVM.Events.SuggestMemCellsEditorWindow(memCellsEditorWindowEventArgs);
            }
            else if (param is PresetSelectorContextMenuViewModel)
            {
                VECommandViewModel cm = (VECommandViewModel)param;
                VEInVDProperties ve = cm.VEInVDProperties;

                // The compatibility mode is set on the element before the preset dialog is built.
                ve.VE.CompatMode = Consts.CompatibilityMode;

                PresetSelectorViewModel presetSelectorViewModel = new PresetSelectorViewModel(this.ParentVM, ve);
                PresetSelectorView presetSelectorView = new PresetSelectorView(presetSelectorViewModel) { Owner = Application.Current.MainWindow };
                
                // ShowDialog blocks until the dialog closes; ApplyPreset then runs with the
                // dialog's Preset value.
                presetSelectorView.ShowDialog();
                presetSelectorViewModel.ApplyPreset(presetSelectorView.Preset);
            }
            else if (param is UserSettingsDisplayViewModel)
            {
                UserSettingsDisplayViewModel usdVm = (UserSettingsDisplayViewModel)param;
                // IsChecked was captured when the menu was built: unchecked creates the user
                // settings display, checked deletes it.
                if (!usdVm.IsChecked)
                {
                    ParentVM.CreateUserSettingsDisplayVEProperties(usdVm.VEInVDProperties);
                }
                else
                {
                    ParentVM.DeletedUserSettingsDisplayVEProperties(usdVm.VEInVDProperties);
                }
            }
            else if (param is VEDescriptionDisplayViewModel)
            {
                VEDescriptionDisplayViewModel veDescriptionDisplayVm = (VEDescriptionDisplayViewModel)param;
                // Same toggle pattern, applied to the element's description display.
                if (!veDescriptionDisplayVm.IsChecked)
                {
                    ParentVM.CreateVEDescriptionDisplayVEProperties(veDescriptionDisplayVm.VEInVDProperties, null);
                }
                else
                {
                    ParentVM.DeletedVEDescriptionDisplayVEProperties(veDescriptionDisplayVm.VEInVDProperties);
                }
            }
            else if (param is ConfigureVEDescriptionDisplayVEPropertiesViewModel)
            {
                // Works like the cell box branch: the event carries the current text and user
                // visibility, and the accept command applies them.
                ConfigureVEDescriptionDisplayVEPropertiesViewModel vedvepVm = (ConfigureVEDescriptionDisplayVEPropertiesViewModel)param;

                var acceptCommand =
                    new RelayCommand<HomeDrawingViewModel.EventBroker.SuggestedVEDescriptionDisplayConfigurationEventArgs>(
                        ConfigureVeDescriptionDisplayAcceptCommandExecuted,
                        CanConfigureVeDescriptionDisplayCommandExecute);
                var eventArgs =
                    new HomeDrawingViewModel.EventBroker.SuggestedVEDescriptionDisplayConfigurationEventArgs
                    {
                        VeDescriptionDisplayVeProperties = vedvepVm.VeDescriptionDisplayVeProperties,
                        AcceptCommand = acceptCommand,
                        DescriptionText = vedvepVm.VeDescriptionDisplayVeProperties.DescriptionText,
                        VisibleForUser = vedvepVm.VeDescriptionDisplayVeProperties.VisibleForUser
                    };

                ParentVM.Events.SuggestVeDescriptionDisplayConfiguration(eventArgs);
            }
            else if (param is ConfigureMobileDisplayViewModel)
            {
                ConfigureMobileDisplayViewModel camdVm = (ConfigureMobileDisplayViewModel)param;
                // A non-negative index edits one grid cell's description; a negative index opens
                // the grid's overall settings.
                if (camdVm.CellIndexToConfigure >= 0)
                {
                    ConfigureMobileDisplayCell(camdVm);
                }
                else
                {
                    ConfigureMobileDisplay(camdVm);
                }
            }
        }
        
        /// <summary>
        /// Shows a text dialog prefilled with the cell's current description. Only an OK result
        /// updates the description and requests a redraw; closing the dialog any other way leaves
        /// the model unchanged.
        /// </summary>
        private void ConfigureMobileDisplayCell(ConfigureMobileDisplayViewModel vm)
        {
            var dialog = new SetTextDialog(ProjectContextMenuViewModel_Res.MobileCellDescription_DialogCaption, ProjectContextMenuViewModel_Res.MobileCellDescription_Text, vm.MobileDisplayProperties.GetCellDescription(vm.CellIndexToConfigure), true)
            {
                Owner = Application.Current.MainWindow
            };

            dialog.ShowDialog();

            if (dialog.Result == VelviBex.View.Dialogs.MessageBoxResult.OK)
            {
                // apply params to vm
                vm.MobileDisplayProperties.UpdateCellDescription(vm.CellIndexToConfigure, dialog.Text);

                // refresh
                ParentVM.Events.SuggestInvalidateForRefresh(vm.MobileDisplayProperties);
            }
        }
        /// <summary>
        /// Sends the grid's description and dimensions to the parent through
        /// FireChooseMobileGridProperties and reads WasCancel right after. The user's choice must
        /// therefore be complete when that call returns.
        /// </summary>
        private void ConfigureMobileDisplay(ConfigureMobileDisplayViewModel vm)
        {
            var eventArgs = new HomeDrawingViewModel.EventBroker.ChooseMobileGridPropertiesEventArgs();
            eventArgs.MobileGridConfigViewModel.Description = vm.MobileDisplayProperties.Description;
            eventArgs.MobileGridConfigViewModel.RowCount = vm.MobileDisplayProperties.RowCount;
            eventArgs.MobileGridConfigViewModel.ColumnCount = vm.MobileDisplayProperties.ColumnCount;

            ParentVM.Events.FireChooseMobileGridProperties(eventArgs);

            if (!eventArgs.WasCancel)
            {
                vm.MobileDisplayProperties.Description = eventArgs.MobileGridConfigViewModel.Description;

                // The old row and column counts are kept because compaction and reindexing both
                // take them, while the properties already hold the new counts.
                var rowCount = vm.MobileDisplayProperties.RowCount;
                var colCount = vm.MobileDisplayProperties.ColumnCount;
                vm.MobileDisplayProperties.RowCount = eventArgs.MobileGridConfigViewModel.RowCount;
                vm.MobileDisplayProperties.ColumnCount = eventArgs.MobileGridConfigViewModel.ColumnCount;

                // Compaction runs before description reindexing. It returns the attached elements
                // that no longer fit the new cell count, and those are removed from the selected
                // floor before the redraw.
                var vesOutside = vm.MobileDisplayProperties.CompactAttachedVesAndReturnThoseOutsideCellCount(rowCount, colCount);
                vm.MobileDisplayProperties.ReindexDescriptions(rowCount, colCount);

                for (int i = 0; i < vesOutside.Count; ++i)
                {
                    ParentVM.RemoveVectorElementFromCurrentlySelectedFloor(vesOutside[i]);
                }

                ParentVM.Events.SuggestInvalidateForRefresh(vm.MobileDisplayProperties);
            }
        }

        /// <summary>
        /// Each Execute method below requires its own entry type and throws a plain Exception for
        /// any other parameter. This one raises a dialog request that carries an accept command.
        /// </summary>
        private void ExecuteRegisterIdRFMCommand(ViewModelBase param)
        {
            if (!(param is ProgramRFMViewModel))
                throw new Exception("InternalException: param must be ProgramRFMViewModel type.");
            ProgramRFMViewModel cmdVM = (ProgramRFMViewModel)param;

            var acceptCommand = new RelayCommand<HomeDrawingViewModel.EventBroker.ProgramRFMDialogSuggestedEventArgs>(
                            ProgramRFMDialogAcceptCommandExecuted,
                            CanProgramRFMDialogCommandExecute);
            HomeDrawingViewModel.EventBroker.ProgramRFMDialogSuggestedEventArgs eventArgs =
                new HomeDrawingViewModel.EventBroker.ProgramRFMDialogSuggestedEventArgs()
                {
                    VE = cmdVM.VE,
                    AcceptCommand = acceptCommand
                };

            ParentVM.Events.SuggestProgramRFMDialog(eventArgs);
            // The redraw of the element is requested as soon as the dialog request call returns.
            ParentVM.Events.SuggestInvalidateForRefresh(cmdVM.VE);
        }
        private void ExecuteUnregisterCommand(ViewModelBase param)
        {
            // Unregistering sends the parent only the element, in an unregister dialog request.
            if (!(param is ProgramRFMViewModel))
                throw new Exception("InternalException: param must be VECommandViewModel type.");
            ProgramRFMViewModel cmdVM = (ProgramRFMViewModel)param;

            HomeDrawingViewModel.EventBroker.UnregisterDialogSuggestedEventArgs eventArgs =
                new HomeDrawingViewModel.EventBroker.UnregisterDialogSuggestedEventArgs()
                {
                    VE = cmdVM.VE
                };

            ParentVM.Events.SuggestUnregisterDialog(eventArgs);
        }
        /// <summary>
        /// Passes the element to the set-id dialog together with an id generator taken from the
        /// parent's Correlations.
        /// </summary>
        private void ExecuteSetIdRFMCommand(ViewModelBase param)
        {
            if (!(param is ProgramRFMViewModel))
                throw new Exception("InternalException: param must be ProgramRFMViewModel type.");
            ProgramRFMViewModel cmdVM = (ProgramRFMViewModel)param;

            HomeDrawingViewModel.EventBroker.SetIdForRFMDialogSuggestedEventArgs eventArgs =
                new HomeDrawingViewModel.EventBroker.SetIdForRFMDialogSuggestedEventArgs()
                {
                    VE = cmdVM.VE,
                    IDGenerator = ParentVM.Correlations.GetRFMObjectIdGenerator()
                };

            ParentVM.Events.SuggestSetIdForRFMDialog(eventArgs);
        }
        /// <summary>
        /// Requests the info dialog for the entry's element.
        /// </summary>
        private void ExecuteShowInfoCommand(ViewModelBase param)
        {
            if (!(param is ProgramRFMViewModel))
                throw new Exception("InternalException: param must be ProgramRFMViewModel type.");
            ProgramRFMViewModel cmdVM = (ProgramRFMViewModel)param;

            HomeDrawingViewModel.EventBroker.ShowInfoDialogSuggestedEventArgs eventArgs =
                new HomeDrawingViewModel.EventBroker.ShowInfoDialogSuggestedEventArgs()
                {
                    VE = cmdVM.VE
                };

            ParentVM.Events.SuggestShowInfoDialog(eventArgs);
        }
        /// <summary>
        /// No deletion happens here; the parent receives a delete dialog request for the element.
        /// </summary>
        private void ExecuteDeleteCommand(ViewModelBase param)
        {
            if (!(param is VECommandViewModel))
                throw new Exception("InternalException: param must be VECommandViewModel type.");
            VECommandViewModel cmdVM = (VECommandViewModel)param;

            HomeDrawingViewModel.EventBroker.DeleteDialogSuggestedEventArgs eventArgs =
                new HomeDrawingViewModel.EventBroker.DeleteDialogSuggestedEventArgs
                {
                    VE = cmdVM.VEInVDProperties
                };

            ParentVM.Events.SuggestDeleteDialog(eventArgs);
        }
        /// <summary>
        /// Like delete, but requests the group dialog for the element.
        /// </summary>
        private void ExecuteAddToGroupCommand(ViewModelBase param)
        {
            if (!(param is VECommandViewModel))
                throw new Exception("InternalException: param must be VECommandViewModel type.");
            VECommandViewModel cmdVM = (VECommandViewModel)param;

            HomeDrawingViewModel.EventBroker.GroupDialogSuggestedEventArgs eventArgs =
                new HomeDrawingViewModel.EventBroker.GroupDialogSuggestedEventArgs
                {
                    VE = cmdVM.VEInVDProperties,
                };

            ParentVM.Events.SuggestGroupDialog(eventArgs);
        }

        /// <summary>
        /// Always true, so the cell box settings accept command is never disabled.
        /// </summary>
        private bool CanConfigureMemCellInVEPropertiesCommandExecute(HomeDrawingViewModel.EventBroker.SuggestedMemCellInVEConfigurationEventArgs param)
        {
            return true;
        }
        /// <summary>
        /// Applies the confirmed texts and font size to the same cell box object that came in the
        /// event, then requests a redraw of that box.
        /// </summary>
        private void ConfigureMemCellInVEPropertiesAcceptCommandExecuted(HomeDrawingViewModel.EventBroker.SuggestedMemCellInVEConfigurationEventArgs param)
        {
            var memCellBox = param.MemCellInVEProperties;

            memCellBox.TextBeforeValue = param.TextBeforeValue;
            memCellBox.TextAfterValue = param.TextAfterValue;
            memCellBox.TextFontSize = param.SelectedTextFontSize;

            ParentVM.Events.SuggestInvalidateForRefresh(memCellBox);
        }

        private bool CanConfigureVeDescriptionDisplayCommandExecute(HomeDrawingViewModel.EventBroker.SuggestedVEDescriptionDisplayConfigurationEventArgs param)
        {
            return true;
        }
        /// <summary>
        /// Writes the confirmed description text and user visibility back to the element's
        /// description properties and requests a redraw.
        /// </summary>
        private void ConfigureVeDescriptionDisplayAcceptCommandExecuted(HomeDrawingViewModel.EventBroker.SuggestedVEDescriptionDisplayConfigurationEventArgs param)
        {
            var vEDescriptionDisplayVeProperties = param.VeDescriptionDisplayVeProperties;

            vEDescriptionDisplayVeProperties.DescriptionText = param.DescriptionText;
            vEDescriptionDisplayVeProperties.VisibleForUser = param.VisibleForUser;

            ParentVM.Events.SuggestInvalidateForRefresh(vEDescriptionDisplayVeProperties);
        }

        /// <summary>
        /// Accept handler for the bulk cell editor. A first pass normalizes each edited cell's
        /// bytes. A second pass copies values and checkbox states into the element's cell with the
        /// same Id, and for ROM cells the sub type as well. Single throws when no cell, or more
        /// than one cell, has that Id.
        /// </summary>
        public void MemCellsEditorAcceptCommandExecuted(HomeDrawingViewModel.EventBroker.SuggestedMemCellsEditorWindowEventArgs param)
        {
            // Update Value
            foreach (var changedCell in param.MemCells)
            {
                // For phone list editors, the checkbox is kept in the top bit of the first byte. A
                // Value[0] of 0x05 becomes 0x85 when checked, and 0x85 becomes 0x05 when
                // unchecked. Value must hold at least one byte.
                if (changedCell.MemCellValueEditor == MemCellValueEditorTypes.PhoneList ||
                    changedCell.MemCellValueEditor == MemCellValueEditorTypes.PhoneListSmall)
                {
                    if (changedCell.CheckboxState)
                    {
                        changedCell.Value[0] |= 0x80;
                    }
                    else
                    {
                        changedCell.Value[0] &= 0x7F;
                    }
                }

                // For cells that are not extended, a value longer than the expected size is cut
                // down to its first bytes. The expected size comes from GetInOutSizeInBytes for
                // rich input cells and from the size class otherwise. With an expected size of 2
                // and a 4-byte value, bytes 0 and 1 are kept; shorter values are left as they are.
                if (!MemCellHelper.IsExtended(changedCell.CellSize) && changedCell.Value.Length > (MemCellHelper.IsMemCellRichInputSerializable(changedCell.CellSize) ? MemCellHelper.GetInOutSizeInBytes(changedCell, param.CellType == MemCellType.ROM) : MemCellHelper.CalcMemCellSizeInBytesForSimpleCells(changedCell.CellSize)))
                {
                    var tempValue = new byte[MemCellHelper.IsMemCellRichInputSerializable(changedCell.CellSize) ? MemCellHelper.GetInOutSizeInBytes(changedCell, param.CellType == MemCellType.ROM) : MemCellHelper.CalcMemCellSizeInBytesForSimpleCells(changedCell.CellSize)];
                    for (int i = 0; i < tempValue.Length; ++i)
                        tempValue[i] = changedCell.Value[i];

                    changedCell.Value = tempValue;
                }
            }

            switch (param.CellType)
            {
                case MemCellType.RAM:
                {
                    foreach (var changedCell in param.MemCells)
                    {
                        // A combined cell also carries a second cell. Its value is written into
                        // the cell at list position JoinWithIndex, which is a position, not an Id.
                        if (changedCell is DoubleMEMCellData)
                        {
                            DoubleMEMCellData doubleCell = (DoubleMEMCellData)changedCell;
                            param.VE.VE.RAMCells[changedCell.JoinWithIndex].Value = doubleCell.SecondMemCellData.Value;
                        }

                        // The target cell is looked up again for each assignment, each time by Id
                        // equal to the edited cell's Id.
                        param.VE.VE.RAMCells.Single(cell => cell.Id.Equals(changedCell.Id)).Value =
                            changedCell.Value;
                        param.VE.VE.RAMCells.Single(cell1 => cell1.Id.Equals(changedCell.Id)).CheckboxState =
                            changedCell.CheckboxState;
                    }
                    // Return ends the handler once the RAM pass is done.
                    return; // complete executing
                }
                case MemCellType.ROM:
                {
                    foreach (var changedCell in param.MemCells)
                    {
                        if (changedCell is DoubleMEMCellData)
                        {
                            DoubleMEMCellData doubleCell = (DoubleMEMCellData)changedCell;
                            param.VE.VE.ROMCells[changedCell.JoinWithIndex].Value = doubleCell.SecondMemCellData.Value;
                        }

                        param.VE.VE.ROMCells.Single(cell => cell.Id.Equals(changedCell.Id)).Value =
                            changedCell.Value;
                        param.VE.VE.ROMCells.Single(cell => cell.Id.Equals(changedCell.Id)).CheckboxState =
                            changedCell.CheckboxState;
                        param.VE.VE.ROMCells.Single(cell => cell.Id.Equals(changedCell.Id)).SubType
                            = changedCell.SubType;

                        // For the system element, ROM cells with Ids 13 to 17 are also copied into
                        // the drawing ROM header's BaudRate, Parity, StopBits, Timeout and
                        // IntervalModbus arrays. Array.Copy throws if a value is longer than its
                        // header array.
                        if (param.VE.StandardROMObjectProperties.Class == Consts.SYSTEM_ELEMENT_CLASS_ID)
                        {
                            if (changedCell.Id == 13)
                                Array.Copy(changedCell.Value, ParentVM.HomeDrawing.HomeDrawingRomHeader.BaudRate,
                                    changedCell.Value.Length);
                            if (changedCell.Id == 14)
                                Array.Copy(changedCell.Value, ParentVM.HomeDrawing.HomeDrawingRomHeader.Parity,
                                    changedCell.Value.Length);
                            if (changedCell.Id == 15)
                                Array.Copy(changedCell.Value, ParentVM.HomeDrawing.HomeDrawingRomHeader.StopBits,
                                    changedCell.Value.Length);
                            if (changedCell.Id == 16)
                                Array.Copy(changedCell.Value, ParentVM.HomeDrawing.HomeDrawingRomHeader.Timeout,
                                    changedCell.Value.Length);
                            if (changedCell.Id == 17)
                                Array.Copy(changedCell.Value, ParentVM.HomeDrawing.HomeDrawingRomHeader.IntervalModbus,
                                    changedCell.Value.Length);

                        }
                    }
                    return; // complete executing
                }
            }
        }

        private void ProgramRFMDialogAcceptCommandExecuted(HomeDrawingViewModel.EventBroker.ProgramRFMDialogSuggestedEventArgs param)
        {
        }
        /// <summary>
        /// Always true, so the program dialog's accept command is never disabled.
        /// </summary>
        private bool CanProgramRFMDialogCommandExecute(HomeDrawingViewModel.EventBroker.ProgramRFMDialogSuggestedEventArgs param)
        {
            return true;
        }
        #endregion
    }
}
